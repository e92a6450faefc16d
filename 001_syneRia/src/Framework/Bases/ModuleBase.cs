using System.Reflection;
using syneRia.Framework.Interfaces;
using System;

namespace syneRia.Framework.Bases
{
	/// <summary>
	/// This is a base class for all modules regristered in the Framework,
	/// all modules being loaded by the framework must implement IModule
	/// and since all modules must have those methods defined there is created
	/// this class, this can be used as an base, if no other is used then this is
	/// the base that should be used
	/// </summary>
	public abstract class ModuleBase : IModule
	{
		/// <summary>
		/// Set before InitializeModule runs and cleared before ShutdownModule runs, so it reads as
		/// running throughout initialization and not running throughout shutdown.
		/// </summary>
		private bool _moduleRunning=false;


		/// <summary>
		/// Returns true while the module is running
		/// </summary>
		public bool ModuleRunning
		{
			get
			{
				return _moduleRunning;
			}
		}


		/// <summary>
		/// Returns the version of the module, 
		/// the default implementation is the version of the containing assembly
		/// and is highly recommended to leave as it is
		/// </summary>
		/// <returns></returns>
		public virtual Version GetModuleVersion()
		{
			// Comes from the assembly that declares the concrete type, so every module type in one
			// assembly reports the same version.
			return Assembly.GetAssembly(this.GetType()).GetName().Version;
		}

		/// <summary>
		/// Reurns the class of the module
		/// Default implementation is Class.User
		/// </summary>
		/// <returns></returns>
		public virtual ModuleClass GetModuleClass()
		{
			return ModuleClass.User;
		}


		/// <summary>
		/// Gets called when the module is being initialized
		/// NOTICE! this method will be called from the framework main thread, 
		/// and must therefor not be used to contain lengthly operations, which 
		/// should rather be started on a sub thread
		/// In order to leave this method soon there should only be called the Framework.ModuleRegistered
		/// and other initialization calls that are connected to the main thread
		/// </summary>
		/// <param name="framework">A reference to the framework</param>
		public abstract void InitializeModule(IFramework framework);

		/// <summary>
		/// Gets called when another module is loaded,
		/// in almost all cases this method should be empty, except when the modulebase is
		/// being waited for another module to be loaded and after that the modulebase
		/// will be getting a reference to this module
		/// Remember to determine the name of the loaded module to make the correct comparison with the reference you need
		/// </summary>
		/// <param name="requestedInterface"></param>
		/// <param name="module"></param>
		public abstract void IModuleLoaded(string requestedInterface, IModule module);

		/// <summary>
		/// Gets called when another module is unloaded,
		/// in almost all cases this method should be empty, except when the modulebase
		/// still needs a reference that perhaps can be gotten back if the unloaded module
		/// is loaded again.
		/// </summary>
		/// <param name="requestedInterface"></param>
		/// <param name="module"></param>
		public abstract void IModuleUnloaded(string requestedInterface, IModule module);

		/// <summary>
		/// Gets called when a ModuleBase is being forced to shutdown, when the framework is being shutdown
		/// the framework will only wait a short periode and then close down all programs without any notice,
		/// except when this method is called, this gives the module the chance of cleaning it's environment
		/// and close down properly!
		/// </summary>
		/// <param name="frameworkShutdown">Whether the framework is being shutdown, otherwise the module is being unloaded manually, although by the framework still</param>
		public abstract void ShutdownModule(bool frameworkShutdown);
		
		
		//declared the execution of this method in the baseclass, this to served a purpose on the
		//framework implemention, these are unique for the framework and the modules usage
		//are therefor totally uninteresting, 

		/// <summary>
		/// Returns the id/name of this module
		/// </summary>
		/// <returns>The module id/name</returns>
		public abstract string GetModuleId();

		/// <summary>
		/// Returns the name of the module in a relatively descriptive way
		/// </summary>
		/// <returns></returns>
		public abstract string GetModuleName();


		/// <summary>
		/// Returns the name of this modulebase
		/// </summary>
		/// <returns>The modulebase id/name</returns>
		public override string ToString()
		{
			// Menus and lists that show modules by ToString display the descriptive name here, not
			// the id.
			return this.GetModuleName();
		}


		//those two methods are used for complete clean shutdown of the module
		//the module must clear all memory and free allocated resources and so on
		//so the module can be garbage collected

		/// <summary>
		/// This method is called by the framework when the modulebase must initialize
		/// </summary>
		/// <param name="framework"></param>
		public void Initialize(IFramework framework)
		{
			// The framework calls these wrappers, so the running flag stays in step with the
			// abstract hooks whatever a derived class does.
			_moduleRunning=true;
			this.InitializeModule(framework);
		}

		/// <summary>
		/// This method is called by the framework when the modulebase must shutdown
		/// </summary>
		/// <param name="frameworkShutdown"></param>
		public void Shutdown(bool frameworkShutdown)
		{
			// If ShutdownModule throws, the module is already marked as not running.
			_moduleRunning=false;
			this.ShutdownModule(frameworkShutdown);
		}
	}
}
