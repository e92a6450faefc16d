using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calnerix.Application;
using Calnerix.Xml.XmlObject;
using syneRia.Framework.Interfaces;

namespace syneRia.Tests
{
	/// <summary>
	/// Starts the real host (Framework) on its own UI thread, as Framework.Main does, on the
	/// test folder, whose Modules/ holds the module DLLs copied from bin/.
	/// </summary>
	public sealed class Host : IDisposable
	{
		public static readonly string Folder = Path.GetDirectoryName(typeof(Host).Assembly.Location);

		static Host()
		{
			// Test code binds module types to the copies that the host loaded from Modules/.
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
			{
				string file = Path.Combine(Path.Combine(Folder, "Modules"), new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(file) ? Assembly.LoadFrom(file) : null;
			};
		}

		public syneRia.Framework.Framework Framework;
		private readonly Thread _thread;

		/// <summary>
		/// Set when a host did not start: Mono's windowing is then stuck for the rest of the run, and
		/// later hosts fail at once instead of each waiting out its time.
		/// </summary>
		private static bool _stuck;

		/// <summary>User modules of the program, by id.</summary>
		public static readonly string[] UserModuleIds = { "hotKeyModule", "notifyPopupModule", "displayUtilModule", "powerManagementModule", "lfsUtilModule", "rFactorUtilModule" };

		/// <summary>
		/// A host on a fresh configuration.xml in which the plug-in manager loads no user module
		/// and checks for no update: each test loads the modules it needs (Load).
		/// </summary>
		public Host(params string[] args) : this(true, args)
		{
		}

		/// <param name="fresh">False keeps the configuration.xml that the previous host wrote.</param>
		public Host(bool fresh, params string[] args)
		{
			if (_stuck)
				throw new TimeoutException("An earlier host did not load its modules.");
			if (fresh)
				WriteConfiguration();
			CmdArgsStore store = new CmdArgsStore();
			store.ParseArguments(args);
			ManualResetEvent loaded = new ManualResetEvent(false);
			Exception failure = null;
			_thread = new Thread(() =>
			{
				try
				{
					Framework = new syneRia.Framework.Framework(store);
					Framework.SystemModulesLoaded += (s, e) => loaded.Set();
					Application.Run(Framework);
				}
				catch (Exception e)
				{
					failure = e;
					loaded.Set();
				}
			});
			_thread.SetApartmentState(ApartmentState.STA);
			_thread.IsBackground = true;
			_thread.Start();
			if (!loaded.WaitOne(30000) || failure != null)
			{
				_stuck = failure == null;
				throw new TimeoutException("The host did not load its modules. " + failure);
			}
		}

		public static void WriteConfiguration()
		{
			XmlBaseElement tree = new XmlBaseElement("settingsTree");
			tree.AddChildElement(Element("target", "pluginManagerModule"));
			tree.AddChildElement(Setting("autoUpdateOnStartup", null, "False"));
			foreach (string id in UserModuleIds)
				tree.AddChildElement(Setting("loadModule", "False", id));
			XmlBaseElement root = new XmlBaseElement("configuration");
			root.AddChildElement(tree);
			XmlBaseElement.WriteElement(root, Path.Combine(Folder, "configuration.xml"));
		}

		private static XmlBaseElement Setting(string id, string option, string value)
		{
			XmlBaseElement setting = new XmlBaseElement("setting");
			setting.AddChildElement(Element("id", id));
			if (option != null)
				setting.AddChildElement(Element("option", option));
			setting.AddChildElement(Element("value", value));
			return setting;
		}

		private static XmlBaseElement Element(string name, string value)
		{
			XmlBaseElement element = new XmlBaseElement(name);
			element.Value = value;
			return element;
		}

		public T Module<T>() where T : class
		{
			foreach (IModule module in Framework.GetAvailableModules())
				if (module is T)
					return (T) (object) module;
			return null;
		}

		/// <summary>Loads an available user module as the plug-in manager does, and returns it.</summary>
		public T Load<T>() where T : class
		{
			T module = Module<T>();
			Ui(() => Framework.LoadModule((IModule) module));
			return module;
		}

		/// <summary>Runs the call on the host's UI thread and returns its result.</summary>
		public T Ui<T>(Func<T> call)
		{
			return (T) Framework.Invoke(call);
		}

		public void Ui(Action call)
		{
			Framework.Invoke(call);
		}

		/// <summary>Runs an xdotool command on the X display (pointer, keys), as a person would, and waits for it.</summary>
		public static void Xdotool(string command)
		{
			using (System.Diagnostics.Process xdotool = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", command) { UseShellExecute = false }))
				xdotool.WaitForExit();
		}

		/// <summary>Waits until the condition holds, letting other threads work.</summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(50);
			}
			return true;
		}

		public void Dispose()
		{
			if (_thread.IsAlive)
			{
				try
				{
					Framework.BeginInvoke((Action) delegate
					{
						// Windows a test left open, modal dialogs included, would outlive this host
						// and be found by the next test.
						foreach (Form form in new System.Collections.ArrayList(Application.OpenForms).ToArray())
							if (form != Framework && !form.InvokeRequired)
								form.Close();
						Framework.BeginInvoke((Action) Framework.ShutdownFramework);
					});
				}
				catch (InvalidOperationException) { }
				_thread.Join(20000);
			}
		}
	}
}
