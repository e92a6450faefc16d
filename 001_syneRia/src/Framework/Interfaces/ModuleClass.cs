namespace syneRia.Framework.Interfaces
{
	/// <summary>
	/// The class of a module, system modules are part of the framework itself,
	/// user modules are all others
	/// </summary>
	public enum ModuleClass
	{
		/// <summary>
		/// GetModuleClass in ModuleBase returns User unless it is overridden.
		/// </summary>
		System = 0,
		User = 1
	}
}
