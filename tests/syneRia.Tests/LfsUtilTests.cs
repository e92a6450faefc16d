/*
 * Runs the LFS utilities module inside a Host against a local Python statistics server that serves
 * a JSON file this class writes, so a test changes what the next fetch returns by rewriting that
 * file. The constructor writes three servers, starts the Python process on port 0 and reads the
 * chosen port from its first output line into a start argument. Dispose kills the process and
 * deletes the file, so each test gets its own server and data. Private module state is reached by
 * reflection through Field and Call, UI work runs through host.Ui, and Host.WaitFor polls for
 * asynchronous results such as fetches, forms and popups.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.HotKey.Interfaces;
using syneRia.Modules.LfsUtil;
using syneRia.Modules.LfsUtil.Gui;
using syneRia.Modules.LfsUtil.Gui.Controls;
using syneRia.Modules.NotifyPopup.Gui;
using syneRia.Modules.NotifyPopup.Interfaces;
using syneRia.Modules.Systray.Interfaces;
using Xunit;

namespace syneRia.Tests
{
	/// <summary>
	/// The LFS utilities module as the plug-in manager loads it, on the real host, with its start
	/// argument pointing at the statistics service stand-in (stubs/lfs/statsserver.py) on a free
	/// port, fed from a data file of this test's own that a test may change between fetches.
	/// </summary>
	public class LfsUtilTests : IDisposable
	{
		/// <summary>
		/// Resolved from Host.Folder four levels up, so it depends on how deep the build output
		/// sits under the test project.
		/// </summary>
		private static readonly string Stubs = Path.GetFullPath(Path.Combine(Host.Folder, "../../../../stubs/lfs"));
		/// <summary>
		/// The process id in the name keeps separate test processes from sharing one data file.
		/// </summary>
		private static readonly string Data = Path.Combine(Path.GetTempPath(), "syneRia-lfs-tests-" + Process.GetCurrentProcess().Id + ".json");

		/// <summary>
		/// The Servers window lists this entry as Fast Lane, so the ^ sequences are dropped for
		/// display while Name keeps them. Laps 5, track Blackwood and racers alice and bob feed the
		/// parse assertions.
		/// </summary>
		private const string FastLane = "{\"name\": \"^1Fast ^7Lane\", \"type\": \"S2\", \"version\": \"0.5\", \"letter\": \"Z\", \"track\": \"Blackwood\", \"maxPlayers\": 16, \"cars\": [\"XFG\", \"XRG\", \"FO8\"], \"rules\": [\"vote\", \"select\", \"midRaceJoin\"], \"laps\": 5, \"qualifyMinutes\": 10, \"racers\": [\"alice\", \"bob\"]}";
		/// <summary>
		/// Uses layout, reversed and hours instead of laps. Its two racers fill its maximum of two,
		/// which makes it the full server that the full-servers filter removes.
		/// </summary>
		private const string Night = "{\"name\": \"Endurance night\", \"type\": \"S2\", \"version\": \"0.5\", \"letter\": \"Z\", \"track\": \"Aston\", \"layout\": 4, \"reversed\": true, \"maxPlayers\": 2, \"cars\": [\"FXR\", \"XRR\", \"FZR\"], \"rules\": [\"qualify\", \"mustPit\", \"private\"], \"hours\": 2, \"qualifyMinutes\": 20, \"racers\": [\"carol\", \"dave\"]}";
		/// <summary>
		/// Lists eighteen cars, which CarsToString prints as All cars, and has no racers; its "S1
		/// 0.5" type parses as NewS1.
		/// </summary>
		private const string Demo = "{\"name\": \"Demo cruise\", \"type\": \"S1 0.5\", \"version\": \"0.5\", \"letter\": \"Y\", \"track\": \"Westhill\", \"maxPlayers\": 12, \"cars\": [\"XFG\", \"XRG\", \"XRT\", \"RB4\", \"FXO\", \"LX4\", \"LX6\", \"MRT\", \"UF1\", \"RAC\", \"FZ5\", \"FOX\", \"XFR\", \"UFR\", \"FO8\", \"FXR\", \"XRR\", \"FZR\"], \"rules\": [\"modified\"], \"laps\": 150, \"racers\": []}";

		private readonly Process _stats;
		private readonly string _arg;

		public LfsUtilTests()
		{
			// Module types bind to Modules/ through the resolver that Host sets up.
			RuntimeHelpers.RunClassConstructor(typeof(Host).TypeHandle);
			WriteData(FastLane, Night, Demo);
			// Port 0 lets the script pick a free port; standard output is redirected so its first
			// line can be read.
			_stats = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Stubs, "statsserver.py") + "\" 0 \"" + Data + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
			// The second space-separated word of the script's first output line is taken as the
			// port; ReadLine blocks until that line arrives.
			_arg = "-lfsUtil_statsUrl=http://127.0.0.1:" + _stats.StandardOutput.ReadLine().Split(' ')[1] + "/pubstat/get_stat2.php";
		}

		public void Dispose()
		{
			// WaitForExit makes the process end before the data file is deleted and the next test
			// starts its own server.
			_stats.Kill();
			_stats.WaitForExit();
			File.Delete(Data);
		}

		private static void WriteData(params string[] servers)
		{
			// Each call replaces the whole file. The given server objects are joined into the
			// servers array, and registered always holds erin, the name the buddy dialog accepts
			// as known.
			File.WriteAllText(Data, "{\"servers\": [" + string.Join(", ", servers) + "], \"registered\": [\"erin\"]}");
		}

		private static object Field(object o, string name)
		{
			// Reads a private instance field by name; a wrong name makes GetField return null, and
			// the GetValue call then throws.
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		private static void Call(object o, string name, params object[] args)
		{
			o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
		}

		private static object Util(object module)
		{
			return Field(module, "_lfsUtil");
		}

		/// <summary>Loads the module and waits for the first fetch that it starts.</summary>
		private static object LoadModule(Host host)
		{
			object module = host.Load<LfsUtilModule>();
			// Waits until one fetch has completed and the fetching flag has cleared, so the server
			// list is ready before assertions read it.
			Assert.True(Host.WaitFor(() => ((LfsUtil) Util(module)).LatestUpdateTime != DateTime.MinValue && !(bool) Field(Util(module), "_fetchingRaceList")));
			return module;
		}

		// Module types stay out of the helpers' signatures: xunit reads them before the module
		// assembly can be resolved from Modules/.
		private static T Server<T>(object module, string name)
		{
			// The double cast through object lets callers name LfsServerInfo as T while this
			// signature names no module type; Array.Find gives null when no server has that name.
			return (T) (object) Array.Find(((LfsUtil) Util(module)).GetServerInfos(), s => s.Name == name);
		}

		/// <summary>Runs start and waits for the end of the fetch it starts.</summary>
		private static void Fetch(object module, System.Action start)
		{
			LfsUtil util = (LfsUtil) Util(module);
			ManualResetEvent ended = new ManualResetEvent(false);
			RaceListFetchEndedEventHandler handler = (s, e) => ended.Set();
			util.RaceListFetchEnded += handler;
			// A refresh asked for while the fetch thread is not yet waiting again is lost: ask again.
			Assert.True(Host.WaitFor(() => { start(); return ended.WaitOne(1000); }));
			util.RaceListFetchEnded -= handler;
			// After the event, the test also waits for _fetchingRaceList to clear before callers
			// read the results.
			Assert.True(Host.WaitFor(() => !(bool) Field(util, "_fetchingRaceList")));
		}

		private static Form OpenForm(Host host, Predicate<Form> match)
		{
			Form form = null;
			// OpenForms is copied on the UI thread and searched for a visible form that matches.
			// The assignment inside the lambda carries the found form out of WaitFor.
			Assert.True(Host.WaitFor(() => (form = host.Ui(() => (Form) Array.Find(new ArrayList(Application.OpenForms).ToArray(), f => ((Form) f).Visible && match((Form) f)))) != null));
			return form;
		}

		private static Control Find(Control parent, string name)
		{
			// Searches all descendants; indexing [0] throws if no control has the name.
			return parent.Controls.Find(name, true)[0];
		}

		/// <summary>Presses a button of a message box, as a person would.</summary>
		private static void Press(Host host, Form box, string text)
		{
			// Button texts are compared with & removed, because mnemonics put & into labels such
			// as &OK; every matching button is clicked.
			host.Ui(() =>
			{
				foreach (Control button in box.Controls)
					if (button is Button && button.Text.Replace("&", "") == text)
						((Button) button).PerformClick();
			});
		}

		/// <summary>The module's entries in the tray menu.</summary>
		private static MenuItem MenuItem(Host host, string text)
		{
			return host.Ui(() =>
			{
				// Walks the tray's private context menu for the top item "Lfs utilities" and
				// returns its submenu entry with the given text, or null when none matches.
				foreach (MenuItem item in ((ContextMenu) Field(host.Module<ISystray>(), "_contextMenu")).MenuItems)
					if (item.Text == "Lfs utilities")
						foreach (MenuItem sub in item.MenuItems)
							if (sub.Text == text)
								return sub;
				return null;
			});
		}

		/// <summary>The tooltip of the module's tray icon, null while it has none.</summary>
		private static string TrayTooltip(Host host, object module)
		{
			// The tray keeps one display per module in _moduleIconDisplay; a missing entry means
			// no icon, which the offline check expects as null.
			object display = host.Ui(() => ((Hashtable) Field(host.Module<ISystray>(), "_moduleIconDisplay"))[module]);
			return display == null ? null : (string) display.GetType().GetProperty("TooltipText").GetValue(display, null);
		}

		/// <summary>The Servers window's count from its title, and the names it lists (sorted).</summary>
		private static string Shown(Host host, Form list)
		{
			// Item texts are sorted ordinally so the result does not depend on the window's
			// current sort column.
			string[] names = host.Ui(() => Array.ConvertAll(new ArrayList(((ListView) Find(list, "lstServers")).Items).ToArray(), i => ((ListViewItem) i).Text));
			Array.Sort(names, StringComparer.Ordinal);
			// The title is cut at " (", so "Servers: 3/3 (latest update: …)" becomes "Servers:
			// 3/3", followed by the names joined with commas.
			return host.Ui(() => list.Text.Substring(0, list.Text.IndexOf(" ("))) + " " + string.Join(",", names);
		}

		[Fact]
		public void FetchParsesTheHostListAndRefreshFetchesAtOnce()
		{
			using (Host host = new Host(_arg))
			{
				object module = LoadModule(host);
				// Three servers match the three objects the constructor wrote.
				Assert.Equal(3, ((LfsUtil) Util(module)).GetServerInfos().Length);

				LfsServerInfo fast = Server<LfsServerInfo>(module, "^1Fast ^7Lane");
				// Traces FastLane: track Blackwood becomes "Blackwood GP Normal", the three cars
				// become flags printed as "FO8 XFG XRG", vote, select and midRaceJoin map to three
				// rule flags, and laps selects ByLaps with length 5.
				Assert.Equal(new object[] { LfsServerType.S2, 0.5f, 'Z', "Blackwood GP Normal", 16, LfsCars.XFG | LfsCars.XRG | LfsCars.FO8, "FO8 XFG XRG", LfsRules.CanVote | LfsRules.CanSelect | LfsRules.MidRaceJoin, LfsRaceLengthMode.ByLaps, 5, 10, "alice,bob" },
					new object[] { fast.Type, fast.VersionNumber, fast.VersionLetter, fast.Track.ToString(), fast.MaximumPlayers, fast.AllowedCars, EnumUtil.CarsToString(fast.AllowedCars), fast.Rules, fast.RaceLengthMode, fast.RaceLength, fast.QualifyMinutes, string.Join(",", fast.GetRacers()) });
				LfsServerInfo night = Server<LfsServerInfo>(module, "Endurance night");
				// Night has hours, so the mode is ByTime with length 2, and layout 4 with reversed
				// true gives "Aston Grand prix Reversed".
				Assert.Equal(new object[] { "Aston Grand prix Reversed", LfsRules.Qualify | LfsRules.MustPit | LfsRules.Private, LfsRaceLengthMode.ByTime, 2 },
					new object[] { night.Track.ToString(), night.Rules, night.RaceLengthMode, night.RaceLength });
				LfsServerInfo demo = Server<LfsServerInfo>(module, "Demo cruise");
				Assert.Equal(new object[] { LfsServerType.NewS1, "All cars", LfsRules.Modified, 150 },
					new object[] { demo.Type, EnumUtil.CarsToString(demo.AllowedCars), demo.Rules, demo.RaceLength });
				// With three cars taken out of the full set, the text becomes All, a dash, and the
				// missing cars.
				Assert.Equal("All - XRT FXR XRR", EnumUtil.CarsToString(demo.AllowedCars & ~(LfsCars.FXR | LfsCars.XRR | LfsCars.XRT)));

				// A server that goes offline while something still watches it is reported removed
				// once, not again on every later fetch, so the Servers window keeps its count.
				int removed = 0;
				((LfsUtil) Util(module)).LfsServerInfoRemoved += (s, e) => removed++;
				demo.SetRacersChangedEventHandler((s, e) => { });
				// Opening the Servers window through the tray menu adds a window whose title count
				// is checked after the removal.
				host.Ui(() => MenuItem(host, "Servers...").PerformClick());
				Form list = OpenForm(host, f => f is FrmServers);
				WriteData(FastLane, Night);
				// The Refresh menu entry triggers the fetch; afterwards two servers remain, demo
				// is marked offline, and removed has been raised once.
				Fetch(module, () => host.Ui(() => MenuItem(host, "Refresh").PerformClick()));
				Assert.Equal(new object[] { 2, false, 1 }, new object[] { ((LfsUtil) Util(module)).GetServerInfos().Length, demo.Online, removed });
				// A second fetch with the same two servers must not raise the removed event again.
				Fetch(module, () => ((LfsUtil) Util(module)).Refresh());
				Assert.Equal(1, removed);
				// The count reads 2/2 because the window drops demo as well.
				Assert.Equal("Servers: 2/2 Endurance night,Fast Lane", Shown(host, list));

				// Back online, it has the racers of the fetch that brought it back.
				WriteData(FastLane, Night, Demo.Replace("\"racers\": []", "\"racers\": [\"erin\"]"));
				Fetch(module, () => ((LfsUtil) Util(module)).Refresh());
				// Demo had no racers before; after this fetch Online is true and its racer list is
				// erin.
				Assert.Equal(new object[] { true, "erin" }, new object[] { demo.Online, string.Join(",", demo.GetRacers()) });

				// Buddies are added on the UI thread while a fetch adds many new servers.
				host.Ui(() => list.Close());
				// Two thousand copies of Demo with distinct names make the fetch last long enough
				// for buddies to be added while it runs.
				string[] many = new string[2000];
				for (int i = 0; i < many.Length; i++)
					many[i] = Demo.Replace("Demo cruise", "Cruise " + i);
				WriteData(many);
				LfsUtil util = (LfsUtil) Util(module);
				DateTime fetched = util.LatestUpdateTime;
				int added = 0;
				// Refresh starts the fetch, then the UI thread adds buddies for up to two seconds
				// or until LatestUpdateTime changes. added counts every buddy, including any from
				// a retried start, and the assertion needs all 2000 servers and every buddy
				// afterwards.
				Fetch(module, () => { util.Refresh(); host.Ui(() => { for (DateTime end = DateTime.Now.AddSeconds(2); DateTime.Now < end && util.LatestUpdateTime == fetched; ) util.AddBuddy(new LfsBuddyInfo("zed" + added++, "Zed")); }); });
				Assert.Equal(new int[] { 2000, added }, new int[] { util.GetServerInfos().Length, util.GetBuddyInfos().Length });
			}
		}

		[Fact]
		public void BuddyPopupsAndTrayIconFollowTheBuddyAndAPopupClickOpensItsServerLive()
		{
			using (Host host = new Host(_arg))
			{
				// The notify popup module is loaded first so buddy notices have a place to appear.
				host.Load<INotifyPopup>();
				object module = LoadModule(host);
				// Carol is a racer on Endurance night, so adding her gives an online notice naming
				// that server and showing her display name as Carol.
				host.Ui(() => ((LfsUtil) Util(module)).AddBuddy(new LfsBuddyInfo("carol", "^3Carol")));
				// The popup slides in: it is clicked once it stands at the bottom of the screen.
				FrmPopup popup = (FrmPopup) OpenForm(host, f => f is FrmPopup && f.Visible && f.Bottom == Screen.PrimaryScreen.WorkingArea.Bottom && (string) Field(((FrmPopup) f).CtrlContainer, "_title") == "Lfs buddies");
				Assert.Equal(new object[] { "Lfs buddies", "Your buddy \"Carol\" is online at \"Endurance night\"." },
					new object[] { Field(popup.CtrlContainer, "_title"), Field(popup.CtrlContainer, "_text") });
				Assert.True(Host.WaitFor(() => TrayTooltip(host, module) == "1 buddy is online."));

				// Clicks 76 pixels in from the popup's top-left corner, which opens the FrmServer
				// window of the buddy's server.
				Host.Xdotool("mousemove " + (popup.Left + 76) + " " + (popup.Top + 76) + " click 1");
				Form server = OpenForm(host, f => f is FrmServer);
				// Traces Night: occupation 2 / 2 comes from two racers and a maximum of 2, and the
				// length shows its hours and qualify minutes.
				Assert.Equal(new string[] { "Endurance night", "S2 - 0.5Z", "Aston Grand prix Reversed", "2 / 2", "2 hours / 20 minutes" },
					host.Ui(() => Array.ConvertAll(new string[] { "txtServerName", "txtServerVersion", "txtTrack", "txtOccupation", "txtRaceQuallyLength" }, n => Find(server, n).Text)));
				// The boxes follow Night's data: qualify and mustPit are set and vote is not; FZR
				// is allowed, and XFG and FO8 are not.
				Assert.Equal(new bool[] { true, false, true, false, true, false },
					host.Ui(() => Array.ConvertAll(new string[] { "chkRuleQualify", "chkRuleCanVote", "chkRuleMustPit", "chkCarAllowedXFG", "chkCarAllowedFZR", "chkCarAllowedFO8" }, n => ((CheckBox) Find(server, n)).Checked)));
				Assert.Equal("\"carol\" \"dave\"", host.Ui(() => Find(server, "txtRacers").Text.Trim()));

				// Carol leaves: an offline popup, no tray icon, and the open window follows.
				host.Ui(() => popup.Close());
				// Night without carol leaves only dave, so the next fetch reports carol offline.
				WriteData(FastLane, Night.Replace("\"carol\", ", ""), Demo);
				Fetch(module, () => ((LfsUtil) Util(module)).Refresh());
				popup = (FrmPopup) OpenForm(host, f => f is FrmPopup && f.Visible && (string) Field(((FrmPopup) f).CtrlContainer, "_title") == "Lfs buddies" && ((string) Field(((FrmPopup) f).CtrlContainer, "_text")).Contains("offline"));
				// The expected text has two spaces before "has", and it is matched exactly.
				Assert.Equal("Your buddy \"Carol\"  has gone offline.", Field(popup.CtrlContainer, "_text"));
				Assert.True(Host.WaitFor(() => TrayTooltip(host, module) == null));
				// The server window opened earlier now shows one racer and 1 / 2, so it updates
				// from the fetch while open.
				Assert.Equal(new string[] { "\"dave\"", "1 / 2" }, host.Ui(() => new string[] { Find(server, "txtRacers").Text.Trim(), Find(server, "txtOccupation").Text }));
			}
		}

		[Fact]
		public void TrayMenuAndHotkeysOpenTheBuddiesAndServersWindows()
		{
			using (Host host = new Host(_arg))
			{
				// HotKey is loaded before LfsUtil so the module registers its actions with it;
				// three are expected below.
				IHotKey hotKey = host.Load<IHotKey>();
				object module = LoadModule(host);
				host.Ui(() =>
				{
					((LfsUtil) Util(module)).AddBuddy(new LfsBuddyInfo("erin", "Erin"));
					((LfsUtil) Util(module)).AddBuddy(new LfsBuddyInfo("bob", "Bob"));
				});
				host.Ui(() => MenuItem(host, "Buddies...").PerformClick());
				Form buddies = OpenForm(host, f => f is FrmBuddies);
				Assert.StartsWith("Buddies (latest update: ", host.Ui(() => buddies.Text));
				Func<string[]> rows = () => host.Ui(() => Array.ConvertAll(new ArrayList(((ListView) Find(buddies, "lstBuddies")).Items).ToArray(), i => ((ListViewItem) i).SubItems[0].Text + " " + ((ListViewItem) i).SubItems[1].Text + " " + ((ListViewItem) i).SubItems[2].Text));
				// Bob is a racer on Fast Lane and erin is on no server, so her row has No and an
				// empty server column.
				Assert.Equal(new string[] { "Bob Yes Fast Lane", "Erin No " }, rows());

				ArrayList actions = new ArrayList();
				IEnumerator registered = hotKey.GetRegisteredActions((syneRia.Framework.Interfaces.IModule) module);
				while (registered.MoveNext())
					actions.Add(registered.Current);
				syneRia.Modules.HotKey.HotKeyAction servers = null, refresh = null;
				foreach (syneRia.Modules.HotKey.HotKeyAction action in actions)
				{
					if (action.Id == "showServersForm") servers = action;
					if (action.Id == "refresh") refresh = action;
				}
				Assert.Equal(3, actions.Count);
				// Calling the action's delegate directly opens the Servers window without a key
				// press.
				servers.Action(servers);
				Form list = OpenForm(host, f => f is FrmServers);
				Assert.Equal("Servers: 3/3 Demo cruise,Endurance night,Fast Lane", Shown(host, list));
				Assert.StartsWith("Servers: 3/3 (latest update: ", host.Ui(() => list.Text));

				// A click on a column's header sorts by it, a second click the other way round.
				ListView view = (ListView) Find(list, "lstServers");
				Func<string> order = () => string.Join(",", host.Ui(() => Array.ConvertAll(new ArrayList(view.Items).ToArray(), i => ((ListViewItem) i).Text)));
				// Before any click, the rows follow the order of the servers in the data file.
				Assert.Equal("Fast Lane,Endurance night,Demo cruise", order());
				// A point 20 pixels into the second column and 8 pixels below the list's top is on
				// that column's header; it is converted to screen coordinates for xdotool.
				System.Drawing.Point header = host.Ui(() => view.PointToScreen(new System.Drawing.Point(view.Columns[0].Width + 20, 8)));
				foreach (string expected in new string[] { "Endurance night,Fast Lane,Demo cruise", "Demo cruise,Fast Lane,Endurance night" })
				{
					Host.Xdotool("mousemove " + header.X + " " + header.Y + " click 1");
					// Each click must produce the next expected order; order() is passed as the
					// failure message.
					Assert.True(Host.WaitFor(() => order() == expected), order());
				}
				// Bob moves to another server: the Buddies window follows.
				WriteData(FastLane.Replace(", \"bob\"", ""), Night.Replace("\"dave\"", "\"dave\", \"bob\""), Demo);
				// Bob has moved from Fast Lane to Endurance night; the refresh action's delegate
				// triggers the fetch.
				Fetch(module, () => refresh.Action(refresh));
				Assert.Equal(new string[] { "Bob Yes Endurance night", "Erin No " }, rows());
			}
		}

		[Fact]
		public void FilterEditorChangesTheServersWindowAndRejectsAnInvalidName()
		{
			using (Host host = new Host(_arg))
			{
				object module = LoadModule(host);
				host.Ui(() => MenuItem(host, "Servers...").PerformClick());
				FrmServers list = (FrmServers) OpenForm(host, f => f is FrmServers);
				// The link handler is invoked by reflection with null sender and arguments to open
				// the filter editor.
				host.Ui(() => Call(list, "lnkFilter_LinkClicked", null, null));
				FrmServersFilter editor = (FrmServersFilter) OpenForm(host, f => f is FrmServersFilter);
				ChkBase[] boxes = (ChkBase[]) Field(editor, "_threeStateBoxes");
				// Three-state boxes are found by their Tag, such as RuleCanSelect or CarFZR. The
				// lambda reads the boxes variable, which is reassigned after the editor reopens.
				Func<string, ChkBase> box = tag => Array.Find(boxes, b => (string) b.Tag == tag);
				Func<string> shown = () => Shown(host, list);
				System.Action set = () => host.Ui(() => ((Button) Field(editor, "btnSet")).PerformClick());

				// Can select, not qualify.
				host.Ui(() => box("RuleCanSelect").CheckState = CheckState.Checked);
				set();
				// Only Fast Lane has select among its rules, so one of three remains.
				Assert.Equal("Servers: 1/3 Fast Lane", shown());
				host.Ui(() => { box("RuleCanSelect").CheckState = CheckState.Indeterminate; box("CarFZR").CheckState = CheckState.Checked; });
				set();
				// Indeterminate removes the select condition, and requiring FZR leaves Night and
				// Demo.
				Assert.Equal("Servers: 2/3 Demo cruise,Endurance night", shown());
				host.Ui(() => ((CheckBox) Field(editor, "chkFilterFullServers")).Checked = true);
				set();
				// Hiding full servers drops Night, whose two racers fill its two places.
				Assert.Equal("Servers: 1/3 Demo cruise", shown());

				// An invalid name is refused with an error box and the filter stays as it was.
				host.Ui(() => ((Control) Field(editor, "txtServerName")).Text = "[");
				// BeginInvoke is used because the error box blocks the UI call that shows it, so
				// host.Ui would not return until the box closed.
				host.Framework.BeginInvoke(set);
				Form error = OpenForm(host, f => f.Text == "Error");
				Press(host, error, "OK");
				// After the refused value, the module's filter Name is still null.
				Assert.Null(((LfsServerInfoFilter) Field(module, "_lfsServerInfoFilter")).Name);
				host.Ui(() => ((Control) Field(editor, "txtServerName")).Text = "^demo");
				set();
				// The FZR and full-server conditions are still set, so only Demo cruise shows.
				Assert.Equal("Servers: 1/3 Demo cruise", shown());

				host.Ui(() => Call(list, "lnkClearFilter_LinkClicked", null, null));
				Assert.Equal("Servers: 3/3 Demo cruise,Endurance night,Fast Lane", shown());

				// Clearing a filter of server types alone refreshes the window too.
				host.Ui(() => { editor.Close(); Call(list, "lnkFilter_LinkClicked", null, null); });
				editor = (FrmServersFilter) OpenForm(host, f => f is FrmServersFilter);
				boxes = (ChkBase[]) Field(editor, "_threeStateBoxes");
				host.Ui(() => box("ServerTypeS2").CheckState = CheckState.Unchecked);
				set();
				// Unchecking ServerTypeS2 alone excludes both S2 servers, leaving Demo.
				Assert.Equal("Servers: 1/3 Demo cruise", shown());
				host.Ui(() => Call(list, "lnkClearFilter_LinkClicked", null, null));
				Assert.Equal("Servers: 3/3 Demo cruise,Endurance night,Fast Lane", shown());
			}
		}

		[Fact]
		public void LfsTabAndFilterSettingsAreSavedAndRestoredNextRun()
		{
			using (Host host = new Host(_arg))
			{
				object module = LoadModule(host);
				IConfiguration configuration = host.Module<IConfiguration>();
				// Shown through BeginInvoke so the test thread is not held by the call that shows
				// the dialog.
				host.Framework.BeginInvoke((System.Action) (() => configuration.ShowConfigurationPanel((LfsUtilModule) module)));
				Form dialog = OpenForm(host, f => f is syneRia.Modules.Configuration.ConfigurationPanel);

				// Add checks the name with the service: a known one is taken at once, an unknown one is questioned.
				host.Framework.BeginInvoke((System.Action) (() => ((Button) Find(dialog, "btnAddBuddy")).PerformClick()));
				Form add = OpenForm(host, f => f is FrmNewBuddy);
				// erin is in the data file's registered list, so she is added without a question.
				host.Ui(() => { Find(add, "txtRegisteredName").Text = "erin"; Find(add, "txtDisplayName").Text = "Erin"; ((Button) Find(add, "btnOk")).PerformClick(); });
				Assert.True(Host.WaitFor(() => host.Ui(() => ((ListBox) Find(dialog, "lstBuddies")).Items.Count) == 1), "erin not added");
				host.Framework.BeginInvoke((System.Action) (() => ((Button) Find(dialog, "btnAddBuddy")).PerformClick()));
				add = OpenForm(host, f => f is FrmNewBuddy && f.Visible);
				// zed is unknown to the service. OK is clicked through BeginInvoke because it
				// raises a Question box, which is answered No below.
				host.Ui(() => { Find(add, "txtRegisteredName").Text = "zed"; host.Framework.BeginInvoke((System.Action) (() => ((Button) Find(add, "btnOk")).PerformClick())); });
				Press(host, OpenForm(host, f => f.Text == "Question"), "No");
				// WaitFor is expected to time out after 1000 ms, because the add dialog must stay
				// open after No.
				Assert.False(Host.WaitFor(() => !host.Ui(() => add.Visible), 1000), "refused name closed the dialog");
				host.Ui(() => ((Button) Find(add, "btnCancel")).PerformClick());
				Assert.True(Host.WaitFor(() => !host.Ui(() => add.Visible)), "add dialog open");
				Assert.Equal(1, host.Ui(() => ((ListBox) Find(dialog, "lstBuddies")).Items.Count));
				host.Ui(() =>
				{
					((CheckBox) Find(dialog, "chkNoticeWhenBuddyOffline")).Checked = false;
					((CheckBox) Find(dialog, "chkPeriodicOnlineBuddiesCheck")).Checked = false;
					((TrackBar) Find(dialog, "tbPeriodicOnlineBuddiesCheckInterval")).Value = 300;
					((Button) Find(dialog, "btnSave")).PerformClick();
				});
				// Save closes the configuration dialog by hiding or disposing it.
				Assert.True(Host.WaitFor(() => dialog.IsDisposed || !dialog.Visible));

				LfsServerInfoFilter filter = (LfsServerInfoFilter) Field(module, "_lfsServerInfoFilter");
				host.Ui(() =>
				{
					// The filter is changed directly on the UI thread without the editor, and
					// nothing here saves it, yet the second run expects these values back.
					filter.MinimumQualifyLength = 15;
					filter.RuleCanSelect = LfsServerInfoFilter.ThreeState.Enabled;
					filter.CarFO8 = LfsServerInfoFilter.ThreeState.Disabled;
					filter.Name = "lane";
				});
			}
			// A Host built with false reads the configuration the first run left. No fetch is
			// awaited, since only stored settings are checked.
			using (Host host = new Host(false, _arg))
			{
				object module = host.Load<LfsUtilModule>();
				LfsUtil util = (LfsUtil) Util(module);
				LfsBuddyInfo erin = util.GetBuddyInfos()[0];
				// Expects one buddy erin shown as Erin, the periodic check off, interval 300,
				// online notices on and offline notices off, as saved.
				Assert.Equal(new object[] { 1, "erin", "Erin", false, 300, true, false },
					new object[] { util.GetBuddyInfos().Length, erin.RegisteredName, erin.DisplayName, util.PeriodicCheckRunning, util.UpdateInterval, ((LfsUtilModule) module).ShowNoticeWhenBuddyOnline, ((LfsUtilModule) module).ShowNoticeWhenBuddyOffline });
				LfsServerInfoFilter filter = (LfsServerInfoFilter) Field(module, "_lfsServerInfoFilter");
				Assert.Equal(new object[] { 15, LfsServerInfoFilter.ThreeState.Enabled, LfsServerInfoFilter.ThreeState.Disabled, "lane" },
					new object[] { filter.MinimumQualifyLength, filter.RuleCanSelect, filter.CarFO8, filter.Name });
			}
		}

		[Fact]
		public void RunningLfsPausesTheFetchUntilItEnds()
		{
			// The LFS program under Stubs is started before the Host, so the module finds a
			// process named LFS when it loads.
			Process lfs = Process.Start(new ProcessStartInfo(Path.Combine(Stubs, "LFS")) { UseShellExecute = false });
			try
			{
				Assert.True(Host.WaitFor(() => Process.GetProcessesByName("LFS").Length > 0), "no LFS process");
				using (Host host = new Host(_arg))
				{
					object module = host.Load<LfsUtilModule>();
					LfsUtil util = (LfsUtil) Util(module);
					// The module suspends fetching while it sees that process.
					Assert.True(Host.WaitFor(() => util.SuspendUpdates), "not suspended");

					// The game ends (the stand-in ends its LFS process on TERM).
					Process.Start("kill", "-TERM " + lfs.Id).WaitForExit();
					// Both the child's exit and the absence of any LFS process are required before
					// the check is woken.
					Assert.True(lfs.WaitForExit(5000) && Host.WaitFor(() => Process.GetProcessesByName("LFS").Length == 0));
					// The periodic check looks again at once instead of after its minute.
					object check = Field(util, "_monitorLfsThreadLock");
					lock (check)
						Monitor.Pulse(check);
					Assert.True(Host.WaitFor(() => !util.SuspendUpdates));
				}
			}
			finally
			{
				// Waiting again in finally gives the process time to end even when the test fails;
				// it is not killed here.
				lfs.WaitForExit(5000);
			}
		}
	}
}
