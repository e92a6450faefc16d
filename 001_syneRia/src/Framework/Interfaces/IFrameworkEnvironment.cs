using System;
using System.IO;

namespace syneRia.Framework.Interfaces
{
	/// <summary>
	/// Represents a part of the normal access to the framework by a IModule implementing class that isn't of class system,
	/// the methods and properties that are defined all concerns the gathering and altering of information
	/// regarding the environment of the framework, such as current utilisation level.
	/// See the interface IModule for information about how this works.
	/// </summary>
	public interface IFrameworkEnvironment
	{
		/// <summary>
		/// Returns the current program directory of the framework,
		/// this can be used to find the location of where to save information on the disk
		/// </summary>
		/// <returns>Program directory in DirectoryInfo format</returns>
		DirectoryInfo GetProgramDirectory();

		/// <summary>
		/// Call this method at anytime when your module needs to access something on the framework base thread,
		/// adding a link to a static page, or changing tray icon menus are definately tasks that needs to be on the framework base thread.
		/// the method call returns after it's process has returned back to the calling thread, so it can be considered a synchron call
		/// </summary>
		/// <param name="method">The object containing information about the method</param>
		/// <param name="args">Arguments to the method</param>
		void InvokeOnBaseThread(Delegate method, object[] args);

		/// <summary>
		/// Sets to desired utilisation level, this is used when the module deems it is unnecesarry
		/// to use it's resources a certain way, such as using the 100% of the cpu power
		/// when the user is using the PC a lot
		/// </summary>
		/// <param name="module">Ths module asking for utilisation level change</param>
		/// <param name="level">Utilisation level</param>
		void RequestUtilisationLevel(IModule module, syneRia.Framework.Enums.UtilisationLevels level);

		/// <summary>
		/// Returns an enumerator string containing all options regarding the given key
		/// </summary>
		/// <param name="key">Key to query</param>
		/// <returns>Values assigned to the spcified arguments, from the shortcutfile normally</returns>
		string[] GetStartupArgument(string key);
	}
}
