/*
 * Drives the configuration module inside a running host through its tray entry and its dialog, and
 * checks settings persistence and the XML element reader and writer. The helpers reach private
 * controls by field name through reflection. Dialog, Tabs and Press read or click those controls
 * on the host's UI thread through Host.Ui, while the test thread only waits and polls. Each test
 * registers TestPanel instances, whose counters show how often the dialog loaded, validated, saved
 * and ended each one.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Calnerix.Xml.XmlObject;
using syneRia.Framework.Bases;
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.Systray.Interfaces;
using Xunit;

namespace syneRia.Tests
{
	/// <summary>
	/// The configuration module as the host loads it: its dialog opened from the tray menu, the
	/// settings trees and configuration.xml beside the program.
	/// </summary>
	public class ConfigurationTests
	{
		/// <summary>A settings tab that counts the dialog's calls.</summary>
		private class TestPanel : PanelBase
		{
			public string Name;
			/// <summary>
			/// The dialog asks for this on Save; false makes this panel fail validation.
			/// </summary>
			public bool Valid = true;
			/// <summary>
			/// Counters raised by the overrides below and compared after Save or Cancel, for
			/// example Saves 0 and Ends 1 after Cancel.
			/// </summary>
			public int Loads, Validations, Saves, Ends;
			public TestPanel(string name) { Name = name; }
			public override string GetPanelName() { return Name; }
			public override void LoadSettings() { Loads++; }
			public override void SaveSettings() { Saves++; }
			public override bool ValidateData() { Validations++; return Valid; }
			public override void EndSettings() { Ends++; }
		}

		/// <summary>
		/// Reads a non-public instance field of the object's runtime type by name. GetField yields
		/// null for an unknown name, so a misspelt name fails with NullReferenceException.
		/// </summary>
		private static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
		}

		private static MenuItem SettingsEntry(Host host)
		{
			// Scans the tray module's private context menu for the item captioned "Settings...";
			// the result is null when no item has that text.
			foreach (MenuItem item in ((ContextMenu) Field(host.Module<ISystray>(), "_contextMenu")).MenuItems)
				if (item.Text == "Settings...")
					return item;
			return null;
		}

		/// <summary>The open configuration dialog, or null.</summary>
		private static Form Dialog(Host host)
		{
			return host.Ui(() =>
			{
				// Only visible forms owned by the UI thread count, so a hidden form with the same
				// caption, or one owned by another thread, is ignored.
				foreach (Form form in Application.OpenForms)
					if (form.Text == "Configuration panel" && form.Visible && !form.InvokeRequired)
						return form;
				return null;
			});
		}

		private static Form WaitForDialog(Host host)
		{
			Form dialog = null;
			// Each poll stores its result in dialog, so the form from the successful poll is
			// returned; the assertion fails after WaitFor's default ten seconds.
			Assert.True(Host.WaitFor(() => (dialog = Dialog(host)) != null));
			return dialog;
		}

		/// <summary>The tab names, then the selected tab's name.</summary>
		private static string[] Tabs(Host host, Form dialog)
		{
			return host.Ui(() =>
			{
				TabControl tabs = (TabControl) Field(dialog, "tabCtrl");
				ArrayList names = new ArrayList();
				foreach (TabPage page in tabs.TabPages)
					names.Add(page.Text);
				// The selected tab's name is appended after all page names. With First and Second
				// present and Second selected, the array is First, Second, Second, and Selected
				// takes the last entry.
				names.Add(tabs.SelectedTab.Text);
				return (string[]) names.ToArray(typeof(string));
			});
		}

		private static string Selected(Host host, Form dialog)
		{
			string[] tabs = Tabs(host, dialog);
			return tabs[tabs.Length - 1];
		}

		private static void Press(Host host, Form dialog, string button)
		{
			// Invoke returns only once the click handler has run on the UI thread.
			host.Ui(() => ((Button) Field(dialog, button)).PerformClick());
		}

		[Fact]
		public void SettingsEntryOpensTheDialogWhichSavesOnlyWhenEveryPanelIsValid()
		{
			using (Host host = new Host())
			{
				IConfiguration configuration = host.Module<IConfiguration>();
				TestPanel first = new TestPanel("First"), second = new TestPanel("Second");
				// Both panels are registered, one per module, before the dialog is opened, so each
				// becomes a tab.
				host.Ui(() =>
				{
					configuration.SetConfigurationPanel(new TestModule("first"), first);
					configuration.SetConfigurationPanel(new TestModule("second"), second);
				});
				// Second will now fail validation on the first Save.
				second.Valid = false;

				MenuItem entry = SettingsEntry(host);
				// Queued with BeginInvoke so the test thread can poll for the dialog instead of
				// waiting on the click.
				host.Framework.BeginInvoke((Action) entry.PerformClick);
				Form dialog = WaitForDialog(host);
				Assert.Contains("First", Tabs(host, dialog));
				Assert.Contains("Second", Tabs(host, dialog));
				// Opening the dialog loads each panel once.
				Assert.Equal(1, second.Loads);
				// While the dialog is open the tray entry is disabled, so it cannot open a second
				// one. It is enabled again once the dialog closes.
				Assert.False(host.Ui(() => SettingsEntry(host).Enabled));
				// Save starts disabled and is enabled only after a panel reports a change.
				Assert.False(host.Ui(() => ((Button) Field(dialog, "btnSave")).Enabled));

				host.Ui(() => first.OnConfigurationChanged());
				Assert.True(host.Ui(() => ((Button) Field(dialog, "btnSave")).Enabled), "save enabled");
				Press(host, dialog, "btnSave");
				// A failed validation keeps the dialog open on the failing panel's tab and saves
				// no panel, not even the valid first one.
				Assert.Equal("Second", Selected(host, dialog));
				Assert.True(host.Ui(() => dialog.Visible), "stays open");
				Assert.Equal(0, first.Saves + second.Saves);

				second.Valid = true;
				Press(host, dialog, "btnSave");
				Assert.True(Host.WaitFor(() => Dialog(host) == null), "closed");
				// The order is first.Saves, second.Saves, first.Ends, second.Ends: a successful
				// Save saves and ends each panel once.
				Assert.Equal(new int[] { 1, 1, 1, 1 }, new int[] { first.Saves, second.Saves, first.Ends, second.Ends });
				Assert.True(host.Ui(() => SettingsEntry(host).Enabled));
			}
		}

		[Fact]
		public void ShowConfigurationPanelOpensOnTheModulesTabAndCancelSavesNothing()
		{
			using (Host host = new Host())
			{
				IConfiguration configuration = host.Module<IConfiguration>();
				TestModule module = new TestModule("second");
				TestPanel first = new TestPanel("First"), second = new TestPanel("Second");
				host.Ui(() =>
				{
					configuration.SetConfigurationPanel(new TestModule("first"), first);
					configuration.SetConfigurationPanel(module, second);
				});
				bool shown = false;
				// Queued so the test thread can poll; the call's result lands in shown, which is
				// checked after Cancel.
				host.Framework.BeginInvoke((Action) (() => shown = configuration.ShowConfigurationPanel(module)));
				Form dialog = WaitForDialog(host);
				// The dialog opens on the tab of the module passed in, not on the first tab.
				Assert.Equal("Second", Selected(host, dialog));
				// The panel stands inside its tab page, so that its controls on the right can be reached.
				Assert.True(host.Ui(() => second.Right <= second.Parent.ClientSize.Width), host.Ui(() => second.Bounds + " in " + second.Parent.ClientSize));

				// A pending change is made so that Cancel is shown to discard it.
				host.Ui(() => first.OnConfigurationChanged());
				Press(host, dialog, "btnCancel");
				Assert.True(Host.WaitFor(() => shown));
				// Cancel saves no panel but still ends each one once.
				Assert.Equal(new int[] { 0, 0, 1, 1 }, new int[] { first.Saves, second.Saves, first.Ends, second.Ends });
				// A module with no registered panel gives false.
				Assert.False(host.Ui(() => configuration.ShowConfigurationPanel(new TestModule("none"))));
			}
		}

		[Fact]
		public void SettingsAreWrittenBesideTheProgramAtShutdownAndReadNextRun()
		{
			// The host writes configuration.xml beside the test assembly, which is where
			// Host.Folder points.
			string file = Path.Combine(Host.Folder, "configuration.xml");
			TestModule module = new TestModule("testModule");
			ArrayList preSaves = new ArrayList();
			using (Host host = new Host())
			{
				IConfiguration configuration = host.Module<IConfiguration>();
				// The fresh configuration has no tree for this module.
				Assert.Null(configuration.GetSettings(module));
				SettingsTree tree = new SettingsTree("testModule");
				tree.AddSetting(new Setting("name", "option", "value"));
				// A null option must come back as null, which the second run checks.
				tree.AddSetting(new Setting("plain", null, "v"));
				SettingsTree child = new SettingsTree("child");
				child.AddSetting(new Setting("inner", "o", "i"));
				tree.AddSettingsTree(child);
				host.Ui(() => configuration.SetSettings(module, tree));
				Assert.Same(tree, configuration.GetSettings(module));
				// Raised when the host shuts down at the end of the using block. The handler
				// records whether the file already holds the new tree, and the single false
				// expected below shows PreSave fires once, before the write.
				configuration.PreSave += (s, e) => preSaves.Add(File.ReadAllText(file).Contains("testModule"));
			}
			Assert.Equal(new object[] { false }, preSaves.ToArray());
			Assert.Contains("<target>testModule</target>", File.ReadAllText(file));

			// False keeps the file the first host wrote, so the settings must come from it.
			using (Host host = new Host(false))
			{
				SettingsTree tree = host.Module<IConfiguration>().GetSettings(module);
				Assert.Equal("testModule", tree.Target);
				ArrayList settings = new ArrayList();
				IEnumerator all = tree.Settings;
				while (all.MoveNext())
					settings.Add((Setting) all.Current);
				Assert.Equal(2, settings.Count);
				Setting named = (Setting) settings[0], plain = (Setting) settings[1];
				// The read order of settings is not relied on; the swap makes named the setting
				// whose id is name.
				if (named.Id != "name") { Setting swap = named; named = plain; plain = swap; }
				Assert.Equal(new string[] { "name", "option", "value" }, new string[] { named.Id, named.Option, named.Value });
				Assert.Equal(new string[] { "plain", null, "v" }, new string[] { plain.Id, plain.Option, plain.Value });
				// The nested tree is found again by its target, and its setting by id.
				IEnumerator children = tree.GetSettingsTrees("child");
				Assert.True(children.MoveNext());
				IEnumerator inner = ((SettingsTree) children.Current)["inner"];
				Assert.True(inner.MoveNext());
				Assert.Equal("i", ((Setting) inner.Current).Value);
			}
		}

		[Fact]
		public void EmptyValueAndTextBeforeAChildReadBack()
		{
			// Children are added value first, then id; both are looked up by name when read back.
			XmlBaseElement setting = new XmlBaseElement("setting");
			XmlBaseElement id = new XmlBaseElement("id");
			id.Value = "name";
			XmlBaseElement value = new XmlBaseElement("value");
			value.Value = "";
			setting.AddChildElement(value);
			setting.AddChildElement(id);
			XmlBaseElement root = new XmlBaseElement("configuration");
			root.AddChildElement(setting);
			string file = Path.GetTempFileName();
			try
			{
				Assert.True(XmlBaseElement.WriteElement(root, file));
				// An empty value is written as a self-closing element and reads back as an empty
				// string. The setting element, which holds only children, reads back with a null
				// Value.
				Assert.Contains("<value />", File.ReadAllText(file));
				XmlBaseElement read = XmlBaseElement.ReadElement(file)["setting"][0];
				Assert.Null(read.Value);
				Assert.Equal("", read["value"][0].Value);
				Assert.Equal("name", read["id"][0].Value);

				// Text right before a child element keeps both.
				File.WriteAllText(file, "<configuration><setting>note<id>name</id></setting></configuration>");
				read = XmlBaseElement.ReadElement(file)["setting"][0];
				Assert.Equal(new string[] { "note", "name" }, new string[] { read.Value, read["id"].Length == 1 ? read["id"][0].Value : null });
			}
			finally
			{
				// The temp file is removed even when an assertion fails.
				File.Delete(file);
			}
		}
	}
}
