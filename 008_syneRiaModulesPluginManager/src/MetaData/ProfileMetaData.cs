/*
 * Holds a profile's id, name and a default state per module, read from a profile element. Parse
 * requires an id; each defaultModuleState element maps its moduleId attribute to a
 * DefaultModuleState value. Lookups for modules the profile does not list return
 * DefaultModuleState.Unknown.
 */
using System;
using System.Collections;
using System.Xml;

using Calnerix.Xml;
using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	public class ProfileMetaData
	{
		private string _id;
		private string _name = null;
		private Hashtable _defaultModuleState;

		public ProfileMetaData(string id)
		{
			_id = id;
			_defaultModuleState = new Hashtable();
		}


		public string Id
		{
			get
			{
				return _id;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public DefaultModuleState GetDefaultModuleState(string moduleId)
		{
			if (this._defaultModuleState.ContainsKey(moduleId))
				return (DefaultModuleState)_defaultModuleState[moduleId];
			return DefaultModuleState.Unknown;
		}


		/// <summary>
		/// A state for a module that already has one replaces it, so when a profile lists a module
		/// twice the last element wins.
		/// </summary>
		public void AddDefaultModuleState(string moduleId, DefaultModuleState defaultModuleState)
		{
			if (this._defaultModuleState.ContainsKey(moduleId))
				_defaultModuleState[moduleId] = defaultModuleState;
			else
				_defaultModuleState.Add(moduleId, defaultModuleState);
		}

		public void RemoveDefaultModuleState(string moduleId)
		{
			_defaultModuleState.Remove(moduleId);
		}

		public static ProfileMetaData Parse(Element baseElement)
		{
			if (baseElement.Name != "profile")
				return null;

			ProfileMetaData element;
			Element[] elements = baseElement["id"];
			if (elements.Length == 0)
				return null;
			element = new ProfileMetaData(elements[0].Value);
			elements = baseElement["name"];
			if (elements.Length > 0)
				element.Name = elements[0].Value;

			foreach (Element moduleState in baseElement["defaultModuleState"])
			{
				// Entries without a moduleId, or whose text is not a DefaultModuleState name (case
				// ignored), are skipped.
				string[] attributes = moduleState.getAttributes("moduleId");
				if (attributes != null && attributes.Length > 0 && attributes[0].Length > 0)
				{
					try
					{
						DefaultModuleState dms = (DefaultModuleState)Enum.Parse(typeof(DefaultModuleState), moduleState.Value, true);
						element.AddDefaultModuleState(attributes[0], dms);
					}
					catch 
					{;}
				}
			}			

			return element;

		}
	}
}
