/*
 * Drives the notify popup module through a Host and checks placement, stacking, timeouts, click
 * handling, suppression, the test hotkey action and shutdown, reading the module's private state
 * by reflection. Popup looks up a shown form by title in the module's table of shown forms, Placed
 * polls until that form sits in the bottom-right corner of the primary working area, and Click
 * moves the real X pointer to the form's centre with xdotool. Each test builds its own Host in a
 * using block and loads the module into it, so every test starts with no popups shown.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using syneRia.Modules.Configuration;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.HotKey.Interfaces;
using syneRia.Modules.NotifyPopup;
using syneRia.Modules.NotifyPopup.Gui;
using syneRia.Modules.NotifyPopup.Gui.Controls;
using syneRia.Modules.NotifyPopup.Interfaces;
using Xunit;

namespace syneRia.Tests
{
	public class NotifyPopupTests
	{
		/// <summary>
		/// Captured once when the class is first used; every placement check compares popup edges
		/// with these fixed values.
		/// </summary>
		private static readonly Rectangle Area = Screen.PrimaryScreen.WorkingArea;

		static NotifyPopupTests()
		{
			// The module types bind to Modules/ through Host's resolver: set it up before any test runs.
			Assert.NotNull(Host.Folder);
		}

		/// <summary>The popups the module holds (its table of shown forms), by title.</summary>
		private static Form Popup(object module, string title)
		{
			// The table is keyed by the shown popup forms; only the keys are read, and the foreach
			// casts each one to FrmPopup.
			Hashtable shown = (Hashtable) typeof(NotifyPopupModule).GetField("_formsShownExtraInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
			// Enumerating a Hashtable while another thread changes it throws
			// InvalidOperationException; locking SyncRoot serialises this read with any writer
			// that takes the same lock.
			lock (shown.SyncRoot)
				foreach (FrmPopup popup in shown.Keys)
					if (title == (string) typeof(CtrlContainer).GetField("_title", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(popup.CtrlContainer))
						return popup;
			// Null means no shown popup has that title, either not yet shown or already removed
			// after its timeout; callers poll for both states.
			return null;
		}

		/// <summary>Waits until the popup stands at the bottom right of the working area.</summary>
		private static Form Placed(object module, string title)
		{
			Form popup = null;
			// Right and Bottom must both match the working area, so a popup that is still sliding
			// in or has been pushed up by a newer one does not count. The assignment inside the
			// lambda keeps the last popup seen, so a failed wait reports its visibility and
			// bounds, or "none", in the message.
			Assert.True(Host.WaitFor(() => (popup = Popup(module, title)) != null && popup.Visible && popup.Right == Area.Right && popup.Bottom == Area.Bottom), title + " " + Area + " " + (popup == null ? "none" : popup.Visible + " " + popup.Bounds));
			return popup;
		}

		/// <summary>Clicks with the X pointer in the middle of the popup, as a person would.</summary>
		private static void Click(Form popup, params string[] click)
		{
			// 76 is half of the 152-pixel side asserted in the first test, so a popup at (1768,
			// 928) gets the pointer at (1844, 1004). The click words are appended to the same
			// xdotool command, for example "click 3".
			Host.Xdotool("mousemove " + (popup.Left + 76) + " " + (popup.Top + 76) + " " + string.Join(" ", click));
		}

		private static Control Find(Control parent, string name)
		{
			// Searches all descendants and takes the first match; a name with no match throws
			// IndexOutOfRangeException.
			return parent.Controls.Find(name, true)[0];
		}

		[Fact]
		public void PopupSlidesInWithItsOverridesStacksAndClosesAfterItsTimeout()
		{
			using (Host host = new Host())
			{
				NotifyPopupModule module = host.Load<NotifyPopupModule>();
				PopupGraphicSettings settings = new PopupGraphicSettings();
				Font font = new Font("Tahoma", 12f);
				settings.TextFont = font;
				settings.TitleColor = Color.Red;
				settings.BackgroundStyle = PopupBackgroundStyle.Flat;
				// The 6-second timeout outlasts the 2-second one of the second popup, so the
				// second expires first. The settings object carries the font, title colour and
				// background style that the asserts below expect on the popup's container.
				module.ShowNotifyPopup(new Bitmap(16, 16), "First", "first text", 6, settings);
				FrmPopup first = (FrmPopup) Placed(module, "First");
				// Checked after Placed returns, so 152 by 152 is the size at the final position.
				Assert.Equal(new Size(152, 152), first.Size);
				// Same rather than Equal: the container must hold the exact Font instance that was
				// passed in.
				Assert.Same(font, first.CtrlContainer.TextFont);
				Assert.Equal(Color.Red, first.CtrlContainer.TitleColor);
				Assert.Equal(PopupBackgroundStyle.Flat, first.CtrlContainer.BackgroundStyle);

				// A newer popup takes the bottom place and pushes the earlier one up; when it
				// times out, the earlier one moves down again and then times out itself.
				module.ShowNotifyPopup(null, "Second", "second text", 2);
				Form second = Placed(module, "Second");
				// The earlier popup is pushed up until its bottom edge meets the newer one's top
				// edge.
				Assert.True(Host.WaitFor(() => first.Bottom == second.Top));
				Assert.True(Host.WaitFor(() => Popup(module, "Second") == null));
				Assert.NotNull(Placed(module, "First"));
				Assert.True(Host.WaitFor(() => Popup(module, "First") == null));
				// Timed-out popups are disposed, not only hidden.
				Assert.True(first.IsDisposed && second.IsDisposed);
			}
		}

		[Fact]
		public void ClicksReachTheHandlersOnTheBaseThreadTimeoutZeroStaysAndRightClickCloses()
		{
			using (Host host = new Host())
			{
				NotifyPopupModule module = host.Load<NotifyPopupModule>();
				ArrayList clicks = new ArrayList(), doubleClicks = new ArrayList();
				// A click is recorded only when the handler runs on the Framework's thread
				// (InvokeRequired is false). A handler called on the popup's own thread leaves the
				// list empty, and the wait below then fails.
				EventHandler click = (s, e) => { if (!host.Framework.InvokeRequired) clicks.Add(((UserObjectEventArgs) e).UserObject); };
				EventHandler doubleClick = (s, e) => { if (!host.Framework.InvokeRequired) doubleClicks.Add(((UserObjectEventArgs) e).UserObject); };
				// A timeout of 0 keeps the popup open until it is closed. The two strings are the
				// user objects that the handlers receive through UserObjectEventArgs.
				module.ShowNotifyPopup(null, "Stays", "until clicked", 0, click, "click object", doubleClick, "double click object");
				Form popup = Placed(module, "Stays");

				// xdotool button 1 is the left button.
				Click(popup, "click", "1");
				Assert.True(Host.WaitFor(() => clicks.Count > 0));
				Assert.Equal("click object", clicks[0]);
				// Two left clicks 100 ms apart make a double click; only doubleClicks is checked,
				// because the single-click list may grow as well.
				Click(popup, "click", "--repeat", "2", "--delay", "100", "1");
				Assert.True(Host.WaitFor(() => doubleClicks.Count > 0));
				Assert.Equal("double click object", doubleClicks[0]);

				// A popup shown later with a timeout comes and goes; the one without stays.
				module.ShowNotifyPopup(null, "Goes", "after two seconds", 2);
				Placed(module, "Goes");
				Assert.True(Host.WaitFor(() => Popup(module, "Goes") == null));
				// The same instance must still stand in the corner once the timed popup has gone.
				Assert.Same(popup, Placed(module, "Stays"));

				// Button 3, the right button, closes the popup even though its timeout is 0.
				Click(popup, "click", "3");
				Assert.True(Host.WaitFor(() => Popup(module, "Stays") == null));
			}
		}

		[Fact]
		public void SuppressionChosenOnTheTabIsSavedAndAppliedAtOnceAndInTheNextRun()
		{
			NotifyPopupModule module;
			using (Host host = new Host())
			{
				module = host.Load<NotifyPopupModule>();
				IConfiguration configuration = host.Module<IConfiguration>();
				// BeginInvoke runs the panel on the Framework's thread, so the test thread stays
				// free to find and drive the dialog.
				host.Framework.BeginInvoke((Action) (() => configuration.ShowConfigurationPanel(module)));
				Form dialog = null;
				// OpenForms is copied into an array before the search. !InvokeRequired picks the
				// ConfigurationPanel whose handle belongs to the thread that runs the lambda.
				Assert.True(Host.WaitFor(() => (dialog = host.Ui(() => Array.Find(new ArrayList(Application.OpenForms).ToArray(), f => f is ConfigurationPanel && !((Form) f).InvokeRequired) as Form)) != null));
				host.Ui(() =>
				{
					// Before anything is saved, the tab shows same-screen suppression, and Save
					// stays disabled until a choice changes.
					Assert.True(((RadioButton) Find(dialog, "rbSurpressNotificationsSameScreen")).Checked);
					Assert.False(Find(dialog, "btnSave").Enabled);
					((RadioButton) Find(dialog, "rbSurpressNotificationsAlways")).PerformClick();
					Assert.True(Find(dialog, "btnSave").Enabled);
					((Button) Find(dialog, "btnSave")).PerformClick();
				});
				// Either outcome counts, whether Save disposes the dialog or only hides it.
				Assert.True(Host.WaitFor(() => dialog.IsDisposed || !dialog.Visible));
				// The stored "surpressPopups" entries are enumerated, and the first one must hold
				// "alwaysSurpress".
				IEnumerator stored = configuration.GetSettings(module)["surpressPopups"];
				Assert.True(stored.MoveNext());
				Assert.Equal("alwaysSurpress", ((Setting) stored.Current).Value);

				module.ShowNotifyPopup(null, "Suppressed", "now", 5);
				// The wait must time out after 1500 ms: no popup with that title may appear at
				// all.
				Assert.False(Host.WaitFor(() => Popup(module, "Suppressed") != null, 1500));
			}
			// A fresh Host and module instance: the suppression now has to come from what the
			// first run saved.
			using (Host host = new Host(false))
			{
				module = host.Load<NotifyPopupModule>();
				module.ShowNotifyPopup(null, "Suppressed", "next run", 5);
				Assert.False(Host.WaitFor(() => Popup(module, "Suppressed") != null, 1500));
			}
		}

		[Fact]
		public void TestHotkeyActionShowsATestPopup()
		{
			using (Host host = new Host())
			{
				IHotKey hotKey = host.Load<IHotKey>();
				NotifyPopupModule module = host.Load<NotifyPopupModule>();
				// Only the first registered action is read, and it must be the test action.
				IEnumerator actions = hotKey.GetRegisteredActions(module);
				Assert.True(actions.MoveNext());
				syneRia.Modules.HotKey.HotKeyAction action = (syneRia.Modules.HotKey.HotKeyAction) actions.Current;
				Assert.Equal("notifyPopupTest", action.Id);
				Assert.Equal("Notify popup test", action.Name);
				// The delegate receives its own action as its argument; running it must show a
				// popup titled "Test".
				action.Action(action);
				Assert.NotNull(Placed(module, "Test"));
			}
		}

		[Fact]
		public void ExitWithAPopupOnScreenEndsTheProgram()
		{
			FrmPopup popup;
			Thread display;
			Host host;
			using (host = new Host())
			{
				NotifyPopupModule module = host.Load<NotifyPopupModule>();
				module.ShowNotifyPopup(null, "Open", "at exit", 0);
				popup = (FrmPopup) Placed(module, "Open");
				// The display thread is taken out of DisplayHandler while the module is still
				// live, so the check below can see that the thread has ended.
				object handler = typeof(NotifyPopupModule).GetField("_displayHandler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
				display = (Thread) typeof(DisplayHandler).GetField("_thread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
			}
			// The wait sits after the using block because the popup, the display thread and the
			// Framework may finish shutting down only after Dispose returns.
			Assert.True(Host.WaitFor(() => popup.IsDisposed && !display.IsAlive && host.Framework.IsDisposed));
		}
	}
}
