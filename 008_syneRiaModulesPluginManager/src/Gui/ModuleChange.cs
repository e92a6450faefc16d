/*
 * Holds one module's change state; instances compare and hash by ModuleId alone and show
 * ModuleName as their text.
 */
using System;
using System.Windows.Forms;

namespace syneRia.Modules.PluginManager.Gui
{
	/// <summary>
	/// Summary description for ModuleChange.
	/// </summary>
	public class ModuleChange
	{
		public override string ToString()
		{
			return this.ModuleName;
		}

		/// <summary>
		/// Two changes with the same ModuleId are equal even if their Type or flags differ.
		/// </summary>
		public override bool Equals(object obj)
		{
			ModuleChange mc2 = obj as ModuleChange;
			return mc2 != null && this.ModuleId.Equals(mc2.ModuleId);
		}

		public override int GetHashCode()
		{
			return this.ModuleId.GetHashCode();
		}

		/*****
		 * Public member
		 *****/
		public string ModuleId = null;
		public string ModuleName = null;
		public bool WasLoaded = false;
		public bool RequiresUpdate = false;
		public ModuleChangeType Type = ModuleChangeType.None;
	}
}
