/*
 * Loads the power management module into a Host and checks its tray submenu, tray icon and
 * tooltip, hotkey actions, periodic check and settings tab against the active scheme index kept in
 * StateFile. SetActive writes an index there as another program would, and Active reads back what
 * the module wrote; the environment variable set in the constructor names that file. Tray and
 * module state is read from private fields by reflection. Settings changes go through the module's
 * SettingsTree, with its change event suspended until the whole batch is added. xUnit builds a new
 * instance for each test, so every test starts with scheme 0 active, and Dispose removes the file.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using syneRia.Modules.Configuration;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.HotKey;
using syneRia.Modules.HotKey.Interfaces;
using syneRia.Modules.NotifyPopup.Interfaces;
using syneRia.Modules.PowerManagement;
using syneRia.Modules.Systray.Interfaces;
using Xunit;

namespace syneRia.Tests
{
	/// <summary>
	/// The power management module as the plug-in manager loads it, on the real host and its tray,
	/// against the PowrProf stand-in (stubs/native/powrprof.c), whose active scheme lives in a state
	/// file of this test's own.
	/// </summary>
	public class PowerManagementTests : IDisposable
	{
		/// <summary>
		/// The process id in the name keeps separate test processes apart; all tests within one
		/// process share this path.
		/// </summary>
		private static readonly string StateFile = Path.Combine(Path.GetTempPath(), "syneRia-powrprof-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".state");
		/// <summary>
		/// The names appear in menu order, and position n is the index written to the file:
		/// clicking item 2 writes 2, and the tooltip then names "Presentation".
		/// </summary>
		private static readonly string[] Schemes = { "Home/Office Desk", "Portable/Laptop", "Presentation", "Always On", "Minimal Power Management", "Max Battery" };

		public PowerManagementTests()
		{
			// Module types in the tests bind through the resolver that Host sets up.
			RuntimeHelpers.RunClassConstructor(typeof(Host).TypeHandle);
			// The stand-in reads the variable on every call.
			Environment.SetEnvironmentVariable("SYNERIA_POWRPROF_STATE", StateFile);
			// Every test starts with scheme 0 active.
			SetActive(0);
		}

		public void Dispose()
		{
			File.Delete(StateFile);
		}

		/// <summary>Another application changes the power scheme.</summary>
		private static void SetActive(int index)
		{
			// Written as text with a newline, for example "3\n"; Active trims it back to "3".
			File.WriteAllText(StateFile, index + "\n");
		}

		private static string Active()
		{
			return File.ReadAllText(StateFile).Trim();
		}

		private static object Field(object o, string name)
		{
			// GetField on the runtime type does not return private fields declared in a base
			// class, so the field must belong to the object's own type; a missing name gives a
			// NullReferenceException.
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		private static object Property(object o, string name)
		{
			// Only public properties are found.
			return o.GetType().GetProperty(name).GetValue(o, null);
		}

		private static ContextMenu TrayMenu(Host host)
		{
			return (ContextMenu) Field(host.Module<ISystray>(), "_contextMenu");
		}

		/// <summary>The module's submenu in the tray menu.</summary>
		private static MenuItem[] Menu(Host host)
		{
			// The array copies the submenu's items on the UI thread, but the items themselves are
			// the live MenuItems. Null means the tray menu has no "Power management" entry.
			return host.Ui(() =>
			{
				foreach (MenuItem item in TrayMenu(host).MenuItems)
					if (item.Text == "Power management")
					{
						MenuItem[] items = new MenuItem[item.MenuItems.Count];
						item.MenuItems.CopyTo(items, 0);
						return items;
					}
				return null;
			});
		}

		private static string[] Texts(MenuItem[] items)
		{
			ArrayList texts = new ArrayList();
			foreach (MenuItem item in items)
				texts.Add(item.Text);
			return (string[]) texts.ToArray(typeof(string));
		}

		/// <summary>The tray menu opens.</summary>
		private static void OpenMenu(Host host)
		{
			// ContextMenu.OnPopup is protected; invoking it by reflection raises the Popup event
			// as if the menu had opened, without showing the menu.
			host.Ui(() => typeof(Menu).Assembly.GetType("System.Windows.Forms.ContextMenu").GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(TrayMenu(host), new object[] { EventArgs.Empty }));
		}

		/// <summary>The tray icon the module shows, and its tooltip.</summary>
		private static object TrayIcon(Host host, object module, string property)
		{
			// The map goes from module to icon display; null means that module shows no icon.
			object display = ((Hashtable) Field(host.Module<ISystray>(), "_moduleIconDisplay"))[module];
			return display == null ? null : Property(display, property);
		}

		/// <summary>Applies settings as the configuration module does when its tree changes.</summary>
		private static void ChangeSettings(Host host, object module, params Setting[] settings)
		{
			// All settings are added while the change event is suspended, and the event is then
			// activated again, so a pair such as "check on" plus "interval 10" arrives together.
			host.Ui(() =>
			{
				SettingsTree tree = ((PowerManagementModule) module).GetSettings();
				tree.SuspendSettingsTreeChangedEvent();
				foreach (Setting setting in settings)
					tree.AddSetting(setting);
				tree.ActivateSettingsTreeChangedEvent(true);
			});
		}

		[Fact]
		public void TrayMenuListsTheSchemesAndAClickActivatesOne()
		{
			using (Host host = new Host())
			{
				PowerManagementModule module = host.Load<PowerManagementModule>();
				MenuItem[] items = Menu(host);
				Assert.Equal(Schemes, Texts(items));

				// Clicking the third item must write index 2 and update the tooltip.
				host.Ui(() => items[2].PerformClick());
				Assert.Equal("2", Active());
				Assert.Equal("Active powerscheme: \"Presentation\"", TrayIcon(host, module, "TooltipText"));
				// A scheme is equal to no null and no other kind of object.
				PowerScheme active = (PowerScheme) Field(module, "_currentActivePowerScheme");
				Assert.False(active.Equals(null) || active.Equals(active.Name));
			}
		}

		[Fact]
		public void MenuSkipsUnknownAndRepeatedSchemes()
		{
			using (Host host = new Host())
			{
				PowerManagementModule module = host.Load<PowerManagementModule>();
				// 9 names no scheme, 2 repeats a scheme already listed, and "x" is not a number;
				// the menu must still list the six schemes once each, in order.
				ChangeSettings(host, module, new Setting("usedPowerScheme", null, "9"), new Setting("usedPowerScheme", null, "2"), new Setting("usedPowerScheme", null, "x"));
				Assert.Equal(Schemes, Texts(Menu(host)));
			}
		}

		[Fact]
		public void ActiveSchemeIsCheckedEachTimeTheMenuOpens()
		{
			using (Host host = new Host())
			{
				host.Load<PowerManagementModule>();
				MenuItem[] items = Menu(host);
				// The menu items fetched before are reused; opening the menu recomputes their
				// Checked flags from the file, so index 3 checks only the fourth item.
				SetActive(3);
				OpenMenu(host);
				Assert.Equal(new bool[] { false, false, false, true, false, false }, Array.ConvertAll(items, i => i.Checked));
				SetActive(1);
				OpenMenu(host);
				Assert.Equal(new bool[] { false, true, false, false, false, false }, Array.ConvertAll(items, i => i.Checked));
			}
		}

		[Fact]
		public void TrayIconIsTheIconSetForTheActiveSchemeOrUnknown()
		{
			using (Host host = new Host())
			{
				PowerManagementModule module = host.Load<PowerManagementModule>();
				// Scheme 3 uses "High", which differs in case from "high", and the icon expected
				// for it is the unknown one.
				ChangeSettings(host, module,
					new Setting("iconPowerScheme", "0", "low"),
					new Setting("iconPowerScheme", "1", "medium"),
					new Setting("iconPowerScheme", "2", "high"),
					new Setting("iconPowerScheme", "3", "High"));
				MenuItem[] items = Menu(host);
				string[] icons = { "_iconLow", "_iconMedium", "_iconHigh", "_iconUnknown" };
				// Clicking item i activates scheme i and expects icons[i]: 0 low, 1 medium, 2
				// high, 3 unknown. The lambda captures the loop variable, so host.Ui has to run it
				// before the loop moves on.
				for (int index = 0; index < icons.Length; index++)
				{
					host.Ui(() => items[index].PerformClick());
					Assert.Same(Field(module, icons[index]), TrayIcon(host, module, "Icon"));
				}
				// Another application activates a scheme made after the list was read: the icon stays.
				SetActive(Schemes.Length);
				// An icon setting for index 6 still leaves the unknown icon from scheme 3.
				ChangeSettings(host, module, new Setting("iconPowerScheme", "6", "low"));
				Assert.Same(Field(module, icons[3]), TrayIcon(host, module, "Icon"));
			}
		}

		[Fact]
		public void EachSchemeHasAHotKeyActionThatActivatesIt()
		{
			using (Host host = new Host())
			{
				IHotKey hotKey = host.Load<IHotKey>();
				PowerManagementModule module = host.Load<PowerManagementModule>();
				ArrayList actions = new ArrayList();
				IEnumerator registered = hotKey.GetRegisteredActions(module);
				while (registered.MoveNext())
					actions.Add(registered.Current);
				// There must be one action per scheme in Schemes order, so the third one is named
				// Activate "Presentation".
				Assert.Equal(Array.ConvertAll(Schemes, s => "Activate \"" + s + "\""), Array.ConvertAll((HotKeyAction[]) actions.ToArray(typeof(HotKeyAction)), a => a.Name));

				// Action 4 is "Minimal Power Management"; running it on the UI thread writes 4.
				HotKeyAction action = (HotKeyAction) actions[4];
				host.Ui(() => action.Action(action));
				Assert.Equal("4", Active());
				Assert.Equal("Active powerscheme: \"Minimal Power Management\"", TrayIcon(host, module, "TooltipText"));
			}
		}

		[Fact]
		public void PeriodicCheckFollowsAnOutsideChangeAndTellsOfIt()
		{
			using (Host host = new Host())
			{
				object notifyPopup = host.Load<INotifyPopup>();
				PowerManagementModule module = host.Load<PowerManagementModule>();
				// Off, then on every 10 s (the shortest interval), so the next check comes 10 s later.
				ChangeSettings(host, module, new Setting("periodicPowerSchemeCheck", null, "False"));
				ChangeSettings(host, module, new Setting("periodicPowerSchemeCheck", null, "True"), new Setting("periodicPowerSchemeCheckInterval", null, "10"));
				SetActive(5);
				// The 15000 ms wait covers the 10 s interval plus some slack.
				Assert.True(Host.WaitFor(() => "Active powerscheme: \"Max Battery\"".Equals(TrayIcon(host, module, "TooltipText")), 15000));
				// The notify module's table of shown popups must hold exactly one entry, and its
				// container's _text must report the change.
				Hashtable popups = (Hashtable) Field(notifyPopup, "_formsShownExtraInfo");
				Assert.True(Host.WaitFor(() => popups.Count == 1));
				// The keys are copied first, so the loop does not enumerate the live table.
				foreach (object popup in new ArrayList(popups.Keys))
					Assert.Equal("An other application changed the power scheme to \"Max Battery\".", Field(Property(popup, "CtrlContainer"), "_text"));
			}
		}

		[Fact]
		public void CheckIntervalOutside10To120SecondsIsIgnored()
		{
			using (Host host = new Host())
			{
				PowerManagementModule module = host.Load<PowerManagementModule>();
				// 120 is accepted as the interval.
				ChangeSettings(host, module, new Setting("periodicPowerSchemeCheckInterval", null, "120"));
				Assert.Equal(120, Field(module, "_iconRefreshInterval"));
				// 9 lies below 10 and is ignored, leaving 120 in place.
				ChangeSettings(host, module, new Setting("periodicPowerSchemeCheckInterval", null, "9"));
				Assert.Equal(120, Field(module, "_iconRefreshInterval"));
			}
		}

		[Fact]
		public void PeriodicCheckRunsAgainAfterUnloadAndReload()
		{
			using (Host host = new Host())
			{
				PowerManagementModule module = host.Load<PowerManagementModule>();
				// The field is read from the first instance, so the check counts on the reload
				// bringing back that same object.
				host.Ui(() => host.Framework.UnloadModule(module));
				host.Load<PowerManagementModule>();
				Thread check = (Thread) Field(module, "_iconRefresh");
				Assert.True(check != null && check.IsAlive);
			}
		}

		[Fact]
		public void SettingsTabSavesAtOnceAndComesBackNextRun()
		{
			using (Host host = new Host())
			{
				PowerManagementModule module = host.Load<PowerManagementModule>();
				// Settings open on the Systray tab; the Power management tab is clicked, and a scheme dragged with the mouse.
				host.Framework.BeginInvoke((System.Action) (() => host.Module<IConfiguration>().ShowConfigurationPanel((syneRia.Framework.Interfaces.IModule) host.Module<ISystray>())));
				// The configuration module keys its panels by module id; FindForm returns null
				// until the tab sits inside the shown dialog.
				PanelBase tab = (PanelBase) ((Hashtable) Field(host.Module<IConfiguration>(), "_configurationPanels"))["powerManagementModule"];
				Form dialog = null;
				Assert.True(Host.WaitFor(() => (dialog = tab.FindForm()) != null && host.Ui(() => dialog.Visible)));
				TabControl tabs = (TabControl) Field(dialog, "tabCtrl");
				// Centre of the tab header in screen coordinates: a rectangle at (100, 0) sized 80
				// by 20 gives (140, 10) before PointToScreen.
				Point header = host.Ui(() => { Rectangle r = tabs.GetTabRect(tabs.TabPages.IndexOf((TabPage) tab.Parent)); return tabs.PointToScreen(new Point(r.X + r.Width / 2, r.Y + r.Height / 2)); });
				Host.Xdotool("mousemove " + header.X + " " + header.Y + " click 1");
				Assert.True(Host.WaitFor(() => host.Ui(() => tabs.SelectedTab == tab.Parent)));
				ListBox medium = (ListBox) Field(tab, "lstMedium"), high = (ListBox) Field(tab, "lstHigh");
				// Starts 4 pixels below the top of the first item in the medium list, so the drag
				// begins on that item.
				Point from = host.Ui(() => medium.PointToScreen(new Point(20, medium.GetItemRectangle(0).Top + 4)));
				Point to = host.Ui(() => high.PointToScreen(new Point(20, 40)));
				// Presses the button, nudges 10 pixels right to start the drag, moves to 5 pixels
				// left of the target and then onto it, pausing so each step is seen before the
				// release.
				Host.Xdotool(string.Format("mousemove {0} {1} sleep 0.5 mousedown 1 sleep 0.3 mousemove {2} {1} sleep 0.3 mousemove {3} {4} sleep 0.3 mousemove {5} {4} sleep 0.5 mouseup 1",
					from.X, from.Y, from.X + 10, to.X - 5, to.Y, to.X));
				// The drop moves the item: the high list holds one entry that the medium list no
				// longer has.
				Assert.True(Host.WaitFor(() => host.Ui(() => high.Items.Count == 1 && !medium.Items.Contains(high.Items[0]))));
				// Schemes[0] was the first entry in the medium list.
				Assert.Equal(Schemes[0], host.Ui(() => high.Items[0].ToString()));
				// Unchecking item 1 drops "Portable/Laptop" from the menu, switching the check off
				// ends the check thread, and interval 60 lies within 10 to 120; AssertSaved checks
				// the first two, and the next run reloads all three.
				host.Ui(() =>
				{
					((CheckedListBox) Field(tab, "lstBoxUsedPowerSchemes")).SetItemChecked(1, false);
					((CheckBox) Field(tab, "chkPowerSchemeCheckEnabled")).Checked = false;
					((TrackBar) Field(tab, "tbPowerSchemeCheckInterval")).Value = 60;
					((Button) dialog.Controls.Find("btnSave", true)[0]).PerformClick();
				});
				Assert.True(Host.WaitFor(() => !host.Ui(() => dialog.Visible)));
				AssertSaved(host, module);
			}
			using (Host host = new Host(false))
			{
				PowerManagementModule module = host.Load<PowerManagementModule>();
				AssertSaved(host, module);
				PanelBase tab = (PanelBase) ((Hashtable) Field(host.Module<IConfiguration>(), "_configurationPanels"))["powerManagementModule"];
				// LoadSettings refills the tab from what was saved.
				host.Ui(() => tab.LoadSettings());
				Assert.Equal(60, ((TrackBar) Field(tab, "tbPowerSchemeCheckInterval")).Value);
				Assert.Single(((ListBox) Field(tab, "lstHigh")).Items);
			}
		}

		private static void AssertSaved(Host host, object module)
		{
			// Schemes[1] is missing because it was unchecked.
			Assert.Equal(new string[] { Schemes[0], Schemes[2], Schemes[3], Schemes[4], Schemes[5] }, Texts(Menu(host)));
			// Scheme 0 is active and was dragged into the high list, so the high icon shows.
			Assert.Same(Field(module, "_iconHigh"), TrayIcon(host, module, "Icon"));
			// With the check off, no periodic check thread is left.
			Assert.Null(Field(module, "_iconRefresh"));
		}
	}
}
