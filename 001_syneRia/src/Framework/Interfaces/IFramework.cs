using System;

namespace syneRia.Framework.Interfaces
{
	/// <summary>
	/// Represents the normal access to the framework by a IModule implementing class that isn't of class system,
	/// they can use the methods defined here to further coopearte with the framework eco system
	/// see the IModule interface for information about how this works
	/// This interface inherits the interfaces IFrameworkCommunication, IFrameworkEnvironment
	/// and IFrameworkManagement
	/// </summary>
	public interface IFramework : IFrameworkEnvironment, IFrameworkCommunication, IFrameworkManagement
	{
		/// <summary>
		/// Call this method if the current instance needs another IModule implementing class to work at all,
		/// this will call the IModuleLoaded method on the current module if it is now loaded,
		/// this is can also be used after the current module is already running, such as if a module disapearently
		/// is loaded into the framework, the IModuleUnloaded method of the current module is then also called
		/// when the reference is soon to be lost.
		/// </summary>
		/// <param name="requestingModule">The current module, should always be the same as the implemeting module</param>
		/// <param name="interfaceName">The interface name of the module it needs</param>
		void RequestImplementingModule(IModule requestingModule, string interfaceName);

		/// <summary>
		/// Request that the framework is shutdown.
		/// </summary>
		void ShutdownFramework();


		/// <summary>
		/// Fired when the framework is being shutdown,
		/// this is called right before the request should begin
		/// </summary>
		event EventHandler ShuttingDownFramework;
	}
}
