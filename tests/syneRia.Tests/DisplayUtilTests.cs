using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using syneRia.Framework.Interfaces;
using syneRia.Modules.DisplayUtil;
using syneRia.Modules.HotKey;
using syneRia.Modules.HotKey.Interfaces;
using Xunit;

namespace syneRia.Tests
{
	/// <summary>
	/// The DisplayUtil module as the host loads it, with the HotKey module. Needs the two-screen
	/// Xvfb (+xinerama -screen 0 1024x768x24 -screen 1 1024x768x24); the display devices are the
	/// native stand-in's, whose state file is read back.
	/// </summary>
	public class DisplayUtilTests : IDisposable
	{
		/// <summary>Module types bind through the AssemblyResolve of Host: set it up before a test method is compiled.</summary>
		static DisplayUtilTests()
		{
			RuntimeHelpers.RunClassConstructor(typeof(Host).TypeHandle);
		}

		private readonly string _state = Path.Combine(Path.GetTempPath(), "syneRia-displays-" + Guid.NewGuid().ToString("N"));

		public DisplayUtilTests()
		{
			Environment.SetEnvironmentVariable("SYNERIA_DISPLAYS", _state);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("SYNERIA_DISPLAYS", null);
			File.Delete(_state);
		}

		[Fact]
		public void WithTwoScreensOneActionPerScreenIsListedUntilTheModuleIsUnloaded()
		{
			Assert.Equal(2, Screen.AllScreens.Length);
			using (Host host = new Host())
			{
				IHotKey hotKey = host.Load<HotKeyModule>();
				IModule displayUtil = host.Load<DisplayUtilModule>();
				Assert.Equal(new string[] { "Display utilities: Set screen 0 as primary screen. Set screen 1 as primary screen." }, HotKeyTests.TabRows(host).ToArray());
				ArrayList actions = new ArrayList();
				IEnumerator registered = hotKey.GetRegisteredActions(displayUtil);
				while (registered.MoveNext())
					actions.Add(((HotKeyAction) registered.Current).Id + "=" + ((HotKeyAction) registered.Current).Extra);
				Assert.Equal(new string[] { "setPrimaryScreen0=0", "setPrimaryScreen1=1" }, actions.ToArray());

				host.Ui(() => host.Framework.UnloadModule(displayUtil));
				Assert.False(hotKey.GetRegisteredActions(displayUtil).MoveNext());
			}
		}

		[Fact]
		public void TheKeyOfScreenOneMakesItPrimaryAtTheOriginAndKeepsTheOtherAtItsOffset()
		{
			HotKeyTests.WriteConfiguration("displayUtilModule[&&]setPrimaryScreen1", "3 68");
			// Screen 1 stands right of screen 0. Xvfb puts both Xinerama heads at 0,0, so the layout
			// is set where Mono keeps it, and the stand-in's devices are written to match: screen 1's
			// adapter is listed first, before one not attached to the desktop and screen 0's.
			Screen right = Screen.AllScreens[1];
			FieldInfo bounds = typeof(Screen).GetField("bounds", BindingFlags.Instance | BindingFlags.NonPublic);
			Rectangle old = right.Bounds;
			bounds.SetValue(right, new Rectangle(1024, 0, 1024, 768));
			File.WriteAllText(_state, "1024 0 1024 768 32 60 0 Display 1\n0 0 0 0 32 60 0 Display 2\n0 0 1024 768 32 60 1 Display 0\n");
			try
			{
				using (Host host = new Host(false))
				{
					host.Load<HotKeyModule>();
					host.Load<DisplayUtilModule>();
					HotKeyTests.Press("ctrl+shift+d");
					string expected = "0 0 1024 768 32 60 1 Display 1\n0 0 0 0 32 60 0 Display 2\n-1024 0 1024 768 32 60 0 Display 0\n";
					Assert.True(Host.WaitFor(() => File.ReadAllText(_state) == expected), File.ReadAllText(_state));
				}
			}
			finally
			{
				bounds.SetValue(right, old);
			}
		}
	}
}
