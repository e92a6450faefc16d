/*
 * Runs the plug-in manager against a local HTTP update server and checks module loading at start,
 * the configuration tab, dependency checks, the version check and the hand-over to the updater.
 * Each test writes configuration.xml or applicationSpecification.xml into Host.Folder. It then
 * starts a Server, which copies the served files into a temporary folder and writes its own
 * address into programStatus.xml, and starts a Host with arguments that point at one status file
 * there. Dialogs and message boxes are found through Application.OpenForms and driven with Invoke,
 * and private fields are read by reflection. xUnit creates a new instance for each test and
 * disposes it afterwards, so Dispose closes any AutoUpdate box that a test left open.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration.Interfaces;
using syneRia.Modules.PluginManager;
using syneRia.Modules.PluginManager.Gui;
using Xunit;

namespace syneRia.Tests
{
	public class PluginManagerTests : IDisposable
	{
		/// <summary>
		/// The served files are only read from here; each Server works on its own copies.
		/// </summary>
		private static readonly string Served = Path.GetFullPath(Path.Combine(Host.Folder, "../../../../stubs/updateserver"));
		/// <summary>
		/// The plug-in manager is expected to place the fetched updater here. Tests compare its
		/// bytes with the served copy and delete it afterwards.
		/// </summary>
		private static readonly string Updater = Path.Combine(Host.Folder, "AutoUpdate.exe");
		/// <summary>
		/// Tests that change module metadata write this file into the program folder and delete it
		/// again in a finally block.
		/// </summary>
		private static readonly string Specification = Path.Combine(Host.Folder, "applicationSpecification.xml");

		/// <summary>
		/// The update server: python3's http.server on a free local port, serving a copy of the
		/// served folder whose programStatus.xml points at it and has one file's version raised
		/// (same.xml: none raised).
		/// </summary>
		private sealed class Server : IDisposable
		{
			public readonly string Url;
			/// <summary>
			/// A new GUID for each server gives each one its own folder; Dispose deletes that
			/// folder.
			/// </summary>
			public readonly string Folder = Path.Combine(Path.GetTempPath(), "syneRia-updateserver-" + Guid.NewGuid().ToString("N"));
			private readonly Process _process;

			public Server(string raiseFile)
			{
				// Port 0 lets the OS pick a free port. The listener is stopped at once so that
				// python can bind the same port.
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint) probe.LocalEndpoint).Port;
				probe.Stop();
				Url = "http://127.0.0.1:" + port + "/";
				System.IO.Directory.CreateDirectory(Folder);
				foreach (string file in new string[] { "applicationSpecification.xml", "AutoUpdate.exe" })
					File.Copy(Path.Combine(Served, file), Path.Combine(Folder, file));
				// Every occurrence of the fixed address in the served status file is replaced with
				// this server's URL, so the links in it point back here.
				string status = File.ReadAllText(Path.Combine(Served, "programStatus.xml")).Replace("http://127.0.0.1:18008/", Url);
				// same.xml keeps every version as served, so a check against it finds nothing new.
				File.WriteAllText(Path.Combine(Folder, "same.xml"), status);
				if (raiseFile != null)
					status = status.Replace(raiseFile + "</definingModuleFile><version>1.0.0.0", raiseFile + "</definingModuleFile><version>1.0.0.1");
				File.WriteAllText(Path.Combine(Folder, "programStatus.xml"), status);
				// python3 -m http.server serves Folder on the loopback address only.
				ProcessStartInfo start = new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + port + " --directory " + Folder);
				start.UseShellExecute = false;
				start.RedirectStandardError = true;
				start.RedirectStandardOutput = true;
				_process = Process.Start(start);
				// Process.Start returns before python listens, so this polls until a TCP connect
				// succeeds; a SocketException means the server is not ready yet.
				Assert.True(Host.WaitFor(() =>
				{
					try
					{
						new TcpClient("127.0.0.1", port).Close();
						return true;
					}
					catch (SocketException)
					{
						return false;
					}
				}), "The update server did not start");
			}

			public string Arg(string file)
			{
				return "-pluginManager_programStatusLocation=" + Url + file;
			}

			public void Dispose()
			{
				// The process is killed and awaited before the folder is deleted, so it no longer
				// serves files from it.
				_process.Kill();
				_process.WaitForExit();
				System.IO.Directory.Delete(Folder, true);
			}
		}

		/// <summary>A configuration.xml with the plug-in manager's settings only.</summary>
		private static void WriteConfiguration(bool autoUpdateOnStartup, params string[] loadModules)
		{
			// bool.ToString writes True or False. Each load string has the form "id=True" or
			// "id=False": the part after '=' goes into option and the id into value, so
			// "hotKeyModule=False" gives option False and value hotKeyModule.
			string xml = "<configuration><settingsTree><target>pluginManagerModule</target><setting><id>autoUpdateOnStartup</id><value>" + autoUpdateOnStartup + "</value></setting>";
			foreach (string load in loadModules)
				xml += "<setting><id>loadModule</id><option>" + load.Split('=')[1] + "</option><value>" + load.Split('=')[0] + "</value></setting>";
			// Overwrites any existing configuration.xml, so settings saved by earlier tests are
			// dropped.
			File.WriteAllText(Path.Combine(Host.Folder, "configuration.xml"), xml + "</settingsTree></configuration>");
		}

		/// <summary>Every user module saved as off except those given.</summary>
		private static string[] AllOffBut(params string[] on)
		{
			// AllOffBut("displayUtilModule") gives "id=False" for every other user module, and
			// AllOffBut() turns all of them off.
			ArrayList loads = new ArrayList();
			foreach (string id in Host.UserModuleIds)
				if (Array.IndexOf(on, id) < 0)
					loads.Add(id + "=False");
			return (string[]) loads.ToArray(typeof(string));
		}

		private static Form WaitForForm(string title)
		{
			Form found = null;
			// OpenForms can change while it is being enumerated from this thread; the
			// InvalidOperationException is swallowed and the next poll tries again.
			Host.WaitFor(() =>
			{
				try
				{
					foreach (Form form in Application.OpenForms)
						if (form.Text == title && form.Visible)
							found = form;
				}
				catch (InvalidOperationException) { }
				return found != null;
			});
			// WaitFor's result is not used; asserting on found puts the window title into the
			// failure message.
			Assert.True(found != null, "No window \"" + title + "\"");
			return found;
		}

		private static Control Find(Control parent, string name)
		{
			// Depth-first search that matches Name or Text, so a control can be named by its
			// caption such as "<< Load"; it returns null when nothing matches.
			foreach (Control child in parent.Controls)
			{
				if (child.Name == name || child.Text == name)
					return child;
				Control found = Find(child, name);
				if (found != null)
					return found;
			}
			return null;
		}

		private static void Click(Form form, string button)
		{
			Control control = Find(form, button);
			Assert.True(control != null, "No button " + button);
			// A check box is only ever set, never cleared, so a box that is already checked stays
			// checked; buttons are pressed with PerformClick. Both actions run through the form's
			// Invoke on its own thread.
			if (control is CheckBox)
				form.Invoke((Action) (() => ((CheckBox) control).Checked = true));
			else
				form.Invoke((Action) (() => ((Button) control).PerformClick()));
		}

		/// <summary>
		/// Waits for the end of the silent version check that follows a load, so that it ends
		/// while its server is still there and leaves no error box open for later tests.
		/// </summary>
		private static void CheckEnded(Host host)
		{
			// Idle means no version check is running.
			AutoUpdate update = (AutoUpdate) typeof(PluginManagerModule).GetField("_autoUpdate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(host.Module<PluginManagerModule>());
			Assert.True(Host.WaitFor(() => update.Status == AutoUpdate.AutoUpdateStatus.Idle));
		}

		/// <summary>Waits for a message box with that title, answers it and returns its text.</summary>
		private static string Answer(string title, string button)
		{
			Form box = WaitForForm(title);
			// The message is read from the box's private msgbox_text field before the box is
			// answered and closed.
			string text = (string) box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
			Click(box, button);
			Assert.True(Host.WaitFor(() => box.IsDisposed || !box.Visible));
			return text;
		}

		/// <summary>Opens the configuration dialog on the plug-in manager's tab, as the tray menu does.</summary>
		private static Form OpenTab(Host host)
		{
			IConfiguration configuration = host.Module<IConfiguration>();
			IModule pluginManager = host.Module<PluginManagerModule>();
			// BeginInvoke opens the panel on the Framework's thread without blocking this one; the
			// dialog is then found by its title.
			host.Framework.BeginInvoke((Action) (() => configuration.ShowConfigurationPanel(pluginManager)));
			return WaitForForm("Configuration panel");
		}

		private static void Select(Form dialog, string list, string item)
		{
			ListBox box = (ListBox) Find(dialog, list);
			// Items are matched by their ToString text; when several match, the last one stays
			// selected.
			dialog.Invoke((Action) (() =>
			{
				foreach (object entry in box.Items)
					if (entry.ToString() == item)
						box.SelectedItem = entry;
			}));
			// SelectedItem is read back on the dialog's thread, which fails the test when no item
			// had that text.
			Assert.Equal(item, dialog.Invoke((Func<string>) (() => box.SelectedItem == null ? null : box.SelectedItem.ToString())));
		}

		private static Hashtable SavedLoadModules()
		{
			XmlDocument document = new XmlDocument();
			document.Load(Path.Combine(Host.Folder, "configuration.xml"));
			Hashtable saved = new Hashtable();
			// The XPath takes only loadModule settings in the pluginManagerModule tree. The map
			// goes from module id (value) to "True" or "False" (option), and a later duplicate id
			// overwrites an earlier one.
			foreach (XmlNode setting in document.SelectNodes("/configuration/settingsTree[target='pluginManagerModule']/setting[id='loadModule']"))
				saved[setting["value"].InnerText] = setting["option"].InnerText;
			return saved;
		}

		private static bool Loaded(Host host, string id)
		{
			foreach (IModule module in host.Framework.GetAvailableModules())
				if (module.GetModuleId() == id)
					return host.Framework.IsModuleLoaded(module);
			// An id that no available module has throws, so a misspelt id fails the test instead
			// of reading as unloaded.
			throw new ArgumentException(id);
		}

		private static string[] CommandLine(int pid)
		{
			try
			{
				// On Linux, /proc/<pid>/cmdline holds the arguments separated by NUL bytes with a
				// trailing NUL, which is trimmed before the split. A process that exits in the
				// meantime gives an IOException and an empty array.
				return File.ReadAllText("/proc/" + pid + "/cmdline").TrimEnd('\0').Split('\0');
			}
			catch (IOException)
			{
				return new string[0];
			}
		}

		/// <summary>The arguments of the running updater that was started from the program folder.</summary>
		private static ArrayList UpdaterArguments(out Process updater)
		{
			Process found = null;
			ArrayList args = null;
			Assert.True(Host.WaitFor(() =>
			{
				foreach (Process process in Process.GetProcesses())
				{
					string[] commandLine = CommandLine(process.Id);
					// A process counts once the updater's full path appears among its arguments.
					// Everything up to and including that path is removed, so [runner,
					// …/AutoUpdate.exe, -a, -b] leaves [-a, -b].
					int index = Array.IndexOf(commandLine, Updater);
					if (index >= 0)
					{
						found = process;
						args = new ArrayList(commandLine);
						args.RemoveRange(0, index + 1);
						return true;
					}
				}
				return false;
			}), "The updater was not started");
			updater = found;
			return args;
		}

		private static void Delete(string file)
		{
			if (File.Exists(file))
				File.Delete(file);
		}

		/// <summary>
		/// A version check box still open holds its thread, and with it the test run: answer it.
		/// </summary>
		public void Dispose()
		{
			// The forms are collected first and closed afterwards, because closing them during the
			// enumeration would change OpenForms.
			ArrayList boxes = new ArrayList();
			try
			{
				foreach (Form form in Application.OpenForms)
					if (form.Visible && form.Text.StartsWith("AutoUpdate"))
						boxes.Add(form);
			}
			catch (InvalidOperationException) { }
			foreach (Form box in boxes)
				box.Invoke((Action) (() => box.Close()));
		}

		[Fact]
		public void UserModulesLoadAtStartUnlessSavedAsOffAndTheChoicesAreSavedAtShutdown()
		{
			// displayUtil not saved at all, the others saved as off.
			WriteConfiguration(false, AllOffBut("displayUtilModule"));
			using (Host host = new Host(false))
			{
				// The plug-in manager loads them in its own SystemModulesLoaded handler, after the fixture's.
				Assert.True(Host.WaitFor(() => Loaded(host, "displayUtilModule")));
				foreach (string id in Host.UserModuleIds)
					Assert.True(Loaded(host, id) == (id == "displayUtilModule"), id);
			}
			// After the Host is disposed, configuration.xml must hold a choice for every user
			// module, including displayUtilModule, which had none before.
			Hashtable saved = SavedLoadModules();
			foreach (string id in Host.UserModuleIds)
				Assert.Equal(id == "displayUtilModule" ? "True" : "False", saved[id]);
		}

		[Fact]
		public void TheTabLoadsAndUnloadsModulesOnSaveAndShowsTheirMetadata()
		{
			// HotKey's image has no rootDirectory.
			string specification = File.ReadAllText(Path.Combine(Served, "applicationSpecification.xml"));
			// Finds the first rootDirectory element after hotKeyModule's id. The removed length
			// runs from that start to the end of the closing tag, so the whole element goes, tags
			// included.
			int start = specification.IndexOf("<rootDirectory>", specification.IndexOf("<id>hotKeyModule</id>"));
			File.WriteAllText(Specification, specification.Remove(start, specification.IndexOf("</rootDirectory>", start) + "</rootDirectory>".Length - start));
			try
			{
				using (Server server = new Server(null))
				using (Host host = new Host(server.Arg("programStatus.xml")))
				{
					Form dialog = OpenTab(host);
					Select(dialog, "lstAvailableModules", "HotKey");
					// The summary text is read on the dialog's thread through Invoke.
					Assert.Contains("Handles hotkeys.", (string) dialog.Invoke((Func<string>) (() => Find(dialog, "txtModuleSummary").Text)));
					Select(dialog, "lstAvailableModules", "Display utilities");
					string summary = (string) dialog.Invoke((Func<string>) (() => Find(dialog, "txtModuleSummary").Text));
					Assert.Contains("Display utilities", summary);
					Assert.Contains("Display utilities.", summary);
					Assert.Contains("syneRia.Modules.DisplayUtil.dll (installed version: 1.0.0.0)", summary);
					Assert.Contains("First version.", summary);
					// Moving a module to the loaded list changes nothing until Save is pressed.
					Click(dialog, "<< Load");
					Click(dialog, "Save");
					Assert.True(Host.WaitFor(() => Loaded(host, "displayUtilModule")), "Not loaded on Save");
					CheckEnded(host);

					dialog = OpenTab(host);
					Select(dialog, "lstLoadedModules", "Display utilities");
					Click(dialog, "Unload >>");
					Click(dialog, "Save");
					Assert.True(Host.WaitFor(() => !Loaded(host, "displayUtilModule")), "Not unloaded on Save");
				}
			}
			finally
			{
				// The edited specification is removed even when an assertion fails, so later tests
				// do not read it.
				Delete(Specification);
			}
		}

		[Fact]
		public void SaveIsRefusedWhileALoadedModuleRequiresAnUnloadedOne()
		{
			// The patterns include the newline and two tabs of the served file's layout. HotKey
			// gets a requirement on displayUtilModule, and Power management gets one on an id that
			// no module provides.
			string requires = "<id>hotKeyModule</id>\n\t\t<name>HotKey</name>\n\t\t<dependencies><requires><id>displayUtilModule</id><minimumVersion>1.0</minimumVersion></requires></dependencies>";
			string missing = "<id>powerManagementModule</id>\n\t\t<name>Power management</name>\n\t\t<dependencies><requires><id>missingModule</id><minimumVersion>1.0</minimumVersion></requires></dependencies>";
			File.WriteAllText(Specification, File.ReadAllText(Path.Combine(Served, "applicationSpecification.xml")).Replace("<id>hotKeyModule</id>\n\t\t<name>HotKey</name>", requires)
				.Replace("<id>powerManagementModule</id>\n\t\t<name>Power management</name>", missing));
			try
			{
				// All user modules are saved as off, so the loaded list starts empty.
				WriteConfiguration(false, AllOffBut());
				using (Server server = new Server(null))
				using (Host host = new Host(false, server.Arg("same.xml")))
				{
					// Loading hotKey alone: its requirement has to be loaded too.
					Form dialog = OpenTab(host);
					Select(dialog, "lstAvailableModules", "HotKey");
					Click(dialog, "<< Load");
					// Save goes through BeginInvoke because the Notice box it raises blocks until
					// someone answers it, and Answer closes that box from this thread.
					host.Framework.BeginInvoke((Action) (() => Click(dialog, "Save")));
					Assert.Equal("Because of dependencies the module \"Display utilities\" has to be loaded too.", Answer("Notice", "OK"));
					// The refused Save leaves the dialog open and the module unloaded.
					Assert.True(dialog.Visible);
					Assert.False(Loaded(host, "hotKeyModule"));

					Select(dialog, "lstAvailableModules", "Display utilities");
					Click(dialog, "<< Load");
					Click(dialog, "Save");
					Assert.True(Host.WaitFor(() => Loaded(host, "hotKeyModule") && Loaded(host, "displayUtilModule")));
					CheckEnded(host);

					// Unloading the requirement while hotKey stays loaded is refused.
					dialog = OpenTab(host);
					Select(dialog, "lstLoadedModules", "Display utilities");
					Click(dialog, "Unload >>");
					host.Framework.BeginInvoke((Action) (() => Click(dialog, "Save")));
					Assert.StartsWith("The module \"Display utilities\" is required by module \"HotKey\".", Answer("Notice", "OK"));
					Assert.True(dialog.Visible);
					Click(dialog, "Cancel");
					Assert.True(Loaded(host, "displayUtilModule"));

					// Power management requires a module that is not there: each Save asks for its update, also after a Cancel.
					dialog = OpenTab(host);
					Select(dialog, "lstAvailableModules", "Power management");
					Click(dialog, "<< Load");
					// Two rounds show that cancelling the notice and pressing Save again brings
					// the notice back.
					for (int save = 0; save < 2; save++)
					{
						host.Framework.BeginInvoke((Action) (() => Click(dialog, "Save")));
						Assert.Equal("To enable this module autoupdate will need to update some dependencies after closing the configuration page.", Answer("Notice", "Cancel"));
					}
					// Cancel closes the dialog without loading the module.
					Click(dialog, "Cancel");
					Assert.False(Loaded(host, "powerManagementModule"));
				}
			}
			finally
			{
				Delete(Specification);
			}
		}

		[Fact]
		public void TheVersionCheckAnswersNewVersionNoNewVersionAndFailures()
		{
			// With autoUpdateOnStartup on, starting the Host runs the check.
			WriteConfiguration(true, AllOffBut());
			// The raised Configuration.dll version makes the check offer an update, and No
			// declines it.
			using (Server server = new Server("syneRia.Modules.Configuration.dll"))
			using (Host host = new Host(false, server.Arg("programStatus.xml")))
				Assert.StartsWith("There is an update available for syneRia.", Answer("AutoUpdate notice", "No"));

			WriteConfiguration(true, AllOffBut());
			// The server never writes missing.xml, so downloading the status fails.
			using (Server server = new Server(null))
			using (Host host = new Host(false, server.Arg("missing.xml")))
				Assert.StartsWith("Error downloading the current program status.", Answer("AutoUpdate error", "OK"));

			// No new version: silent at start, said after Save with the second check box on.
			WriteConfiguration(true, AllOffBut());
			using (Server server = new Server(null))
			using (Host host = new Host(false, server.Arg("same.xml")))
			{
				Form dialog = OpenTab(host);
				// The check box is found by its caption; Click sets it rather than toggling it.
				Click(dialog, "Do an autoupdate check when closing the configuration panel");
				Click(dialog, "Save");
				Assert.Equal("There is no new version available.", Answer("AutoUpdate notice", "OK"));
			}
		}

		[Fact]
		public void TheUpdaterIsFetchedAndStartedAndTheProgramEnds()
		{
			// A process that runs "syneRia.exe", so that the updater waits and its arguments can be read.
			ProcessStartInfo start = new ProcessStartInfo("python3", "-c \"import time; time.sleep(60)\" syneRia.exe");
			start.UseShellExecute = false;
			Process holder = Process.Start(start);
			try
			{
				using (Server server = new Server("syneRia.Modules.Configuration.dll"))
				{
					// displayUtilModule is saved as on and every other user module as off; each
					// module that is off should come back as an -ignoreModuleId argument.
					ArrayList loads = new ArrayList(AllOffBut("displayUtilModule"));
					loads.Add("displayUtilModule=True");
					WriteConfiguration(true, (string[]) loads.ToArray(typeof(string)));
					using (Host host = new Host(false, server.Arg("programStatus.xml")))
					{
						// Yes accepts the update, and the program must then end.
						Answer("AutoUpdate notice", "Yes");
						Assert.True(Host.WaitFor(() => host.Framework.IsDisposed), "The program did not end");
					}
					// The fetched updater must match the served one byte for byte.
					Assert.Equal(File.ReadAllBytes(Path.Combine(server.Folder, "AutoUpdate.exe")), File.ReadAllBytes(Updater));
					Process updater;
					ArrayList args = UpdaterArguments(out updater);
					updater.Kill();
					// After Kill, this polls until no process carries the updater's path any more.
					Assert.True(Host.WaitFor(() => Array.IndexOf(CommandLine(updater.Id), Updater) < 0));
					// The first three arguments come in a fixed order. The rest are sorted before
					// they are compared, because their order is not asserted.
					Assert.Equal(new object[] { "-autoUpdateApplicationSpecificationUrl=" + server.Url + "applicationSpecification.xml", "-waitForShutdown=syneRia", "-language=english" }, args.GetRange(0, 3).ToArray());
					ArrayList ignored = args.GetRange(3, args.Count - 3);
					ignored.Sort();
					ArrayList expected = new ArrayList();
					foreach (string id in AllOffBut("displayUtilModule"))
						expected.Add("-ignoreModuleId=" + id.Split('=')[0]);
					expected.Sort();
					Assert.Equal(expected.ToArray(), ignored.ToArray());

					// A forced full update fetches the updater without asking and ignores no module.
					WriteConfiguration(false, AllOffBut());
					// The updater is deleted so that the forced run has to fetch it again.
					Delete(Updater);
					using (Host host = new Host(false, server.Arg("same.xml"), "-pluginManager_forceFullAutoUpdate"))
						Assert.True(Host.WaitFor(() => host.Framework.IsDisposed), "The program did not end");
					args = UpdaterArguments(out updater);
					updater.Kill();
					// Only the three fixed arguments remain, with no -ignoreModuleId.
					Assert.Equal(3, args.Count);
				}

				// The next start deletes the leftover updater.
				using (Host host = new Host())
					Assert.True(Host.WaitFor(() => !File.Exists(Updater)));
			}
			finally
			{
				// The holder process is killed and the updater deleted even when an assertion
				// fails.
				holder.Kill();
				Delete(Updater);
			}
		}
	}
}
