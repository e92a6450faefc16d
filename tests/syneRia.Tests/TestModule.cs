/*
 * Minimal ModuleBase subclass that gives the tests modules to own tray menus and icons: it reports
 * the id and name it was built with and does nothing on init, load or unload notices, or shutdown.
 */
using syneRia.Framework.Bases;
using syneRia.Framework.Interfaces;

namespace syneRia.Tests
{
	/// <summary>A module of a test's own, with only an id and a name.</summary>
	public class TestModule : ModuleBase
	{
		private string _id;
		private string _name;

		/// <summary>
		/// With one argument, the id also serves as the name.
		/// </summary>
		public TestModule(string id) : this(id, id)
		{
		}

		public TestModule(string id, string name)
		{
			_id = id;
			_name = name;
		}

		public override void InitializeModule(IFramework framework) { }
		public override void IModuleLoaded(string requestedInterface, IModule module) { }
		public override void IModuleUnloaded(string requestedInterface, IModule module) { }
		public override void ShutdownModule(bool frameworkShutdown) { }
		public override string GetModuleId() { return _id; }
		public override string GetModuleName() { return _name; }
	}
}
