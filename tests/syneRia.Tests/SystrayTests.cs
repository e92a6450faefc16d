/*
 * Drives the systray module inside a live Host and reads its private fields by reflection to check
 * four things: the tray menu's contents, the Popup event, the default and per-module tray icons,
 * and the entry order saved from the settings tab. Helpers such as TrayMenu, DefaultIcon and
 * ModuleIcon reach private state, while Click and OpenForm act on the UI. Work that opens a form
 * is queued with host.Framework.BeginInvoke, so the test thread stays free and can poll for the
 * form with Host.WaitFor.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.Systray.Interfaces;
using Xunit;

namespace syneRia.Tests
{
	/// <summary>
	/// The systray module as the host loads it: its tray icons, the shared tray menu and its
	/// "Systray" settings tab.
	/// </summary>
	public class SystrayTests
	{
		/// <summary>
		/// Window message ids for a left and a middle button release; the icon test posts both and
		/// expects only the left one to be reported.
		/// </summary>
		private const int WM_LBUTTONUP = 0x202, WM_MBUTTONUP = 0x208;

		private static object Field(object o, string name)
		{
			// Looks up the field by exact name; if the field is renamed, GetField returns null and
			// the call throws NullReferenceException.
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		private static ContextMenu TrayMenu(Host host)
		{
			return (ContextMenu) Field(host.Module<ISystray>(), "_contextMenu");
		}

		private static string[] MenuTexts(Host host)
		{
			// The menu is read inside host.Ui; separators appear in the result as "-".
			return host.Ui(() =>
			{
				ArrayList texts = new ArrayList();
				foreach (MenuItem item in TrayMenu(host).MenuItems)
					texts.Add(item.Text);
				return (string[]) texts.ToArray(typeof(string));
			});
		}

		/// <summary>
		/// Returns the first top-level item with that text, or null; it is called both inside
		/// host.Ui and directly from test code.
		/// </summary>
		private static MenuItem Entry(Host host, string text)
		{
			foreach (MenuItem item in TrayMenu(host).MenuItems)
				if (item.Text == text)
					return item;
			return null;
		}

		/// <summary>The WinForms tray icon inside a NotifyIconEx.</summary>
		private static NotifyIcon Icon(object notifyIconEx)
		{
			return (NotifyIcon) Field(notifyIconEx, "_notifyIcon");
		}

		private static NotifyIcon DefaultIcon(Host host)
		{
			return Icon(Field(host.Module<ISystray>(), "_defaultNotifyIcon"));
		}

		private static NotifyIcon ModuleIcon(Host host, IModule module)
		{
			// A module with no icon has no table entry and yields null, which the icon test uses
			// to check removal.
			object display = ((Hashtable) Field(host.Module<ISystray>(), "_moduleIconDisplay"))[module];
			// Goes through the display object's NotifyIcon property to reach the NotifyIconEx,
			// then to its inner WinForms icon.
			return display == null ? null : Icon(display.GetType().GetProperty("NotifyIcon").GetValue(display, null));
		}

		/// <summary>
		/// A mouse button released on the icon's window, as X delivers a click: the message goes to
		/// the queue of the thread that made the window and is handled only by its message loop.
		/// </summary>
		private static void Click(Host host, NotifyIcon icon, int message)
		{
			IntPtr handle = host.Ui(() => ((Control) Field(icon, "window")).Handle);
			// The internal XplatUI and Msg types are found by name so their static PostMessage can
			// be called; posting returns at once, so callers must poll for the effect.
			Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			Type msg = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
			xplatUI.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic, null, new Type[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)
				.Invoke(null, new object[] { handle, Enum.ToObject(msg, message), IntPtr.Zero, IntPtr.Zero });
		}

		private static Form OpenForm(Host host, string text)
		{
			return host.Ui(() =>
			{
				// Only visible forms that need no Invoke from the host's UI thread count, so a
				// hidden or closed form reads as null.
				foreach (Form form in Application.OpenForms)
					if (form.Text == text && form.Visible && !form.InvokeRequired)
						return form;
				return null;
			});
		}

		[Fact]
		public void MenuListsTheModuleEntriesThenAboutAndExit()
		{
			using (Host host = new Host())
			{
				ISystray systray = host.Module<ISystray>();
				TestModule a = new TestModule("a", "Module a"), b = new TestModule("b", "Module b");
				host.Ui(() =>
				{
					systray.SetSystrayMenu(a, new MenuItem[] { new MenuItem("a1"), new MenuItem("a2") });
					systray.SetSystrayMenu(b, new MenuItem[] { new MenuItem("b1") });
				});
				// Module entries appear in the order they were set, followed by the fixed
				// Settings, About and Exit items with separators between them.
				Assert.Equal(new string[] { "Module a", "Module b", "Settings...", "-", "About...", "-", "Exit" }, MenuTexts(host));
				Assert.Equal(2, host.Ui(() => Entry(host, "Module a").MenuItems.Count));

				int popups = 0;
				systray.SystrayMenuPopup += (s, e) => popups++;
				// Calling OnPopup directly raises the menu's Popup without showing it;
				// SystrayMenuPopup must then fire exactly once.
				host.Ui(() => typeof(ContextMenu).GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(TrayMenu(host), new object[] { EventArgs.Empty }));
				Assert.Equal(1, popups);

				host.Framework.BeginInvoke((Action) Entry(host, "About...").PerformClick);
				Form about = null;
				Assert.True(Host.WaitFor(() => (about = OpenForm(host, "About syneRia")) != null));
				host.Ui(() => ((Button) Field(about, "btnOk")).PerformClick());
				// Pressing OK has to close the About form, which WaitFor sees as it leaving the
				// visible set.
				Assert.True(Host.WaitFor(() => OpenForm(host, "About syneRia") == null));

				host.Ui(() => systray.RemoveSystrayMenu(a));
				// Removing a drops only its own entry and keeps b and the fixed items.
				Assert.Equal(new string[] { "Module b", "Settings...", "-", "About...", "-", "Exit" }, MenuTexts(host));
			}
		}

		[Fact]
		public void ExitShutsTheFrameworkDown()
		{
			using (Host host = new Host())
			{
				bool shuttingDown = false;
				host.Framework.ShuttingDownFramework += (s, e) => shuttingDown = true;
				host.Framework.BeginInvoke((Action) Entry(host, "Exit").PerformClick);
				// The host's private thread ending is taken as proof that Exit stopped the
				// framework.
				Thread thread = (Thread) Field(host, "_thread");
				Assert.True(Host.WaitFor(() => !thread.IsAlive));
				Assert.True(shuttingDown);
			}
		}

		[Fact]
		public void IconSetFromAWorkerThreadReplacesTheDefaultAndTakesLeftClicks()
		{
			using (Host host = new Host())
			{
				ISystray systray = host.Module<ISystray>();
				NotifyIcon defaultIcon = DefaultIcon(host);
				// With no module icon set, the default icon is shown with the tooltip "syneRia".
				Assert.True(defaultIcon.Visible);
				Assert.Equal("syneRia", defaultIcon.Text);

				TestModule module = new TestModule("a", "Module a");
				Icon icon = (Icon) SystemIcons.Information.Clone();
				ArrayList buttons = new ArrayList();
				// The icon is set from a thread other than the host's; the handler records the
				// button of each click.
				Thread worker = new Thread(() => systray.SetSystrayIcon(module, icon, "tip", (s, e) => buttons.Add(((MouseEventArgs) e).Button)));
				worker.Start();
				worker.Join();
				NotifyIcon moduleIcon = ModuleIcon(host, module);
				Assert.True(moduleIcon.Visible);
				Assert.Equal("tip", moduleIcon.Text);
				// A module icon hides the default one.
				Assert.False(defaultIcon.Visible);

				Click(host, moduleIcon, WM_MBUTTONUP);
				Click(host, moduleIcon, WM_LBUTTONUP);
				// Both messages are queued in order, so once one is recorded only the left release
				// should be present.
				Assert.True(Host.WaitFor(() => buttons.Count > 0));
				Assert.Equal(new object[] { MouseButtons.Left }, buttons.ToArray());

				worker = new Thread(() => systray.RemoveSystrayIcon(module));
				worker.Start();
				worker.Join();
				// Removing from a worker thread drops the table entry, hides the module icon and
				// brings the default back.
				Assert.Null(ModuleIcon(host, module));
				Assert.False(moduleIcon.Visible);
				Assert.True(defaultIcon.Visible);
			}
		}

		[Fact]
		public void SystrayTabReordersTheEntriesAndTheOrderComesBackNextRun()
		{
			TestModule a = new TestModule("a", "Module a"), b = new TestModule("b", "Module b"), c = new TestModule("c", "Module c");
			using (Host host = new Host())
			{
				ISystray systray = host.Module<ISystray>();
				host.Ui(() =>
				{
					// A null item list still gives each module a top-level entry and a row in the
					// tab's list.
					systray.SetSystrayMenu(a, null);
					systray.SetSystrayMenu(b, null);
					systray.SetSystrayMenu(c, null);
				});
				host.Framework.BeginInvoke((Action) (() => host.Module<IConfiguration>().ShowConfigurationPanel((IModule) systray)));
				Form dialog = null;
				Assert.True(Host.WaitFor(() => (dialog = OpenForm(host, "Configuration panel")) != null));
				host.Ui(() =>
				{
					Control tab = ((TabControl) Field(dialog, "tabCtrl")).SelectedTab.Controls[0];
					ListBox list = (ListBox) Field(tab, "lstModules");
					Assert.Equal(new object[] { "Module a", "Module b" }, new object[] { list.GetItemText(list.Items[0]), list.GetItemText(list.Items[1]) });
					// Selecting c and moving it up twice turns [a, b, c] into [a, c, b] and then
					// [c, a, b].
					list.SelectedIndex = 2;
					((Button) Field(tab, "btnUp")).PerformClick();
					((Button) Field(tab, "btnUp")).PerformClick();
					((Button) Field(dialog, "btnSave")).PerformClick();
				});
				Assert.True(Host.WaitFor(() => OpenForm(host, "Configuration panel") == null));
				// After Save, the first three menu entries follow the new order.
				Assert.Equal(new string[] { "Module c", "Module a", "Module b" }, new ArrayList(MenuTexts(host)).GetRange(0, 3).ToArray());
			}

			// The modules load again in an order other than the saved one.
			using (Host host = new Host(false))
			{
				ISystray systray = host.Module<ISystray>();
				host.Ui(() =>
				{
					systray.SetSystrayMenu(a, null);
					systray.SetSystrayMenu(b, null);
					systray.SetSystrayMenu(c, null);
				});
				// The entries were set in the order a, b, c again, yet c comes first, so the order
				// must come from what the first host saved.
				Assert.Equal(new string[] { "Module c", "Module a", "Module b" }, new ArrayList(MenuTexts(host)).GetRange(0, 3).ToArray());
			}
		}
	}
}
