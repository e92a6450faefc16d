/*
 * Describes one file in a module image and builds it from a file element. Parse needs a name and
 * otherwise fills only the optional fields whose values parse; the rest keep the defaults from
 * setDefaultValues. Descriptions are stored per language and change history as VersionItem
 * entries. Version and VersionCheckType are always set together, so the check type tells whether
 * Version holds a version number, an XML version number or an MD5 value.
 */
using System;
using System.Collections;

using Calnerix.Xml;
using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	public class File
	{
		private string _name;
		private Hashtable _description;
		private ArrayList _versionItems = new ArrayList();
		
		private FileType _type;
		private string _version;
		private FileVersionCheckType _versionCheckType;
		private bool _synchronize;
		private FilePostAutoUpdateAction _postAutoUpdateAction;
		
		public string Name
		{
			get
			{
				return _name;
			}
		}

		public FileType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
			}
		}

		public string Version
		{
			get
			{
				return _version;
			}
			set
			{
				_version = value;
			}
		}

		public FileVersionCheckType VersionCheckType
		{
			get
			{
				return _versionCheckType;
			}
			set
			{
				_versionCheckType = value;
			}
		}

		public bool Synchronize
		{
			get
			{
				return _synchronize;
			}
			set
			{
				_synchronize = value;
			}
		}

		public FilePostAutoUpdateAction PostAutoUpdateAction
		{
			get
			{
				return _postAutoUpdateAction;
			}
			set
			{
				_postAutoUpdateAction = value;
			}
		}

		public File(string name)
		{
			_name = name;
			_description = new Hashtable();
			setDefaultValues();
		}

		/// <summary>
		/// A null language falls back to english; a language with no entry returns null, not
		/// another language's text.
		/// </summary>
		public string GetDescription(string language)
		{
			if (language == null)
				language = "english";
			if (_description.ContainsKey(language))
				return (string)_description[language];
			return null;
		}

		/// <summary>
		/// A null value deletes that language's entry; a null language is ignored.
		/// </summary>
		public void SetDescription(string language, string value)
		{
			if (language != null)
			{
				if (value == null)
					_description.Remove(language);
				else
				{
					if (_description.ContainsKey(language))
						_description[language] = value;
					else
						_description.Add(language, value);
				}

			}
		}

		public VersionItem[] GetVersionItems()
		{
			return (VersionItem[])this._versionItems.ToArray(typeof(VersionItem));
		}

		/// <summary>
		/// Contains compares by Equals, which VersionItem does not override, so only the very same
		/// instance is refused as a duplicate.
		/// </summary>
		public bool AddVersionItem(VersionItem versionItem)
		{
			if (!this._versionItems.Contains(versionItem))
			{
				this._versionItems.Add(versionItem);
				return true;
			}

			return false;
		}


		public bool RemoveVersionItem(VersionItem versionItem)
		{
			if (this._versionItems.Contains(versionItem))
			{
				this._versionItems.Remove(versionItem);
				return true;
			}

			return false;
		}

		public static File Parse(Element baseElement)
		{
			if (baseElement.Name != "file")
				return null;

			File element;
			Element[] elements = baseElement["name"];
			if (elements.Length == 0)
				return null;
			element = new File(elements[0].Value);
			// Description elements without a non-empty language attribute are stored under
			// english, and a later one for the same language overwrites the earlier.
			foreach (Element description in baseElement["description"])
			{
				string language = "english";
				string[] attributes = description.getAttributes("language");
				if (attributes.Length > 0 && attributes[0].Length > 0)
					language = attributes[0];
				element.SetDescription(language, description.Value);
			}
			elements = baseElement["type"];
			if (elements.Length > 0)
			{
				// An unknown type name makes Enum.Parse throw and leaves Type at Unknown; matching
				// ignores case.
				try
				{
					element.Type = (FileType)Enum.Parse(typeof(FileType), elements[0].Value, true);
				}
				catch
				{;}
			}
										   
			elements = baseElement["version"];
			if (elements.Length > 0)
			{
				// Constructing a System.Version only validates the text: 1.2.3 passes, abc throws
				// and leaves Version unset.
				try 
				{ 
					new System.Version(elements[0].Value); 
					element.Version = elements[0].Value;
					element.VersionCheckType = FileVersionCheckType.VersionNumber;
				}
				catch
				{;}
			}

			// Version, xmlVersion and md5 are read in that order and each overwrites the last, so
			// a file with both version 1.2 and an md5 ends with the md5 text and the Md5 check
			// type.
			elements = baseElement["xmlVersion"];
			if (elements.Length > 0)
			{
				try
				{
					new System.Version(elements[0].Value);
					element.Version = elements[0].Value;
					element.VersionCheckType = FileVersionCheckType.XmlVersionNumber;
				}
				catch 
				{;}
			}

			elements = baseElement["md5"];
			if (elements.Length > 0)
			{
				try
				{
					element.Version = elements[0].Value;
					element.VersionCheckType = FileVersionCheckType.Md5;
				}
				catch
				{;}
			}

			// Synchronize defaults to true, but once this element exists only true or yes, in any
			// case, keep it true.
			elements = baseElement["synchronize"];
			if (elements.Length > 0)
			{
				element.Synchronize = false;
				if (elements[0].Value.ToLower().Equals("true") || elements[0].Value.ToLower().Equals("yes"))
					element.Synchronize = true;
			}

			elements = baseElement["changes"];
			if (elements.Length > 0)
			{
				foreach (Element vi in elements[0]["versionItem"])
				{
					VersionItem versionItem = VersionItem.Parse(vi);
					if (versionItem != null)
						element.AddVersionItem(versionItem);
				}
			}

			elements = baseElement["postAutoUpdateAction"];
			if (elements.Length > 0)
			{
				try
				{
					element.PostAutoUpdateAction = (FilePostAutoUpdateAction)Enum.Parse(typeof(FilePostAutoUpdateAction), elements[0].Value, true);
				}
				catch
				{;}
			}

			return element;
		}

		/// <summary>
		/// Called from the constructor, so Files built directly and through Parse start from the
		/// same defaults.
		/// </summary>
		private void setDefaultValues()
		{
			_type = FileType.Unknown;
			_version = null;
			_synchronize = true;
			_postAutoUpdateAction = FilePostAutoUpdateAction.None;
			_versionCheckType = FileVersionCheckType.None;
		}
	}
}
