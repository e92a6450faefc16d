using System;

namespace syneRia.Framework.Interfaces
{
	/// <summary>
	/// Represents a part of the normal access to the framework by a IModule implementing class that isn't of class system,
	/// these methods all concerns the loading/unloading of other modules and getting information about other modules,
	/// please see IModule interface for historic descriptions of how this works.
	/// </summary>
	public interface IFrameworkManagement
	{
		/// <summary>
		/// Event fired when the framework has started and finished loading all system modules
		/// </summary>
		event EventHandler SystemModulesLoaded;


		/// <summary>
		/// Returns all available user modules in the framework,
		/// a module implementing IModule that wasn't requested by any framework system module will
		/// be added to this list and is therefor considered a user module.
		/// </summary>
		/// <returns>Array containing module names</returns>
		IModule[] GetAvailableModules();

		/// <summary>
		/// Gets whether the module is loaded
		/// </summary>
		/// <param name="module"></param>
		/// <returns></returns>
		bool IsModuleLoaded(IModule module);

		/// <summary>
		/// Request that a module must be loaded into the framework
		/// </summary>
		/// <param name="module"></param>
		/// <returns></returns>
		bool LoadModule(IModule module);

		/// <summary>
		/// Request that a module is to be unloaded from the framework
		/// </summary>
		/// <param name="module"></param>
		/// <returns></returns>
		bool UnloadModule(IModule module);
	}
}
