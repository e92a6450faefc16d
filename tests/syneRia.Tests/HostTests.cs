/*
 * Checks the host framework end to end, plus a few helper types on their own. The host tests start
 * a real Framework through Host and watch it from the test thread: which modules load, the trace
 * output, how interface requests are routed to the Requester module, and utilisation-level
 * broadcasts. The remaining tests exercise the command-line parser, the settings tree's suspended
 * change events and XML element round trips without a host.
 */
using System;
using System.Collections;
using System.IO;
using Calnerix.Application;
using Calnerix.Xml.XmlObject;
using syneRia.Framework.Bases;
using syneRia.Framework.Enums;
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration;
using syneRia.Modules.Configuration.Interfaces;
using Xunit;

namespace syneRia.Tests
{
	public class HostTests
	{
		/// <summary>A module of the test's own that asks the host for interfaces.</summary>
		private class Requester : ModuleBase
		{
			public ArrayList Loaded = new ArrayList();
			public ArrayList Unloaded = new ArrayList();
			public override void InitializeModule(IFramework framework) { }
			/// <summary>
			/// Each callback is recorded as the interface name, a colon, then the module's id.
			/// </summary>
			public override void IModuleLoaded(string requestedInterface, IModule module) { Loaded.Add(requestedInterface + ":" + module.GetModuleId()); }
			public override void IModuleUnloaded(string requestedInterface, IModule module) { Unloaded.Add(requestedInterface + ":" + module.GetModuleId()); }
			public override void ShutdownModule(bool frameworkShutdown) { }
			public override string GetModuleId() { return "requester"; }
			public override string GetModuleName() { return "Requester"; }
		}

		[Fact]
		public void HostLoadsSystemModulesAndKeepsUserModulesAvailable()
		{
			using (Host host = new Host())
			{
				IModule configuration = host.Module<IConfiguration>() as IModule;
				Assert.NotNull(configuration);
				Assert.True(host.Framework.IsModuleLoaded(configuration));
				// Each available module must be loaded exactly when it is a system module. User
				// modules stay unloaded because the fresh configuration tells the plug-in manager
				// to load none.
				foreach (IModule module in host.Framework.GetAvailableModules())
					Assert.Equal(module.GetModuleClass() == ModuleClass.System, host.Framework.IsModuleLoaded(module));
			}
		}

		[Fact]
		public void TraceSwitchWritesLoadedModulesAndShutdownReachesEveryModule()
		{
			string previous = Environment.CurrentDirectory;
			// The test expects trace.txt in Host.Folder, so the host runs with that as the current
			// directory; the previous directory is restored in finally.
			Environment.CurrentDirectory = Host.Folder;
			int shuttingDown = 0;
			try
			{
				using (Host host = new Host("-framework_traceEnabled"))
				{
					// Subscribed before Dispose shuts the framework down; the handler must run
					// exactly once.
					host.Framework.ShuttingDownFramework += (s, e) => shuttingDown++;
				}
				// The static trace writer is closed and detached from the trace listeners before
				// the file is read, so later hosts in the run do not write to it.
				syneRia.Framework.Framework.TraceTextWriter.Close();
				System.Diagnostics.Trace.Listeners.Remove(syneRia.Framework.Framework.TraceTextWriter);
				syneRia.Framework.Framework.TraceTextWriter = null;
				Assert.Contains("Module loaded: Configuration", File.ReadAllText(Path.Combine(Host.Folder, "trace.txt")));
				Assert.Equal(1, shuttingDown);
			}
			finally
			{
				Environment.CurrentDirectory = previous;
			}
		}

		[Fact]
		public void RequestsAreRoutedByInterfaceNameNowAndOnLaterLoads()
		{
			using (Host host = new Host())
			{
				IModule configuration = (IModule) host.Module<IConfiguration>();
				Requester requester = new Requester();
				// The configuration module is already loaded, so the request is answered at once
				// with one IModuleLoaded call.
				host.Ui(() => host.Framework.RequestImplementingModule(requester, "IConfiguration"));
				Assert.Equal(new object[] { "IConfiguration:" + configuration.GetModuleId() }, requester.Loaded.ToArray());

				// Unloading reports to the requester under the same interface name.
				host.Ui(() => host.Framework.UnloadModule(configuration));
				Assert.Equal(new object[] { "IConfiguration:" + configuration.GetModuleId() }, requester.Unloaded.ToArray());
				Assert.False(host.Framework.IsModuleLoaded(configuration));

				// Loading the module again calls the requester back a second time, since the
				// request stays registered after the unload.
				host.Ui(() => host.Framework.LoadModule(configuration));
				Assert.Equal(2, requester.Loaded.Count);
				// LoadModule returns false for a module that is already loaded.
				Assert.False(host.Ui(() => host.Framework.LoadModule(configuration)));
			}
		}

		[Fact]
		public void UtilisationLevelChangesAreBroadcast()
		{
			using (Host host = new Host())
			{
				ArrayList levels = new ArrayList();
				host.Framework.BroadcastMessageReceived += (s, e) => { if (e.MessageId == "setUtilisationLevel") levels.Add(e.Value); };
				Requester a = new Requester(), b = new Requester();
				// Traced: a asking for minimum gives minimum, b asking for medium gives medium,
				// and a asking for normal gives normal. b's normal repeats the level in force and
				// sends nothing, so there are three messages.
				host.Framework.RequestUtilisationLevel(a, UtilisationLevels.minimum);
				host.Framework.RequestUtilisationLevel(b, UtilisationLevels.medium);
				host.Framework.RequestUtilisationLevel(a, UtilisationLevels.normal);
				host.Framework.RequestUtilisationLevel(b, UtilisationLevels.normal);
				Assert.Equal(new object[] { UtilisationLevels.minimum, UtilisationLevels.medium, UtilisationLevels.normal }, levels.ToArray());
			}
		}

		[Fact]
		public void CommandLineSwitchesAreParsed()
		{
			CmdArgsStore store = new CmdArgsStore();
			// Traced: -a=1 and -a=3 both keep their values under a, and b=2 counts without a
			// leading dash. -c is a bare switch with an empty value list; - and =v are not checked
			// here.
			store.ParseArguments(new string[] { "-a=1", "b=2", "-c", "-a=3", "-", "=v" });
			Assert.Equal(new string[] { "1", "3" }, store.GetArgumentValues("a"));
			Assert.Equal("2", store.GetArgumentValue("b"));
			Assert.True(store.ArgumentExists("c"));
			Assert.Empty(store.GetArgumentValues("c"));
			Assert.Null(store.GetArgumentValue("c"));
			// An unknown switch gives null, unlike c's empty list.
			Assert.Null(store.GetArgumentValues("d"));
		}

		[Fact]
		public void SuspendedTreeHoldsChangesUntilResumed()
		{
			SettingsTree tree = new SettingsTree("t");
			Setting setting = new Setting("id", "option", "value");
			tree.AddSetting(setting);
			int changes = 0;
			tree.SettingsTreeChanged += (s, e) => changes++;

			// Each change raises one event while events are not suspended.
			setting.Value = "other";
			Assert.Equal(1, changes);

			// While suspended, a value change and a new setting raise no event; activating with
			// true raises a single event for both.
			tree.SuspendSettingsTreeChangedEvent();
			setting.Value = "third";
			tree.AddSetting(new Setting("id2", "o", "v"));
			Assert.Equal(1, changes);
			tree.ActivateSettingsTreeChangedEvent(true);
			Assert.Equal(2, changes);

			// Setting the value the setting already has raises no event.
			setting.Value = "third";
			Assert.Equal(2, changes);
		}

		[Fact]
		public void XmlElementsReadBackAsWritten()
		{
			XmlBaseElement root = new XmlBaseElement("root");
			root.AddAttribute("a", "1");
			XmlBaseElement child = new XmlBaseElement("child");
			child.Value = "text";
			root.AddChildElement(child);
			XmlBaseElement second = new XmlBaseElement("child");
			second.Value = "more";
			root.AddChildElement(second);
			string file = Path.GetTempFileName();
			try
			{
				Assert.True(XmlBaseElement.WriteElement(root, file));
				XmlBaseElement read = XmlBaseElement.ReadElement(file);
				Assert.Equal("root", read.Name);
				// Attributes come back as an array, and same-named children come back by index in
				// written order.
				Assert.Equal(new string[] { "1" }, read.getAttributes("a"));
				Assert.Equal(2, read["child"].Length);
				Assert.Equal("text", read["child"][0].Value);
				Assert.Equal("more", read["child"][1].Value);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
