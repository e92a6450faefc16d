using System;
using syneRia.Framework.Interfaces;

namespace syneRia.Modules.Systray
{
	/// <summary>
	/// The position of a module's entry in the tray menu.
	/// </summary>
	public class ModuleMenuItemOrder
	{
		private IModule _module;
		private int _position;

		public IModule Module
		{
			get
			{
				return _module;
			}
		}

		public int Position
		{
			get
			{
				return _position;
			}
			set
			{
				_position = value;
			}
		}

		public ModuleMenuItemOrder(IModule module, int position)
		{
			_module = module;
			_position = position;
		}
	}
}
