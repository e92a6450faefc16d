using System;

namespace syneRia.Framework.Interfaces
{
	/// <summary>
	/// This interfaces is the base for all modules that is being loaded by the framework,
	/// they are simple with the key purpose of managing the load/unload purposes of the framework
	/// </summary>
	public interface IModule
	{
		/// <summary>
		/// Returns the id/name of this module
		/// </summary>
		/// <returns>The module id/name</returns>
		string GetModuleId();


		/// <summary>
		/// Returns the name of the module in a relatively descriptive way
		/// </summary>
		/// <returns></returns>
		string GetModuleName();


		/// <summary>
		/// Returns the version of the module
		/// </summary>
		/// <returns></returns>
		Version GetModuleVersion();


		/// <summary>
		/// Returns the class of the module
		/// </summary>
		/// <returns></returns>
		ModuleClass GetModuleClass();


		/// <summary>
		/// This method is called by the framework when the modulebase must initialize
		/// </summary>
		/// <param name="framework"></param>
		void Initialize(IFramework framework);

		/// <summary>
		/// Gets called when another module is loaded,
		/// in almost all regular cases this method should be empty, except when the IModule is
		/// being waited for another module to be loaded and after that the IModule
		/// will be getting a reference to this module
		/// Remember to determine the name of the loaded module to make the correct conclusion whether it shoud go indepth
		/// </summary>
		/// <param name="requestedInterface"></param>
		/// <param name="module"></param>
		void IModuleLoaded(string requestedInterface, IModule module);

		/// <summary>
		/// Gets called when another module is unloaded,
		/// in almost all regular cases this method should be empty, except when the IModule
		/// still needs a reference that perhaps can be gotten back if the unloaded module
		/// is loaded again.
		/// </summary>
		/// <param name="requestedInterface"></param>
		/// <param name="module"></param>
		void IModuleUnloaded(string requestedInterface, IModule module);

		/// <summary>
		/// Gets called when a ModuleBase is being forced to shutdown, when the framework is being shutdown
		/// the framework will only wait a short periode and then close down all programs without any notice,
		/// except when this method is called, this gives the module the chance of cleaning it's environment
		/// and close down properly!
		/// </summary>
		/// <param name="frameworkShutdown">Whether the framework is being shutdown, otherwise the module is being unloaded manually, although by the framework still</param>
		void Shutdown(bool frameworkShutdown);
	}
}
