using syneRia.Framework.Interfaces;

namespace syneRia.Modules.HotKey.Interfaces
{
	/// <summary>
	/// Represents the methods of IHotKey
	/// </summary>
	public interface IHotKey
	{
		/// <summary>
		/// When a module wishes to register a global hotkey this method is called
		/// the desired action is created with the new operator of the class HotKeyAction,
		/// please see HotKeyAction for more information about the parameters
		/// </summary>
		/// <param name="module">The module requesting this method</param>
		/// <param name="action">A specific hotkey action that is to be registered</param>
		void RegisterAction(IModule module, HotKeyAction action);


		/// <summary>
		/// Returns all hotkeyactions contained currently by a module,
		/// the enumarator contains HotKeyAction's
		/// </summary>
		/// <param name="module"></param>
		/// <returns></returns>
		System.Collections.IEnumerator GetRegisteredActions(IModule module);


		/// <summary>
		/// Requests for the given hotkey to be unregistered,
		/// this is not neccesary if the module is being shutdown,
		/// since the HotKey module will then unregister all automaticly
		/// </summary>
		/// <param name="module">The module requesting this method</param>
		/// <param name="action">A specific hotkey action that is to be unregistered</param>
		void UnregisterAction(IModule module, HotKeyAction action);


		/// <summary>
		/// Request to unregister all hotkeyactions on a given module
		/// </summary>
		/// <param name="module"></param>
		void UnregisterActions(IModule module);
	}
}
