using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.HotKey.Interfaces;
using syneRia.Modules.NotifyPopup.Gui;
using syneRia.Modules.NotifyPopup.Interfaces;
using syneRia.Modules.RFactorUtil;
using syneRia.Modules.RFactorUtil.Gui;
using syneRia.Modules.RFactorUtil.Gui.Controls;
using syneRia.Modules.RFactorUtil.Networking;
using syneRia.Modules.Systray.Interfaces;
using Xunit;

namespace syneRia.Tests
{
	/// <summary>
	/// The rFactor utilities module as the plug-in manager loads it, on the real host, against the
	/// match server stand-in (stubs/rfactor/matchserver.py) on its fixed ports of an address of its own, fed from a data file
	/// of this test's own that a test may change between fetches.
	/// </summary>
	public class RFactorUtilTests : IDisposable
	{
		private static readonly string Stubs = Path.GetFullPath(Path.Combine(Host.Folder, "../../../../stubs/rfactor"));
		/// <summary>
		/// The process id in the name keeps concurrent test processes from sharing one file, while
		/// every test in this process uses the same path, one after another.
		/// </summary>
		private static readonly string Data = Path.Combine(Path.GetTempPath(), "syneRia-rfactor-tests-" + Process.GetCurrentProcess().Id + ".json");
		// The protocol's ports are fixed: an address of its own keeps the stand-in clear of one that
		// start.sh runs on 127.0.0.1.
		private const string Address = "127.0.0.77";
		private const string Arg = "-rFactorUtil_matchUrl=" + Address;

		/// <summary>
		/// A racecast record with three aids, two AI, 1500 s left and 18 laps. Tests build variants
		/// by plain string Replace, so a replaced fragment must occur only where the change is
		/// meant (for example "45" appears only as the global ping).
		/// </summary>
		private const string Sunday = "{\"ip\": \"127.0.0.2\", \"port\": 34297, \"mod\": \"F1 Season\", \"game\": \"Sunday league\", \"track\": \"Monza\", \"aids\": [\"tractionControl\", \"antiLockBraking\", \"autoShift\"], \"globalPing\": 45, \"players\": 7, \"maxPlayers\": 20, \"ai\": 2, \"session\": \"race\", \"racecast\": true, \"carClasses\": [\"F1\", \"F3\"], \"timeLeft\": 1500, \"laps\": 18}";
		/// <summary>
		/// A full (12 of 12), passworded qualifying record with no "ai" key and null laps. The
		/// first test expects the null laps to read back as -1.
		/// </summary>
		private const string Night = "{\"ip\": \"127.0.0.3\", \"port\": 34297, \"mod\": \"GT Legends\", \"game\": \"GT night\", \"track\": \"Spa\", \"aids\": [\"autoClutch\", \"invulnerability\", \"autoPitstop\"], \"globalPing\": 80, \"players\": 12, \"maxPlayers\": 12, \"session\": \"qualify\", \"passworded\": true, \"carClasses\": [\"GT1\", \"GT2\"], \"timeLeft\": 600, \"laps\": null}";
		/// <summary>
		/// Has no aids and no globalPing key, which read back as None and -1. Its timeLeft is 0, so
		/// only laps show in the lists. One test swaps its port for 1 to 400 to make 400 distinct
		/// records.
		/// </summary>
		private const string Corner = "{\"ip\": \"127.0.0.4\", \"port\": 34300, \"mod\": \"Touring\", \"game\": \"Practice corner\", \"track\": \"Mills\", \"players\": 1, \"maxPlayers\": 16, \"ai\": 5, \"session\": \"practice\", \"carClasses\": [\"TC\"], \"timeLeft\": 0, \"laps\": 5}";
		/// <summary>
		/// The body of a JSON object without its braces, mapping two buddy names to the addresses
		/// of the first two server records; WriteData adds the braces.
		/// </summary>
		private const string Buddies = "\"Alice\": \"127.0.0.2:34297\", \"Bob\": \"127.0.0.3:34297\"";

		/// <summary>
		/// Stopped once by Dispose and possibly earlier by a test; StopMatch tolerates both.
		/// </summary>
		private Process _match;

		public RFactorUtilTests()
		{
			// Module types bind to Modules/ through the resolver that Host sets up.
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Host).TypeHandle);
			WriteData(Buddies, Sunday, Night, Corner);
			StartMatch();
		}

		public void Dispose()
		{
			StopMatch();
			File.Delete(Data);
		}

		private static void WriteData(string buddies, params string[] servers)
		{
			File.WriteAllText(Data, "{\"servers\": [" + string.Join(", ", servers) + "], \"buddies\": {" + buddies + "}}");
		}

		private void StartMatch()
		{
			_match = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, "matchserver.py") + "\" \"" + Data + "\" " + Address) { UseShellExecute = false, RedirectStandardOutput = true });
			// It reports once it listens on both ports.
			Assert.StartsWith("rFactor match server stand-in", _match.StandardOutput.ReadLine());
		}

		private void StopMatch()
		{
			if (!_match.HasExited)
			{
				_match.Kill();
				_match.WaitForExit();
			}
		}

		// Module types stay out of the helpers' signatures: xunit reads them before the module
		// assembly can be resolved from Modules/.
		private static T Field<T>(object o, string name)
		{
			// Type.GetField with NonPublic does not return private fields of base classes, so the
			// loop climbs base types until one declares the field. If none does, type becomes null
			// and the next lookup throws NullReferenceException.
			Type type = o.GetType();
			while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null)
				type = type.BaseType;
			return (T) type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		private static void Call(object o, string name, params object[] args)
		{
			// Unlike Field, this looks only at the runtime type itself. Event handlers are called
			// with two nulls for sender and args. An exception inside the method reaches the test
			// wrapped in TargetInvocationException.
			o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}

		private static T Server<T>(object util, string game)
		{
			// Returns the first server whose game name equals the argument exactly, or null when
			// none does. The cast through object keeps the module type out of the signature.
			return (T) (object) Array.Find(((RFactorUtil) util).GetServerInfos(), s => s.GameName == game);
		}

		/// <summary>Loads the module and waits for the end of the first fetch it starts.</summary>
		private static T LoadModule<T>(Host host)
		{
			RFactorUtilModule module = host.Load<RFactorUtilModule>();
			RFactorUtil util = Field<RFactorUtil>(module, "_rFactorUtil");
			// Both conditions are needed: the timestamp shows that a fetch completed, and the flag
			// shows that no follow-up fetch is still running when the test begins.
			Assert.True(Host.WaitFor(() => util.LatestServerListUpdateTime != DateTime.MinValue && !util.FetchingRaceList));
			return (T) (object) module;
		}

		/// <summary>A visible window of this host's UI thread (earlier hosts' windows may linger).</summary>
		private static Form OpenForm(Host host, Predicate<Form> match)
		{
			// InvokeRequired is checked inside host.Ui, so it is false only for forms created on
			// this host's UI thread. That filters out forms left by earlier hosts.
			return OpenForm(host, f => match(f) && !f.InvokeRequired, true);
		}

		private static Form OpenForm(Host host, Predicate<Form> match, bool anyThread)
		{
			Form form = null;
			// Application.OpenForms is copied into an array on the UI thread, so the search sees a
			// stable snapshot. The first visible form that matches is returned; polling repeats
			// until one appears or Host.WaitFor gives up.
			Assert.True(Host.WaitFor(() => (form = host.Ui(() => (Form) Array.Find(new ArrayList(Application.OpenForms).ToArray(), f => ((Form) f).Visible && match((Form) f)))) != null));
			return form;
		}

		private static bool Closed(Form form)
		{
			// A form counts as closed once it is either disposed or merely hidden, as modal
			// dialogs are hidden rather than disposed when their result is set.
			return Host.WaitFor(() => form.IsDisposed || !form.Visible);
		}

		/// <summary>Waits for a message box with that title (on whichever thread shows it), answers it and returns its text.</summary>
		private static string Answer(Host host, string title, DialogResult result)
		{
			// The box is found by its Windows Forms implementation class name and its private text
			// field. It may be on any thread, so the match does not demand this host's UI thread.
			Form box = OpenForm(host, f => f.Text == title && f.GetType().Name == "MessageBoxForm", true);
			string text = (string) box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
			// Setting DialogResult on the box's own thread ends its modal loop; Closed then
			// confirms it went away before the text is returned.
			box.Invoke((System.Action) (() => box.DialogResult = result));
			Assert.True(Closed(box));
			return text;
		}

		/// <summary>Runs the call later on the UI thread, for calls that show a modal window.</summary>
		private static void Later(Host host, System.Action call)
		{
			// BeginInvoke returns at once, so the test thread stays free to find and answer the
			// modal window that the call opens. A synchronous host.Ui call would block until that
			// window closed.
			host.Framework.BeginInvoke(call);
		}

		/// <summary>The rows of a list view, columns joined by "|".</summary>
		private static string[] Rows(Host host, ListView list)
		{
			// For example, an item with sub-items "", "GT night" and "Spa" gives "|GT night|Spa";
			// an empty first column shows as a leading bar.
			return host.Ui(() => Array.ConvertAll(new ArrayList(list.Items).ToArray(), i => string.Join("|", Array.ConvertAll(new ArrayList(((ListViewItem) i).SubItems).ToArray(), c => ((ListViewItem.ListViewSubItem) c).Text))));
		}

		private static void Select(Host host, ListView list, string text)
		{
			// Every item is set, not only the match, so earlier selections are cleared. An item is
			// selected when any of its columns equals the text exactly, so a text found in several
			// rows selects all of them.
			host.Ui(() => { foreach (ListViewItem item in list.Items) item.Selected = Array.IndexOf(Array.ConvertAll(new ArrayList(item.SubItems).ToArray(), c => ((ListViewItem.ListViewSubItem) c).Text), text) >= 0; });
		}

		/// <summary>The module's entry in the tray menu with that text.</summary>
		private static MenuItem MenuItem(Host host, string text)
		{
			return host.Ui(() =>
			{
				// Reads the tray module's private context menu and searches the module's own top
				// entry for the sub-entry; the lambda returns null when either entry is missing.
				foreach (MenuItem item in ((ContextMenu) Field<ContextMenu>(host.Module<ISystray>(), "_contextMenu")).MenuItems)
					if (item.Text == "rFactor utilities")
						foreach (MenuItem sub in item.MenuItems)
							if (sub.Text == text)
								return sub;
				return null;
			});
		}

		/// <summary>A property of the module's tray icon, null while it has none.</summary>
		private static object TrayIcon(Host host, object module, string property)
		{
			// The tray module keys its icon displays by module. A missing entry gives null here
			// instead of a reflection call on null.
			object display = host.Ui(() => Field<Hashtable>(host.Module<ISystray>(), "_moduleIconDisplay")[module]);
			return display == null ? null : display.GetType().GetProperty(property).GetValue(display, null);
		}

		/// <summary>The join step that Mono cannot start (rfactor:// through the shell) ends in the code's own error box.</summary>
		private static void JoinFails(Host host, System.Action join)
		{
			Later(host, join);
			// Every join path ends the same way in these tests, so each join check is only that
			// this error box appears and is dismissed.
			Assert.StartsWith("An exception occured when trying to start rFactor.", Answer(host, "Error", DialogResult.OK));
		}

		/// <summary>Runs start and waits for the end of a fetch that begins after it.</summary>
		private static void Fetch(object util, System.Action start)
		{
			// The handler is attached before start runs, so an end event raised quickly cannot be
			// missed.
			ManualResetEvent ended = new ManualResetEvent(false);
			// The handler only sets the event; the test thread does the waiting, with a one-second
			// limit per try.
			RaceListFetchEndedEventHandler handler = (s, e) => ended.Set();
			((RFactorUtil) util).RaceListFetchEnded += handler;
			// A refresh asked for while the fetch thread is not yet waiting again is lost: ask again.
			Assert.True(Host.WaitFor(() => { start(); return ended.WaitOne(1000); }));
			((RFactorUtil) util).RaceListFetchEnded -= handler;
			// After the end event, the private flag is also awaited so that the next step begins
			// with no fetch in progress.
			Assert.True(Host.WaitFor(() => !Field<bool>(util, "_fetchingRaceList")));
		}

		[Fact]
		public void FetchParsesTheServerRecordsAndTheTrayRefreshReportsAServerGoneOnce()
		{
			// Tests that use util directly do so from the test thread, while menu clicks go
			// through host.Ui.
			using (Host host = new Host(Arg))
			{
				RFactorUtil util = Field<RFactorUtil>(LoadModule<object>(host), "_rFactorUtil");
				// All three default records parse. The expected values trace from the data:
				// Night's null laps read as -1, and Corner's missing globalPing reads as -1 and
				// its missing aids as None.
				Assert.Equal(3, util.GetServerInfos().Length);
				RFactorServerInfo sunday = Server<RFactorServerInfo>(util, "Sunday league");
				// The car classes read back joined by a comma with no space, "F1,F3"; the first
				// value rebuilds the address as ip:port from the two fields.
				Assert.Equal(new object[] { "127.0.0.2:34297", "F1 Season", "Monza", RFactorAids.TractionControl | RFactorAids.AntiLockBraking | RFactorAids.AutoShift, 45, 7, 2, 20, RFactorSession.Race, true, false, 1500, 18, "F1,F3" },
					new object[] { sunday.Ip + ":" + sunday.Port, sunday.ModName, sunday.TrackName, sunday.Aids, sunday.GlobalPing, sunday.NumberOfPlayers, sunday.NumberOfAi, sunday.MaximumNumberOfPlayers, sunday.Session, sunday.Racecast, sunday.Passworded, sunday.TimeLeft, sunday.LapsLeft, sunday.CarFilterClassesConcatenate });
				RFactorServerInfo night = Server<RFactorServerInfo>(util, "GT night");
				Assert.Equal(new object[] { RFactorAids.AutoClutch | RFactorAids.Invulnerability | RFactorAids.AutoPitstop, RFactorSession.Qualify, true, false, 600, -1, "GT1,GT2" },
					new object[] { night.Aids, night.Session, night.Passworded, night.Racecast, night.TimeLeft, night.LapsLeft, night.CarFilterClassesConcatenate });
				RFactorServerInfo corner = Server<RFactorServerInfo>(util, "Practice corner");
				Assert.Equal(new object[] { RFactorAids.None, -1, RFactorSession.Practice, 0, 5, 5 },
					new object[] { corner.Aids, corner.GlobalPing, corner.Session, corner.TimeLeft, corner.LapsLeft, corner.NumberOfAi });

				// A server that goes while something still watches it is reported removed once,
				// not again on every later fetch.
				int removed = 0;
				// Counts removal events from here on. Attaching a session handler to the corner
				// server makes it watched, the case in which its removal is reported.
				util.RFactorServerInfoRemoved += (s, e) => removed++;
				corner.SetSessionChangedEventHandler((s, e) => { });
				// Drops the corner record; the first fetch is started from the tray menu's Refresh
				// entry, and the second directly.
				WriteData(Buddies, Sunday, Night);
				Fetch(util, () => host.Ui(() => MenuItem(host, "Refresh").PerformClick()));
				// Expected after the first fetch without the corner: two servers left, the held
				// corner object marked offline, and one removal event.
				Assert.Equal(new object[] { 2, false, 1 }, new object[] { util.GetServerInfos().Length, corner.Online, removed });
				Fetch(util, () => util.Refresh());
				Assert.Equal(1, removed);

				// The server lists can be read while a fetch adds servers.
				Exception failed = null;
				bool reading = true;
				// Reads both server lists in a tight loop on its own thread and keeps the first
				// exception, so a failure during the fetch surfaces in the assertion below.
				Thread reader = new Thread(() => { try { while (reading) { util.GetServerInfos(); util.GetFilteredServerInfos(); } } catch (Exception e) { failed = e; } });
				reader.Start();
				// Replacing the port gives 400 records on ports 1 to 400, so the fetch adds many
				// servers while the reader loops.
				WriteData(Buddies, Enumerable.Range(1, 400).Select(p => Corner.Replace("34300", p.ToString())).ToArray());
				Fetch(util, () => util.Refresh());
				// The flag is cleared only after the fetch ended, so the reader overlapped the
				// whole fetch before it is joined.
				reading = false;
				reader.Join();
				Assert.Null(failed);
			}
		}

		[Fact]
		public void BuddyPopupsAndTrayIconFollowTheBuddiesAndTheTrayMenuOpensTheWindows()
		{
			using (Host host = new Host(Arg))
			{
				// The popup module is loaded before this module so the buddy notices have a popup
				// to show in.
				host.Load<INotifyPopup>();
				object module = LoadModule<object>(host);
				RFactorUtil util = Field<RFactorUtil>(module, "_rFactorUtil");
				// Buddies are added on the UI thread. Carl has no entry in the default buddy data,
				// so he must read as offline with no server.
				host.Ui(() => { util.AddBuddy(new RFactorBuddyInfo("Alice")); util.AddBuddy(new RFactorBuddyInfo("Carl")); });
				Fetch(util, () => util.Refresh());
				RFactorBuddyInfo alice = Array.Find(util.GetBuddyInfos(), b => b.RegisteredName == "Alice");
				RFactorBuddyInfo carl = Array.Find(util.GetBuddyInfos(), b => b.RegisteredName == "Carl");
				Assert.Equal(new object[] { true, Server<RFactorServerInfo>(util, "Sunday league"), false, null }, new object[] { alice.IsOnline, alice.Server, carl.IsOnline, carl.Server });
				// The popup slides in: it is clicked once it stands at the bottom of the screen.
				FrmPopup popup = (FrmPopup) OpenForm(host, f => f is FrmPopup && f.Bottom == Screen.PrimaryScreen.WorkingArea.Bottom && Field<string>(((FrmPopup) f).CtrlContainer, "_title") == "rFactor buddies", true);
				Assert.Equal(new object[] { "rFactor buddies", "Your buddy \"Alice\" is online at \"Sunday league\"." },
					new object[] { Field<string>(popup.CtrlContainer, "_title"), Field<string>(popup.CtrlContainer, "_text") });
				Assert.True(Host.WaitFor(() => (string) TrayIcon(host, module, "TooltipText") == "1 buddy is online."));

				// A click on the popup opens the window of the buddy's server.
				Host.Xdotool("mousemove " + (popup.Left + 76) + " " + (popup.Top + 76) + " click 1");
				Form server = OpenForm(host, f => f is FrmServer);
				// The server window opened by the click is checked by its game name box.
				Assert.Equal("Sunday league", host.Ui(() => Field<TextBox>(server, "txtGameName").Text));

				// Carl comes online, Alice leaves.
				host.Ui(() => popup.Close());
				// In this data Alice has no entry and Carl is at the night server. Of the two
				// registered buddies only Carl is online, so the tooltip still counts one until
				// Bob is added.
				WriteData("\"Carl\": \"127.0.0.3:34297\", \"Bob\": \"127.0.0.4:34300\"", Sunday, Night, Corner);
				Fetch(util, () => util.Refresh());
				// The popup text is compared verbatim, spacing included.
				Assert.True(Host.WaitFor(() => host.Ui(() => Array.Exists(new ArrayList(Application.OpenForms).ToArray(), f => f is FrmPopup && Field<string>(((FrmPopup) f).CtrlContainer, "_text") == "Your buddy \"Alice\"  has gone offline."))));
				Assert.Equal("1 buddy is online.", TrayIcon(host, module, "TooltipText"));
				host.Ui(() => util.AddBuddy(new RFactorBuddyInfo("Bob")));
				Fetch(util, () => util.Refresh());
				Assert.True(Host.WaitFor(() => (string) TrayIcon(host, module, "TooltipText") == "2 buddies are online."));

				// Calls the tray icon's click handler directly on the UI thread, as a click on the
				// icon would.
				host.Ui(() => ((EventHandler) TrayIcon(host, module, "IconClickEventHandler"))(null, EventArgs.Empty));
				OpenForm(host, f => f is FrmBuddies);
				// The sub-menu is read from the parent of the Refresh entry, so separators are
				// listed too, as "-".
				Assert.Equal(new string[] { "Buddies...", "Servers...", "Favorites...", "-", "Join by IP...", "-", "Refresh" },
					host.Ui(() => Array.ConvertAll(new ArrayList(MenuItem(host, "Refresh").Parent.MenuItems).ToArray(), i => ((MenuItem) i).Text)));
				host.Ui(() => MenuItem(host, "Servers...").PerformClick());
				OpenForm(host, f => f is FrmServers);
				host.Ui(() => MenuItem(host, "Favorites...").PerformClick());
				OpenForm(host, f => f is FrmFavorites);
				// Should the popup module fail to shut down, the fetch threads must not outlive the run.
				util.Stop();
			}
		}

		[Fact]
		public void HotkeysOpenTheWindowsAndTheRefreshHotkeyReportsAFailedFetch()
		{
			using (Host host = new Host(Arg))
			{
				IHotKey hotKey = host.Load<IHotKey>();
				object module = LoadModule<object>(host);
				Hashtable actions = new Hashtable();
				// The hotkey module lists this module's actions as an enumerator; each action is
				// stored by its id, and exactly five are expected.
				IEnumerator registered = hotKey.GetRegisteredActions((syneRia.Framework.Interfaces.IModule) module);
				while (registered.MoveNext())
					actions[((syneRia.Modules.HotKey.HotKeyAction) registered.Current).Id] = registered.Current;
				Assert.Equal(5, actions.Count);
				// An action's delegate takes its own action object as its argument.
				System.Action<string> press = id => ((syneRia.Modules.HotKey.HotKeyAction) actions[id]).Action((syneRia.Modules.HotKey.HotKeyAction) actions[id]);

				press("showBuddiesForm");
				OpenForm(host, f => f is FrmBuddies);
				press("showServersForm");
				OpenForm(host, f => f is FrmServers);
				press("showFavoritesForm");
				OpenForm(host, f => f is FrmFavorites);
				// The join dialog is modal on the base thread, which the hotkey waits for.
				Thread join = new Thread(() => press("joinByIp"));
				join.Start();
				Form dialog = OpenForm(host, f => f is FrmNewIpServer);
				host.Ui(() => dialog.DialogResult = DialogResult.Cancel);
				Assert.True(join.Join(5000));

				StopMatch();
				press("refresh");
				Assert.StartsWith("An error occured when trying to refresh the server list and the buddy list. Error messages: ", Answer(host, "Error", DialogResult.OK));
				// Should the hotkey module fail to shut down, the fetch threads must not outlive the run.
				Field<RFactorUtil>(module, "_rFactorUtil").Stop();
			}
		}

		[Fact]
		public void BuddiesWindowShowsTheBuddiesAndItsLinksJoinShowTheServerConfigureAndRefresh()
		{
			using (Host host = new Host(Arg))
			{
				object module = LoadModule<object>(host);
				RFactorUtil util = Field<RFactorUtil>(module, "_rFactorUtil");
				// Three buddies against the default data: two at the first two servers, and Carl
				// without an entry.
				host.Ui(() => { util.AddBuddy(new RFactorBuddyInfo("Alice")); util.AddBuddy(new RFactorBuddyInfo("Bob")); util.AddBuddy(new RFactorBuddyInfo("Carl")); });
				Fetch(util, () => util.Refresh());
				host.Ui(() => MenuItem(host, "Buddies...").PerformClick());
				FrmBuddies buddies = (FrmBuddies) OpenForm(host, f => f is FrmBuddies);
				ListView list = Field<ListView>(buddies, "lstBuddies");
				Assert.StartsWith("Buddies (latest update: ", host.Ui(() => buddies.Text));
				// Rows show name, online, and server game name; an offline buddy has an empty last
				// column.
				Assert.Equal(new string[] { "Alice|Yes|Sunday league", "Bob|Yes|GT night", "Carl|No|" }, Rows(host, list));

				Select(host, list, "Carl");
				// With an offline buddy selected, both the join and the server-info links are
				// disabled.
				Assert.Equal(new bool[] { false, false }, host.Ui(() => new bool[] { Field<LinkLabel>(buddies, "lnkJoinServer").Enabled, Field<LinkLabel>(buddies, "lnkServerInfo").Enabled }));
				Select(host, list, "Bob");
				// Bob's server is passworded, so joining shows the notice instead of starting the
				// game. The call goes through Later because the notice is modal.
				Later(host, () => Call(buddies, "lnkJoinServer_Click", null, null));
				Assert.StartsWith("Servers with a password can't be joined from outside rFactor", Answer(host, "Notice", DialogResult.OK));
				Select(host, list, "Alice");
				Assert.Equal(new bool[] { true, true }, host.Ui(() => new bool[] { Field<LinkLabel>(buddies, "lnkJoinServer").Enabled, Field<LinkLabel>(buddies, "lnkServerInfo").Enabled }));
				JoinFails(host, () => Call(buddies, "lnkJoinServer_Click", null, null));
				host.Ui(() => Call(buddies, "lnkServerInfo_Click", null, null));
				// The server-info link opens the selected buddy's server window, checked by its
				// address.
				Assert.Equal("127.0.0.2:34297", host.Ui(() => Field<TextBox>(OpenForm(host, f => f is FrmServer), "txtAddress").Text));

				// The configure link opens the configuration panel modally, hence Later; Cancel
				// closes it without changes.
				Later(host, () => Call(buddies, "lnkConfigureBuddies_LinkClicked", null, null));
				Form dialog = OpenForm(host, f => f is syneRia.Modules.Configuration.ConfigurationPanel);
				host.Ui(() => dialog.DialogResult = DialogResult.Cancel);

				// Only Bob has an entry now, at the corner server, so after the refresh Bob is
				// online there and Alice goes offline.
				WriteData("\"Bob\": \"127.0.0.4:34300\"", Sunday, Night, Corner);
				Fetch(util, () => host.Ui(() => Call(buddies, "lnkRefresh_LinkClicked", null, null)));
				// Online buddies sort first.
				Assert.True(Host.WaitFor(() => Rows(host, list)[0] == "Bob|Yes|Practice corner"));
				Assert.Equal(new string[] { "Bob|Yes|Practice corner", "Alice|No|", "Carl|No|" }, Rows(host, list));
			}
		}

		[Fact]
		public void ServersWindowListsPingsAndRedrawsTheServersAndAServerBackIsShownOnline()
		{
			using (Host host = new Host(Arg))
			{
				object module = LoadModule<object>(host);
				RFactorUtil util = Field<RFactorUtil>(module, "_rFactorUtil");
				host.Ui(() => MenuItem(host, "Servers...").PerformClick());
				FrmServers servers = (FrmServers) OpenForm(host, f => f is FrmServers);
				ListView list = Field<ListView>(servers, "lstServers");
				// The title counts shown against all servers, "3/3" with no filter active.
				Assert.StartsWith("Servers: 3/3 (latest update: ", host.Ui(() => servers.Text));
				// Busiest first; pings: latest/average/global, local ones once the pings are back.
				Assert.True(Host.WaitFor(() => Array.TrueForAll(util.GetServerInfos(), s => s.LocalPingInfo.PingCount > 0), 15000));
				// A row still containing "|-/-/" has no local ping yet, so this waits until the
				// list shows them.
				Assert.True(Host.WaitFor(() => !Array.Exists(Rows(host, list), r => r.Contains("|-/-/"))));
				// Local latest and average vary from run to run, so they become "ping/" and only
				// the global part stays exact.
				string[] rows = Array.ConvertAll(Rows(host, list), r => System.Text.RegularExpressions.Regex.Replace(r, @"\|\d+/\d+/", "|ping/"));
				// The order is by player count: 12, 7, 1. Traced from the data: 600 s gives "Q
				// (10m)", 1500 s and 18 laps give "R (25m/18L)", and 7 players, 2 AI and 20
				// maximum give "7(2)/20". Night has no ai key and shows "12/12". The corner's 0 s
				// shows only "(5L)", and its -1 global ping shows "-".
				Assert.Equal(new string[] { "+|GT night|Spa|GT Legends|12/12|Q (10m)|ping/80|GT1,GT2", "|Sunday league|Monza|F1 Season|7(2)/20|R (25m/18L)|ping/45|F1,F3", "|Practice corner|Mills|Touring|1(5)/16|P (5L)|ping/-|TC" }, rows);

				// Session and global ping alone change: the row follows.
				WriteData(Buddies, Sunday.Replace("\"race\"", "\"warmup\"").Replace("45", "50"), Night, Corner);
				Fetch(util, () => host.Ui(() => Call(servers, "lnkRefresh_LinkClicked", null, null)));
				Assert.True(Host.WaitFor(() => Array.Exists(Rows(host, list), r => r.Contains("|W (25m/18L)|") && r.EndsWith("/50|F1,F3"))));

				Select(host, list, "Sunday league");
				host.Ui(() => Call(servers, "lnkAddToFavorites_LinkClicked", null, null));
				// The favorite is stored under the game name, and the add link turns off for a
				// server already in the favorites.
				Assert.True(Field<RFactorFavorites>(module, "_rFactorFavorites").IsFavorite("Sunday league"));
				Assert.False(host.Ui(() => Field<LinkLabel>(servers, "lnkAddToFavorites").Enabled));
				JoinFails(host, () => Call(servers, "lnkJoinServer_LinkClicked", null, null));

				// The practice corner goes and comes back while its server window stays open.
				Select(host, list, "Practice corner");
				// Opens the corner's server window, which stays open while its server disappears
				// and returns.
				host.Ui(() => Call(servers, "lnkServerInfo_LinkClicked", null, null));
				OpenForm(host, f => f is FrmServer);
				WriteData(Buddies, Sunday, Night);
				// Two fetches without the corner come before the title is checked for "2/2".
				Fetch(util, () => util.Refresh());
				Fetch(util, () => util.Refresh());
				Assert.True(Host.WaitFor(() => host.Ui(() => servers.Text).StartsWith("Servers: 2/2 ")));
				WriteData(Buddies, Sunday, Night, Corner);
				Fetch(util, () => util.Refresh());
				Assert.True(Host.WaitFor(() => host.Ui(() => servers.Text).StartsWith("Servers: 3/3 ")));
				// The returning server is listed again with the same columns as before its
				// removal.
				Assert.Contains(Rows(host, list), r => r.StartsWith("|Practice corner|Mills|Touring|1(5)/16|P (5L)|"));

				// A server whose host answers no ping (192.0.2.3, a documentation address) ends timed
				// out, not with a ping.
				Ping? silent = null;
				// Listens on the private ping component's end event and keeps only the result for
				// the record added below.
				Field<PingServers>(util, "_pingServer").endPing += (s, e) => { if (e.server.GameName == "Silent corner") silent = e.ping; };
				// The fourth record is the corner record with its address and game name replaced.
				WriteData(Buddies, Sunday, Night, Corner, Corner.Replace("127.0.0.4", "192.0.2.3").Replace("Practice corner", "Silent corner"));
				Fetch(util, () => util.Refresh());
				Assert.True(Host.WaitFor(() => silent != null, 15000));
				// A timed-out ping ends with status TimeOut and -1 as its value.
				Assert.Equal(new object[] { PingStatus.TimeOut, -1 }, new object[] { silent.Value.status, silent.Value.ping });
			}
		}

		[Fact]
		public void FilterEditorAddsSetsAndClearsNamedFiltersWhichAreSavedAndRestored()
		{
			using (Host host = new Host(Arg))
			{
				object module = LoadModule<object>(host);
				RFactorServerInfoFilters filters = Field<RFactorServerInfoFilters>(module, "_rFactorServerInfoFilters");
				host.Ui(() => MenuItem(host, "Servers...").PerformClick());
				FrmServers servers = (FrmServers) OpenForm(host, f => f is FrmServers);
				ListView list = Field<ListView>(servers, "lstServers");
				// Renders the title up to " (" followed by the listed game names in list order,
				// for example "Servers: 1/3 Sunday league".
				Func<string> shown = () => host.Ui(() => servers.Text.Substring(0, servers.Text.IndexOf(" (")) + " " + string.Join(",", Array.ConvertAll(new ArrayList(list.Items).ToArray(), i => ((ListViewItem) i).SubItems[1].Text)));
				host.Ui(() => Call(servers, "lnkFilter_LinkClicked", null, null));
				FrmServersFilter editor = (FrmServersFilter) OpenForm(host, f => f is FrmServersFilter);
				System.Action set = () => host.Ui(() => Field<Button>(editor, "btnSet").PerformClick());

				// The name dialog is modal, so the add link runs through Later while the test
				// fills in the dialog.
				Later(host, () => Call(editor, "lnkAddFilter_LinkClicked", null, null));
				Form name = OpenForm(host, f => f is FrmFilterName);
				host.Ui(() => { Field<TextBox>(name, "txtName").Text = "racecast"; Field<Button>(name, "btnOk").PerformClick(); });
				Assert.True(Closed(name));
				// Only the first server has racecast on, so setting the filter leaves one row.
				host.Ui(() => Field<ChkBase>(editor, "chkRacecast").CheckState = CheckState.Checked);
				set();
				Assert.Equal("Servers: 1/3 Sunday league", shown());
				// Indeterminate puts racecast back to ignored; auto pit stop checked leaves only
				// the night server, the one with that aid.
				host.Ui(() => { Field<ChkBase>(editor, "chkRacecast").CheckState = CheckState.Indeterminate; Field<ChkBase>(editor, "chkAidAutoPitStop").CheckState = CheckState.Checked; });
				set();
				Assert.Equal("Servers: 1/3 GT night", shown());
				host.Ui(() => Call(servers, "lnkClearFilter_LinkClicked", null, null));
				// Clearing shows all three again in the window's own order.
				Assert.Equal("Servers: 3/3 GT night,Sunday league,Practice corner", shown());

				// Reopened with no filter active, the editor edits the stored default, and the
				// "filter new tracks by default" toggle alone can be set.
				host.Ui(() => editor.Close());
				host.Ui(() => Call(servers, "lnkFilter_LinkClicked", null, null));
				// The old editor may still be in the open-forms list until it is disposed, hence
				// the check for a live form.
				editor = (FrmServersFilter) OpenForm(host, f => f is FrmServersFilter && !f.IsDisposed);
				RFactorServerInfoFilter stored = filters.GetFilter("< default >");
				// The editor edits the very filter object stored under the default name, not a
				// copy.
				Assert.Same(stored, Field<RFactorServerInfoFilter>(editor, "_editingFilter"));
				host.Ui(() => Call(editor, "menuItemFilterNewTracksByDefault_Click", null, null));
				// Toggling this menu entry alone must enable the set button.
				Assert.True(host.Ui(() => Field<Button>(editor, "btnSet").Enabled));
				set();
				// After set, the default filter is the active one and carries the toggle.
				Assert.Equal(new object[] { stored, true }, new object[] { filters.ActiveFilter, stored.NewTracksDefaultFiltered });
			}
			using (Host host = new Host(false, Arg))
			{
				// Built with false, this host reads what the first saved. Two filters are kept:
				// the default and the named one, whose racecast stays ignored and whose auto pit
				// stop stays on, the last values set before the clear.
				RFactorServerInfoFilters filters = Field<RFactorServerInfoFilters>(host.Load<RFactorUtilModule>(), "_rFactorServerInfoFilters");
				RFactorServerInfoFilter racecast = filters.GetFilter("racecast");
				Assert.Equal(new object[] { 2, "< default >", true, RFactorServerInfoFilter.ThreeState.Ignored, RFactorServerInfoFilter.ThreeState.Enabled },
					new object[] { filters.GetFilters().Length, filters.ActiveFilter.Name, filters.ActiveFilter.NewTracksDefaultFiltered, racecast.Racecast, racecast.AidAutoPitstop });
			}
		}

		[Fact]
		public void FilterRulesOnTheFetchedServers()
		{
			using (Host host = new Host(Arg))
			{
				// The rules below run against the three fetched servers, with no window involved.
				RFactorServerInfo[] all = Field<RFactorUtil>(LoadModule<object>(host), "_rFactorUtil").GetServerInfos();
				RFactorServerInfoFilter filter = new RFactorServerInfoFilter("rules");
				// Lists the game names the filter keeps, sorted, for example "GT night,Practice
				// corner,Sunday league" for a fresh filter.
				Func<string> kept = () => { ArrayList names = new ArrayList(); foreach (RFactorServerInfo s in all) if (!filter.IsServerFiltered(s)) names.Add(s.GameName); names.Sort(); return string.Join(",", (string[]) names.ToArray(typeof(string))); };
				Assert.Equal("GT night,Practice corner,Sunday league", kept());
				// A filter equals a filter of its name only.
				Assert.Equal(new bool[] { true, false, false }, new bool[] { filter.Equals(new RFactorServerInfoFilter("rules")), filter.Equals(null), filter.Equals("rules") });

				// Three-state: Enabled wants the aid, Disabled wants it off, Ignored takes both.
				filter.AidTractionControl = RFactorServerInfoFilter.ThreeState.Enabled;
				// Only the first server has traction control, so requiring it keeps one.
				Assert.Equal("Sunday league", kept());
				filter.AidTractionControl = RFactorServerInfoFilter.ThreeState.Disabled;
				filter.AidInvulnerability = RFactorServerInfoFilter.ThreeState.Disabled;
				// Wanting both traction control and invulnerability off keeps the corner only: the
				// first server has traction control and the night server has invulnerability.
				Assert.Equal("Practice corner", kept());
				filter.AidTractionControl = filter.AidInvulnerability = RFactorServerInfoFilter.ThreeState.Ignored;
				filter.Passworded = RFactorServerInfoFilter.ThreeState.Enabled;
				// Only the night server is passworded.
				Assert.Equal("GT night", kept());
				filter.Passworded = RFactorServerInfoFilter.ThreeState.Disabled;
				filter.Racecast = RFactorServerInfoFilter.ThreeState.Disabled;
				// Not passworded and not racecast leaves the corner.
				Assert.Equal("Practice corner", kept());
				filter.SetDefaults();
				filter.Racecast = RFactorServerInfoFilter.ThreeState.Ignored;

				// Occupation.
				filter.FilterFullServers = true;
				// Only the night server is full, at 12 of 12.
				Assert.Equal("Practice corner,Sunday league", kept());
				filter.FilterFullServers = false;
				filter.MinimumAmountOfPlayers = 5;
				// A minimum of 5 players drops the corner, which has 1.
				Assert.Equal("GT night,Sunday league", kept());
				filter.MinimumMaximumAmountOfPlayers = 16;
				// A minimum player limit of 16 also drops the night server, whose limit is 12.
				Assert.Equal("Sunday league", kept());
				filter.MinimumAmountOfPlayers = filter.MinimumMaximumAmountOfPlayers = 0;

				// Mods and tracks: listed to filter, listed to keep, or new ones by default.
				filter.ModsFilterEnabled = true;
				// The first list holds filtered mods and the second kept ones, so the corner's mod
				// goes and the night server's unlisted mod stays.
				filter.SetModsFilter(new string[] { "Touring" }, new string[] { "F1 Season" });
				Assert.Equal("GT night,Sunday league", kept());
				filter.NewModsDefaultFiltered = true;
				// With unlisted mods filtered by default, the night server's mod goes too.
				Assert.Equal("Sunday league", kept());
				filter.ModsFilterEnabled = false;
				filter.TracksFilterEnabled = true;
				filter.SetTracksFilter(new string[] { "Spa" }, new string[0]);
				// Filtering the Spa track removes only the night server.
				Assert.Equal("Practice corner,Sunday league", kept());
				filter.TracksFilterEnabled = false;

				// Car classes: a server goes only when all its classes are filtered.
				filter.CarClassesFilterEnabled = true;
				filter.SetCarClassesFilter(new string[] { "F1", "TC" }, new string[0]);
				// F1 and TC filtered: the first server keeps F3 unfiltered, so it stays; the
				// corner's only class is TC, so it goes.
				Assert.Equal("GT night,Sunday league", kept());
				filter.SetCarClassesFilter(new string[] { "F3" }, new string[0]);
				Assert.Equal("GT night", kept());
				filter.CarClassesFilterEnabled = false;

				// The game name is a case-blind pattern.
				filter.GameName = "^gt|corner$";
				// Matched without regard to case, so "^gt" takes "GT night" and "corner$" takes
				// "Practice corner".
				Assert.Equal("GT night,Practice corner", kept());
			}
		}

		[Fact]
		public void FavoritesAreMatchedToLiveServersOrShownOfflineAddedRemovedAndKept()
		{
			using (Host host = new Host(Arg))
			{
				object module = LoadModule<object>(host);
				RFactorFavorites favorites = Field<RFactorFavorites>(module, "_rFactorFavorites");
				host.Ui(() => MenuItem(host, "Favorites...").PerformClick());
				FrmFavorites window = (FrmFavorites) OpenForm(host, f => f is FrmFavorites);
				ListView list = Field<ListView>(window, "lstServers");
				Func<string, Form> add = game =>
				{
					// The add dialog is modal, so the link runs through Later; the returned dialog
					// lets the caller check whether it closed.
					Later(host, () => Call(window, "lnkAddFavorite_LinkClicked", null, null));
					Form dialog = OpenForm(host, f => f is FrmNewFavorite);
					host.Ui(() => { Field<TextBox>(dialog, "txtName").Text = game; Field<Button>(dialog, "btnOk").PerformClick(); });
					return dialog;
				};
				Assert.True(Closed(add("Sunday league")));
				// A name with no live server is accepted as a favorite too.
				Assert.True(Closed(add("Gone server")));
				// An empty or taken name keeps the dialog open with its error.
				Form open = add("");
				// Each pair is the name typed and the error expected on the name box. The dialog
				// must still be visible after a second, and the error text is read from its error
				// provider.
				foreach (string[] entry in new string[][] { new string[] { "", "This field is required." }, new string[] { "Gone server", "This name already exists." } })
				{
					host.Ui(() => { Field<TextBox>(open, "txtName").Text = entry[0]; Field<Button>(open, "btnOk").PerformClick(); });
					Assert.False(Host.WaitFor(() => !open.Visible, 1000));
					Assert.Equal(entry[1], host.Ui(() => Field<ErrorProvider>(open, "errorProvider").GetError(Field<TextBox>(open, "txtName"))));
				}
				host.Ui(() => Field<Button>(open, "btnCancel").PerformClick());
				Assert.True(Closed(open));
				Assert.Equal(2, favorites.GetFavorites().Length);
				// The substring cuts each row before its last two columns, leaving out the ping
				// and car-class columns. The offline favorite is marked "-" in front, with "-" in
				// every live column.
				Assert.Equal(new string[] { "|Sunday league|Monza|F1 Season|7(2)/20|R (25m/18L)", "-|Gone server|-|-|-|-" },
					Array.ConvertAll(Rows(host, list), r => r.Substring(0, r.LastIndexOf('|', r.LastIndexOf('|') - 1))));

				Select(host, list, "Sunday league");
				host.Ui(() => Call(window, "lnkServerInfo_LinkClicked", null, null));
				OpenForm(host, f => f is FrmServer);
				JoinFails(host, () => Call(window, "lnkJoinServer_LinkClicked", null, null));

				Select(host, list, "Gone server");
				Later(host, () => Call(window, "lnkRemoveFavorite_LinkClicked", null, null));
				// Answering No leaves both favorites in place; the second attempt is answered Yes
				// and returns the question's text.
				Answer(host, "Question", DialogResult.No);
				Assert.Equal(2, favorites.GetFavorites().Length);
				Later(host, () => Call(window, "lnkRemoveFavorite_LinkClicked", null, null));
				Assert.Equal("Are you sure you want to remove this favorite from the list?", Answer(host, "Question", DialogResult.Yes));
				Assert.True(Host.WaitFor(() => Rows(host, list).Length == 1));
			}
			using (Host host = new Host(false, Arg))
			{
				object module = LoadModule<object>(host);
				// The second host restores only the favorite that was not removed, and its window
				// matches it to the live server again.
				Assert.Equal(new string[] { "Sunday league" }, Array.ConvertAll(Field<RFactorFavorites>(module, "_rFactorFavorites").GetFavorites(), f => f.ServerName));
				host.Ui(() => MenuItem(host, "Favorites...").PerformClick());
				FrmFavorites window = (FrmFavorites) OpenForm(host, f => f is FrmFavorites);
				Assert.StartsWith("|Sunday league|Monza|", Rows(host, Field<ListView>(window, "lstServers"))[0]);
			}
		}

		[Fact]
		public void ServerWindowShowsTheServerLiveAndLetsGoWhenClosed()
		{
			using (Host host = new Host(Arg))
			{
				object module = LoadModule<object>(host);
				RFactorUtil util = Field<RFactorUtil>(module, "_rFactorUtil");
				RFactorServerInfo sunday = Server<RFactorServerInfo>(util, "Sunday league");
				// The private show method receives the server object itself, so the window follows
				// that object.
				host.Ui(() => Call(module, "showServerForm", sunday));
				FrmServer window = (FrmServer) OpenForm(host, f => f is FrmServer);
				Func<string[]> texts = () => host.Ui(() => Array.ConvertAll(new string[] { "txtGameName", "txtAddress", "txtMod", "txtTrack", "txtCarClasses", "txtRacers", "txtSession", "txtPing" }, n => Field<TextBox>(window, n).Text));
				// Traced from the data: 1500 s and 18 laps read as "25 minutes / 18 laps left",
				// and there is no local ping yet, so it shows "-" with the global 45 ms.
				Assert.Equal(new string[] { "Sunday league", "127.0.0.2:34297", "F1 Season", "Monza", "F1,F3", "7 players, 2 AI, 20 maximum", "Race (25 minutes / 18 laps left)", "local: -, global: 45 ms" }, texts());
				// The order of the names fixes the order of the ticks checked below.
				string[] boxes = { "chkPassworded", "chkRacecast", "chkAidTractionControl", "chkAidAntiLockBraking", "chkAidStabilityControl", "chkAidAutoShift", "chkAidAutoClutch", "chkAidInvulnerability", "chkAidOppositeLock", "chkAidSteeringHelp", "chkAidBrakingHelp", "chkAidSpinRecovery", "chkAidAutoPitstop" };
				Func<bool[]> ticks = () => host.Ui(() => Array.ConvertAll(boxes, n => Field<ChkBase>(window, n).Checked));
				// Only racecast and the record's three aids are ticked; passworded is not.
				Assert.Equal(new bool[] { false, true, true, true, false, true, false, false, false, false, false, false, false }, ticks());
				host.Ui(() => Field<ChkBase>(window, "chkAidSpinRecovery").Checked = true);
				// Ticking a box by hand does not stick: the window shows the server's state, not
				// the user's.
				Assert.False(ticks()[11]);
				Assert.StartsWith("Sunday league - online (latest update: ", host.Ui(() => window.Text));

				// Nine players, warm-up and null laps, so the session text drops its laps part.
				WriteData(Buddies, Sunday.Replace("\"players\": 7", "\"players\": 9").Replace("\"race\"", "\"warmup\"").Replace("\"laps\": 18", "\"laps\": null"), Night, Corner);
				Fetch(util, () => host.Ui(() => Call(window, "lnkRefresh_LinkClicked", null, null)));
				Assert.True(Host.WaitFor(() => texts()[6] == "Warmup (25 minutes left)"));
				Assert.Equal("9 players, 2 AI, 20 maximum", texts()[5]);
				// One local ping of 12 ms makes both the latest and the average 12.
				sunday.AddLocalPing(12);
				Assert.True(Host.WaitFor(() => texts()[7] == "local: 12 ms (average 12 ms), global: 45 ms"));
				JoinFails(host, () => Call(window, "lnkJoinServer_LinkClicked", null, null));

				WriteData(Buddies, Night, Corner);
				Fetch(util, () => util.Refresh());
				// Once its record is gone, the open window shows the server as offline instead of
				// closing.
				Assert.True(Host.WaitFor(() => host.Ui(() => window.Text).StartsWith("Sunday league - offline")));
				host.Ui(() => window.Close());
				// Closing the window of a removed server marks the server object obsolete.
				Assert.True(sunday.ObjectObsolete);

				host.Ui(() => Call(module, "showServerForm", Server<RFactorServerInfo>(util, "GT night")));
				FrmServer night = (FrmServer) OpenForm(host, f => f is FrmServer && f.Text.StartsWith("GT night"));
				Later(host, () => Call(night, "lnkJoinServer_LinkClicked", null, null));
				// The night server is passworded, so the window's join shows the notice instead of
				// starting the game.
				Assert.StartsWith("Servers with a password can't be joined", Answer(host, "Notice", DialogResult.OK));
			}
		}

		[Fact]
		public void JoinByIpTakesAValidAddressAndPortKeepsThemAndJoins()
		{
			using (Host host = new Host(Arg))
			{
				object module = LoadModule<object>(host);
				// An invalid address or port keeps the dialog open with its error: no join, nothing kept.
				Later(host, () => MenuItem(host, "Join by IP...").PerformClick());
				Form dialog = OpenForm(host, f => f is FrmNewIpServer);
				// The dialog starts with an empty address and the default port.
				Assert.Equal(new string[] { "", "34297" }, host.Ui(() => new string[] { Field<TextBox>(dialog, "txtIp").Text, Field<TextBox>(dialog, "txtPort").Text }));
				// Fills both boxes and presses OK through Later, since OK on valid input goes on
				// to the join, which shows a modal box.
				System.Action<string, string> ok = (ip, port) => Later(host, () => { Field<TextBox>(dialog, "txtIp").Text = ip; Field<TextBox>(dialog, "txtPort").Text = port; Field<Button>(dialog, "btnOk").PerformClick(); });
				// Each entry is an address, a port and the box that must show the error: an octet
				// over 255, port 0, and port 65536, just past the largest.
				foreach (string[] entry in new string[][] { new string[] { "300.1.2.3", "34297", "txtIp" }, new string[] { "127.0.0.2", "0", "txtPort" }, new string[] { "127.0.0.2", "65536", "txtPort" } })
				{
					ok(entry[0], entry[1]);
					Assert.False(Host.WaitFor(() => !dialog.Visible, 1000));
					Assert.NotEqual("", host.Ui(() => Field<ErrorProvider>(dialog, "errorProvider").GetError(Field<TextBox>(dialog, entry[2]))));
				}
				// No invalid attempt stored an address in the module.
				Assert.Null(Field<IPAddress>(module, "_joinByIpIp"));
				// A valid address and port close the dialog and go on to the join, which fails
				// with the error box.
				ok("127.0.0.2", "34300");
				Assert.True(Closed(dialog));
				Assert.StartsWith("An exception occured when trying to start rFactor.", Answer(host, "Error", DialogResult.OK));
			}
			using (Host host = new Host(false, Arg))
			{
				LoadModule<object>(host);
				Later(host, () => MenuItem(host, "Join by IP...").PerformClick());
				Form dialog = OpenForm(host, f => f is FrmNewIpServer);
				// The second host fills the dialog with the address and port of the last join.
				Assert.Equal(new string[] { "127.0.0.2", "34300" }, host.Ui(() => new string[] { Field<TextBox>(dialog, "txtIp").Text, Field<TextBox>(dialog, "txtPort").Text }));
				host.Ui(() => dialog.DialogResult = DialogResult.Cancel);
			}
		}

		[Fact]
		public void SettingsTabSetsBuddiesRefreshAndNoticesWhichAreKeptAndPingsResumeAfterAStop()
		{
			using (Host host = new Host(Arg))
			{
				object module = LoadModule<object>(host);
				RFactorUtil util = Field<RFactorUtil>(module, "_rFactorUtil");
				IConfiguration configuration = host.Module<IConfiguration>();
				Later(host, () => configuration.ShowConfigurationPanel((RFactorUtilModule) module));
				Form dialog = OpenForm(host, f => f is syneRia.Modules.Configuration.ConfigurationPanel);
				// Finds this module's settings tab inside the shared configuration panel by name
				// and type.
				Control tab = Array.Find(dialog.Controls.Find("CtrlConfiguration", true), c => c is syneRia.Modules.RFactorUtil.Gui.CtrlConfiguration);
				ListBox list = Field<ListBox>(tab, "lstBuddies");
				// Presses the given button, which opens the name dialog titled "Buddy" modally,
				// then types the name and confirms.
				System.Action<string, string> name = (button, text) =>
				{
					Later(host, () => Field<Button>(tab, button).PerformClick());
					Form entry = OpenForm(host, f => f is FrmFilterName && f.Text == "Buddy");
					host.Ui(() => { Field<TextBox>(entry, "txtName").Text = text; Field<Button>(entry, "btnOk").PerformClick(); });
					Assert.True(Closed(entry));
				};
				name("btnAddBuddy", "Alice");
				name("btnAddBuddy", "Zed");
				host.Ui(() => list.SelectedItem = Array.Find(new ArrayList(list.Items).ToArray(), b => b.ToString() == "Zed"));
				// Modifying the selected entry renames it in place, so Zed becomes Bob.
				name("btnModifyBuddy", "Bob");
				name("btnAddBuddy", "Carl");
				host.Ui(() => list.SelectedItem = Array.Find(new ArrayList(list.Items).ToArray(), b => b.ToString() == "Carl"));
				Later(host, () => Field<Button>(tab, "btnRemoveBuddy").PerformClick());
				// The removal asks first; Yes removes the selected entry.
				Answer(host, "Question", DialogResult.Yes);
				Assert.Equal(new string[] { "Alice", "Bob" }, host.Ui(() => Array.ConvertAll(new ArrayList(list.Items).ToArray(), b => b.ToString())));
				host.Ui(() =>
				{
					Field<CheckBox>(tab, "chkPeriodicRefresh").Checked = false;
					Field<TrackBar>(tab, "tbPeriodicRefreshInterval").Value = 300;
					Field<CheckBox>(tab, "chkNoticeWhenBuddyOnline").Checked = false;
					((Button) dialog.Controls.Find("btnSave", true)[0]).PerformClick();
				});
				Assert.True(Closed(dialog));
				// Expected: the two buddies, periodic refresh off at 300, online notices off, and
				// offline notices still on.
				Assert.Equal(new object[] { "Alice,Bob", false, 300, false, true },
					new object[] { string.Join(",", Array.ConvertAll(util.GetBuddyInfos(), b => b.RegisteredName).OrderBy(n => n)), util.PeriodicCheckRunning, util.UpdateInterval, ((RFactorUtilModule) module).ShowNoticeWhenBuddyOnline, ((RFactorUtilModule) module).ShowNoticeWhenBuddyOffline });

				// Stopped refreshing stopped the pings too; servers shown later are pinged again.
				host.Ui(() => MenuItem(host, "Servers...").PerformClick());
				OpenForm(host, f => f is FrmServers);
				// With periodic refresh off, opening the servers window must still get local pings
				// within 15 s.
				Assert.True(Host.WaitFor(() => Server<RFactorServerInfo>(util, "Sunday league").LocalPingInfo.PingCount > 0, 15000));
			}
			using (Host host = new Host(false, Arg))
			{
				// No wait for a fetch here: the settings read back from what the first host saved.
				object module = host.Load<RFactorUtilModule>();
				RFactorUtil util = Field<RFactorUtil>(module, "_rFactorUtil");
				Assert.Equal(new object[] { "Alice,Bob", false, 300, false, true },
					new object[] { string.Join(",", Array.ConvertAll(util.GetBuddyInfos(), b => b.RegisteredName).OrderBy(n => n)), util.PeriodicCheckRunning, util.UpdateInterval, ((RFactorUtilModule) module).ShowNoticeWhenBuddyOnline, ((RFactorUtilModule) module).ShowNoticeWhenBuddyOffline });
			}
		}

		[Fact]
		public void RunningRFactorAsksForTheRestrictedLevelAndPausesTheFetchUntilItEnds()
		{
			Process game = Process.Start(new ProcessStartInfo(Path.Combine(Stubs, "rFactor")) { UseShellExecute = false });
			try
			{
				Assert.True(Host.WaitFor(() => Process.GetProcessesByName("rFactor").Length > 0));
				using (Host host = new Host(Arg))
				{
					RFactorUtil util = Field<RFactorUtil>(host.Load<RFactorUtilModule>(), "_rFactorUtil");
					// While the game runs, the module suspends updates; the fetch it began must
					// then end.
					Assert.True(Host.WaitFor(() => util.SuspendUpdates));
					Assert.True(Host.WaitFor(() => !util.FetchingRaceList));

					// The game ends; the check looks again at once instead of after its 30 s, and
					// the fetch resumes straight away.
					Process.Start("kill", "-TERM " + game.Id).WaitForExit();
					Assert.True(Host.WaitFor(() => Process.GetProcessesByName("rFactor").Length == 0));
					object check = Field<object>(util, "_monitorRFactorThreadLock");
					// Pulsing the check's private lock wakes it at once. Fetch then waits for the
					// fetch that resumes, after which updates must no longer be suspended.
					Fetch(util, () => { lock (check) Monitor.Pulse(check); });
					Assert.False(util.SuspendUpdates);
				}
			}
			finally
			{
				if (!game.HasExited)
					Process.Start("kill", "-TERM " + game.Id).WaitForExit();
				game.WaitForExit(5000);
			}
		}
	}
}
