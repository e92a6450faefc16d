using System;
using syneRia.Framework.Interfaces;

namespace syneRia.Modules.HotKey
{
	/// <summary>
	/// An action to execute when a hotkey is pressed
	/// </summary>
	public class HotKeyAction
	{
		private Action _action;
		private string _id;
		private string _name;
		private string _description;
		private object _extra;
		private IModule _owner;


		/// <summary>
		/// Returns the action assigned to this hotkey action
		/// </summary>
		public Action Action
		{
			get
			{
				return _action;
			}
		}

		/// <summary>
		/// Returns the id of this hotkey action
		/// id is unique on every action regstered from the same owner,
		/// notice that an owner can register more than one action
		/// </summary>
		public string Id
		{
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// Returns the name of this hotkey action
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Returns the description of this hotkey action
		/// </summary>
		public string Description
		{
			get
			{
				return _description;
			}
		}

		/// <summary>
		/// Returns the extra object assigned to this action,
		/// see ctor
		/// </summary>
		public object Extra
		{
			get
			{
				return _extra;
			}
		}

		/// <summary>
		/// Returns the owner of this hotkey action
		/// </summary>
		public IModule Owner
		{
			get
			{
				return _owner;
			}
		}


		/// <summary>
		/// Creates a new instance of HotKeyAction
		/// </summary>
		/// <param name="id">The id of this action</param>
		/// <param name="name">The name of this action</param>
		/// <param name="description">The description of this action</param>
		/// <param name="action">The action to execute</param>
		/// <param name="extra">Extra object, may be null</param>
		/// <param name="owner">The owner of this hotkey</param>
		public HotKeyAction(string id, string name, string description, Action action, object extra, IModule owner)
		{
			_id = id;
			_name = name;
			_description = description;
			_action = action;
			_extra = extra;
			_owner = owner;
		}


		public override bool Equals(object obj)
		{
			// Two actions are equal when both id and owner match; name, description and delegate
			// are not compared. A non-HotKeyAction argument throws InvalidCastException, and null
			// throws.
			return _id.Equals(((HotKeyAction)obj)._id) && _owner.Equals(((HotKeyAction)obj)._owner);
		}

		public override int GetHashCode()
		{
			// Matches Equals by using only id and owner; both must be non-null.
			return _id.GetHashCode() + _owner.GetHashCode();
		}
	}
}
