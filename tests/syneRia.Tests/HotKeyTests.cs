/*
 * Drives the HotKey module inside a Host. Actions are registered on the UI thread, and their rows
 * are read and edited through the configuration tab's controls. Stored bindings are checked in the
 * configuration store, and real key presses sent through xdotool must run the bound action. Each
 * action records into _ran who ran it and on which thread. Presses arrive asynchronously, so the
 * tests poll _ran with Host.WaitFor. WriteConfiguration seeds a configuration that a Host built
 * with false then starts from, and Tab, TabRows and Bind reach the tab through the configuration
 * module's private panel table.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calnerix.Xml.XmlObject;
using syneRia.Framework.Bases;
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.HotKey;
using syneRia.Modules.HotKey.GUI.Controls;
using syneRia.Modules.HotKey.Interfaces;
using Xunit;

namespace syneRia.Tests
{
	/// <summary>
	/// The HotKey module as the host loads it; key presses go through the X display (xdotool).
	/// </summary>
	public class HotKeyTests
	{
		/// <summary>Module types bind through the AssemblyResolve of Host: set it up before a test method is compiled.</summary>
		static HotKeyTests()
		{
			// Running the static constructor here, rather than on Host's first use, means it has
			// finished before xunit touches any test method that names a module type.
			RuntimeHelpers.RunClassConstructor(typeof(Host).TypeHandle);
		}

		/// <summary>What the actions ran, as "owner/id@thread".</summary>
		private readonly ArrayList _ran = ArrayList.Synchronized(new ArrayList());

		/// <summary>
		/// The callback appends owner id, action id and the running thread's id to _ran. The name
		/// and description get " name" and " description" appended, so id "act" shows in the tab as
		/// "act name", which TabRows and Bind match against.
		/// </summary>
		private HotKeyAction NewAction(IModule owner, string id)
		{
			return new HotKeyAction(id, id + " name", id + " description",
				delegate(HotKeyAction action) { _ran.Add(action.Owner.GetModuleId() + "/" + action.Id + "@" + Thread.CurrentThread.ManagedThreadId); },
				null, owner);
		}

		/// <summary>A fresh configuration whose hotKeyModule tree holds these settings: option, value (null: none).</summary>
		internal static void WriteConfiguration(params string[] optionsAndValues)
		{
			// Host.WriteConfiguration writes the base file first, and the hotKeyModule
			// settingsTree is then appended to its root, so the file holds Host's content plus
			// this one tree.
			Host.WriteConfiguration();
			string file = Path.Combine(Host.Folder, "configuration.xml");
			XmlBaseElement root = XmlBaseElement.ReadElement(file);
			XmlBaseElement tree = new XmlBaseElement("settingsTree");
			tree.AddChildElement(Element("target", "hotKeyModule"));
			// Arguments come in option/value pairs, so i steps by two and the list must have an
			// even length; for example ("a[&&]x", "3 66") gives one setting with id hotKey, option
			// a[&&]x and value 3 66.
			for (int i = 0; i < optionsAndValues.Length; i += 2)
			{
				XmlBaseElement setting = new XmlBaseElement("setting");
				setting.AddChildElement(Element("id", "hotKey"));
				setting.AddChildElement(Element("option", optionsAndValues[i]));
				// A null value leaves out the value element, giving a stored option with no key,
				// as the alpha[&&]unbound entry uses.
				if (optionsAndValues[i + 1] != null)
					setting.AddChildElement(Element("value", optionsAndValues[i + 1]));
				tree.AddChildElement(setting);
			}
			root.AddChildElement(tree);
			XmlBaseElement.WriteElement(root, file);
		}

		private static XmlBaseElement Element(string name, string value)
		{
			XmlBaseElement element = new XmlBaseElement(name);
			element.Value = value;
			return element;
		}

		internal static void Press(string keys)
		{
			// Sends the keys through xdotool's key command, for example "ctrl+shift+a"; delivery
			// is asynchronous, so callers wait on _ran afterwards.
			Host.Xdotool("key " + keys);
		}

		/// <summary>The HotKey tab as the module handed it to the configuration module.</summary>
		internal static PanelBase Tab(Host host)
		{
			// Reads the configuration module's private _configurationPanels table by reflection.
			// The panel is keyed by the module id hotKeyModule, and the lookup yields null once
			// the module is unloaded, as the last test asserts.
			object configuration = host.Module<IConfiguration>();
			Hashtable panels = (Hashtable) configuration.GetType().GetField("_configurationPanels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(configuration);
			return (PanelBase) panels["hotKeyModule"];
		}

		/// <summary>Loads the tab and lists its groups and rows as "group: row, row".</summary>
		internal static ArrayList TabRows(Host host)
		{
			PanelBase tab = Tab(host);
			ArrayList groups = new ArrayList();
			// LoadSettings and the control walk run on the UI thread inside host.Ui; the result
			// list is filled there and sorted afterwards on the test thread.
			host.Ui(() =>
			{
				tab.LoadSettings();
				foreach (CtrlModuleHotKeyBindings group in Find(tab, typeof(CtrlModuleHotKeyBindings)))
				{
					// The first child of each group control is taken as the group's title, the
					// module's display name. Rows come from Find in Top order, so they keep their
					// on-screen order.
					string text = group.Controls[0].Text + ":";
					foreach (CtrlHotKeyBinding row in Find(group, typeof(CtrlHotKeyBinding)))
						text += " " + row.Controls["txtName"].Text;
					groups.Add(text);
				}
			});
			// Sorting makes group order independent of panel layout, while rows inside each string
			// keep their vertical order.
			groups.Sort();
			return groups;
		}

		/// <summary>
		/// Depth-first search that stops descending at a match, so a matching control nested inside
		/// another match is not reported. Each level's results are sorted by Top.
		/// </summary>
		private static ArrayList Find(Control parent, Type type)
		{
			ArrayList found = new ArrayList();
			foreach (Control control in parent.Controls)
			{
				if (type.IsInstanceOfType(control))
					found.Add(control);
				else
					found.AddRange(Find(control, type));
			}
			found.Sort(new TopComparer());
			return found;
		}

		private class TopComparer : IComparer
		{
			/// <summary>
			/// Orders controls by Top through subtraction; ArrayList.Sort is not stable, so
			/// controls with equal Top have no defined order.
			/// </summary>
			public int Compare(object x, object y) { return ((Control) x).Top - ((Control) y).Top; }
		}

		/// <summary>Sets the action's row in the module's group of the loaded tab to the modifiers and key ("-" clears) and saves the tab.</summary>
		private static void Bind(Host host, string groupName, string actionName, object modifier1, object modifier2, object key)
		{
			PanelBase tab = Tab(host);
			// Every row is scanned, and only the one whose group title and txtName both match gets
			// its three combo boxes set. SelectedItem must be one of the box's items: a Modifiers
			// value, a Keys value or the "-" string that clears. SaveSettings runs once after the
			// scan, even if nothing matched.
			host.Ui(() =>
			{
				foreach (CtrlModuleHotKeyBindings group in Find(tab, typeof(CtrlModuleHotKeyBindings)))
				{
					foreach (CtrlHotKeyBinding row in Find(group, typeof(CtrlHotKeyBinding)))
					{
						if (group.Controls[0].Text == groupName && row.Controls["txtName"].Text == actionName)
						{
							((ComboBox) row.Controls["cboModifier1"]).SelectedItem = modifier1;
							((ComboBox) row.Controls["cboModifier2"]).SelectedItem = modifier2;
							((ComboBox) row.Controls["cboKey"]).SelectedItem = key;
						}
					}
				}
				tab.SaveSettings();
			});
		}

		/// <summary>The hotKey settings of the module's tree, as "option=value", sorted.</summary>
		private static ArrayList StoredBindings(Host host, IModule hotKeyModule)
		{
			ArrayList stored = new ArrayList();
			// The "hotKey" entry of the module's settings enumerates Setting objects; each is
			// flattened to option=value, such as "owner[&&]act=3 65", and sorted so the assertion
			// does not depend on store order.
			IEnumerator settings = host.Module<IConfiguration>().GetSettings(hotKeyModule)["hotKey"];
			while (settings.MoveNext())
				stored.Add(((Setting) settings.Current).Option + "=" + ((Setting) settings.Current).Value);
			stored.Sort();
			return stored;
		}

		[Fact]
		public void TabListsTheActionsOfEachModuleInItsOwnGroup()
		{
			using (Host host = new Host())
			{
				IHotKey hotKey = host.Load<HotKeyModule>();
				TestModule first = new TestModule("first", "first name"), second = new TestModule("second", "second name");
				// Registration happens on the UI thread. The expected strings show each group
				// titled with its module's name, each row showing its action's name, and the
				// groups sorted.
				host.Ui(() =>
				{
					hotKey.RegisterAction(first, NewAction(first, "one"));
					hotKey.RegisterAction(first, NewAction(first, "two"));
					hotKey.RegisterAction(second, NewAction(second, "three"));
				});
				Assert.Equal(new string[] { "first name: one name two name", "second name: three name" }, TabRows(host).ToArray());
			}
		}

		[Fact]
		public void KeyBoundInTheTabIsStoredRunsItsActionOnTheBaseThreadAndComesBackAtTheNextStart()
		{
			TestModule owner = new TestModule("owner", "owner name");
			string expected;
			using (Host host = new Host())
			{
				// The expected thread is this Host's UI thread, captured through host.Ui, so the
				// later assertion proves the action was marshalled onto it.
				expected = "owner/act@" + host.Ui(() => Thread.CurrentThread.ManagedThreadId);
				HotKeyModule hotKey = host.Load<HotKeyModule>();
				host.Ui(() => hotKey.RegisterAction(owner, NewAction(owner, "act")));
				// Called for its LoadSettings side effect: the rows must exist before Bind can set
				// them.
				TabRows(host);
				Bind(host, "owner name", "act name", HotKey.Modifiers.Control, HotKey.Modifiers.Shift, Keys.A);
				Assert.Equal(new string[] { "owner[&&]act=3 65" }, StoredBindings(host, hotKey).ToArray());

				// Ctrl+Shift+A is the combination just chosen in the tab, so the action must run
				// exactly once.
				Press("ctrl+shift+a");
				Assert.True(Host.WaitFor(() => _ran.Count == 1));
				Assert.Equal(expected, _ran[0]);
			}
			// A second Host built with false starts from the stored configuration, so registering
			// the same owner and id must bring back the binding without the tab. The UI thread id
			// is captured again because this is a new Host.
			using (Host host = new Host(false))
			{
				expected = "owner/act@" + host.Ui(() => Thread.CurrentThread.ManagedThreadId);
				IHotKey hotKey = host.Load<HotKeyModule>();
				host.Ui(() => hotKey.RegisterAction(owner, NewAction(owner, "act")));
				Press("ctrl+shift+a");
				Assert.True(Host.WaitFor(() => _ran.Count == 2));
				Assert.Equal(expected, _ran[1]);
			}
		}

		[Fact]
		public void StoredKeysBelongToTheOwnerAndClearingOneKeepsTheOtherRows()
		{
			// Seeds four options: two owners share the action id refresh, one names an owner that
			// never registers, and one has no value.
			WriteConfiguration("alpha[&&]refresh", "3 66", "beta[&&]refresh", "3 67", "absent[&&]x", "1 68", "alpha[&&]unbound", null);
			using (Host host = new Host(false))
			{
				HotKeyModule hotKey = host.Load<HotKeyModule>();
				TestModule alpha = new TestModule("alpha", "alpha name"), beta = new TestModule("beta", "beta name");
				host.Ui(() =>
				{
					hotKey.RegisterAction(alpha, NewAction(alpha, "refresh"));
					hotKey.RegisterAction(alpha, NewAction(alpha, "unbound"));
					hotKey.RegisterAction(beta, NewAction(beta, "refresh"));
				});
				// Only beta's refresh must run, so a stored key belongs to the owner named in the
				// option, not to every action sharing the id.
				Press("ctrl+shift+c");
				Assert.True(Host.WaitFor(() => _ran.Count == 1));
				Assert.StartsWith("beta/refresh@", (string) _ran[0]);

				TabRows(host);
				// A "-" key clears alpha's refresh. The stored list then drops it along with the
				// valueless unbound option, but keeps the absent owner's option and beta's
				// binding.
				Bind(host, "alpha name", "refresh name", HotKey.Modifiers.Control, "-", "-");
				Assert.Equal(new string[] { "absent[&&]x=1 68", "beta[&&]refresh=3 67" }, StoredBindings(host, hotKey).ToArray());

				// The cleared key is pressed before the bound one; waiting for exactly two entries
				// and finding beta again shows the first press ran nothing.
				Press("ctrl+shift+b");
				Press("ctrl+shift+c");
				Assert.True(Host.WaitFor(() => _ran.Count == 2));
				Assert.StartsWith("beta/refresh@", (string) _ran[1]);
			}
		}

		[Fact]
		public void UnregisterPathsDropActionsAndKeysButKeepTheStoredKeys()
		{
			WriteConfiguration("owner[&&]a", "3 66", "owner[&&]b", "3 67");
			using (Host host = new Host(false))
			{
				HotKeyModule hotKey = host.Load<HotKeyModule>();
				TestModule owner = new TestModule("owner", "owner name");
				HotKeyAction a = NewAction(owner, "a"), b = NewAction(owner, "b");
				host.Ui(() =>
				{
					// A different object with id a goes in first, then b, then a.
					// GetRegisteredActions must report two actions with the last a at index 1, so
					// a repeated id adds no third entry.
					hotKey.RegisterAction(owner, NewAction(owner, "a"));
					hotKey.RegisterAction(owner, b);
					hotKey.RegisterAction(owner, a);
				});
				ArrayList actions = new ArrayList();
				IEnumerator registered = hotKey.GetRegisteredActions(owner);
				while (registered.MoveNext())
					actions.Add(registered.Current);
				Assert.Equal(2, actions.Count);
				Assert.Same(a, actions[1]);

				// After a is unregistered only b is listed; b's stored key still fires and a's
				// does nothing.
				host.Ui(() => hotKey.UnregisterAction(owner, a));
				registered = hotKey.GetRegisteredActions(owner);
				Assert.True(registered.MoveNext());
				Assert.Same(b, registered.Current);
				Assert.False(registered.MoveNext());
				Press("ctrl+shift+b");
				Press("ctrl+shift+c");
				// Waits for at least one run, then Strip drops the thread part; the single entry
				// shows only b ran.
				Assert.True(Host.WaitFor(() => _ran.Count >= 1));
				Assert.Equal(new string[] { "owner/b" }, Strip(_ran));

				// Registering a again picks up its stored key, because unregistering left the
				// configuration untouched.
				host.Ui(() => hotKey.RegisterAction(owner, a));
				Press("ctrl+shift+b");
				Assert.True(Host.WaitFor(() => _ran.Count == 2));
				Assert.Equal(new string[] { "owner/b", "owner/a" }, Strip(_ran));

				// UnregisterActions removes every action of the owner, which also leaves the tab
				// with no groups.
				host.Ui(() => hotKey.UnregisterActions(owner));
				Assert.False(hotKey.GetRegisteredActions(owner).MoveNext());
				Assert.Empty(TabRows(host));

				// Unloading on the UI thread removes the module's panel from the configuration
				// module's table, so Tab returns null.
				host.Ui(() => host.Framework.UnloadModule(hotKey));
				Assert.Null(Tab(host));
			}
		}

		/// <summary>
		/// Cuts each "owner/id@thread" entry at '@', so "owner/b@7" becomes "owner/b" for
		/// comparisons that ignore the thread.
		/// </summary>
		private static string[] Strip(ArrayList ran)
		{
			string[] names = new string[ran.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = ((string) ran[i]).Split('@')[0];
			return names;
		}
	}
}
