/*
 * Holds a module's descriptive data: id, name, version, per-language descriptions, the modules it
 * requires or uses, and the image of files it contains. Parse builds it from a module element and
 * needs only an id; every other part is optional and is dropped without error when malformed.
 * GetFile searches the image tree depth-first for a file by name.
 */
using System;
using System.Collections;

using Calnerix.Xml;
using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	public class ModuleMetaData
	{
		/// <summary>
		/// Used for description lookups with a null language and for description elements without a
		/// language attribute.
		/// </summary>
		public const string DefaultLanguage = "english";

		private string _name = null;
		private string _id = null;
		private Version _version = null;
		private Hashtable _description;
		private ArrayList _requirements = new ArrayList();
		private ArrayList _uses = new ArrayList();
		private Image _image = null;

		public ModuleMetaData(string id)
		{
			_id = id;
			_description = new Hashtable();
		}

		/// <summary>
		/// Name of Module(TM)
		/// </summary>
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

		/// <summary>
		/// Id of Module
		/// </summary>
		public string Id
		{
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// Name of the version
		/// </summary>
		public Version Version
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

		public Image Image
		{
			get
			{
				return _image;
			}
			set
			{
				_image = value;
			}
		}

		/// <summary>
		/// Returns null for a language without a description; it does not fall back to
		/// DefaultLanguage when another language was asked for.
		/// </summary>
		public string GetDescription(string language)
		{
			if (language == null)
				language = DefaultLanguage;
			if (_description.ContainsKey(language))
				return (string)_description[language];
			return null;
		}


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

		public Requirement[] GetRequirements()
		{
			return (Requirement[])this._requirements.ToArray(typeof(Requirement));
		}

		/// <summary>
		/// Duplicates are judged by Equals, which Dependency does not override, so two Requirement
		/// objects with the same id and version are both kept.
		/// </summary>
		public bool AddRequirement(Requirement requirement)
		{
			if (!this._requirements.Contains(requirement))
			{
				this._requirements.Add(requirement);
				return true;
			}

			return false;
		}

		public bool RemoveRequirement(Requirement requirement)
		{
			if (this._requirements.Contains(requirement))
			{
				this._requirements.Remove(requirement);
				return true;
			}

			return false;
		}

		public Uses[] GetUses()
		{
			return (Uses[])this._uses.ToArray(typeof(Uses));
		}

		public bool AddUses(Uses uses)
		{
			if (!this._uses.Contains(uses))
			{
				this._uses.Add(uses);
				return true;
			}

			return false;
		}

		public bool RemoveUses(Uses uses)
		{
			if (this._uses.Contains(uses))
			{
				this._uses.Remove(uses);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns null when the module has no image.
		/// </summary>
		public File GetFile(string filename)
		{
			if (this._image != null)
				return getFile(this._image.RootDirectory, filename);
			return null;
		}

		/// <summary>
		/// A directory's own files are checked before its subdirectories, and the first match wins;
		/// if the root and a subdirectory both hold a.dll, the root's file is returned. Names
		/// compare exactly, case included.
		/// </summary>
		private File getFile(RootDirectory dir, string filename)
		{
			if (dir != null)
			{
				foreach (File file in dir.GetFiles())
				{
					if (file.Name == filename)
						return file;
				}

				foreach (Directory d in dir.GetDirectories())
				{
					File f = getFile(d, filename);
					if (f != null)
						return f;
				}

				return null;
			}

			return null;
		}

		public static ModuleMetaData Parse(Element baseElement)
		{
			if (baseElement.Name != "module")
				return null;

			Element[] elements = baseElement["id"];
			if (elements.Length == 0)
				return null;
			// Without an id the element yields null, since the id is fixed at construction.
			ModuleMetaData element = new ModuleMetaData(elements[0].Value);
			elements = baseElement["name"];
			if (elements.Length > 0)
				element.Name = elements[0].Value;
			foreach (Element description in baseElement["description"])
			{
				string language = DefaultLanguage;
				string[] attributes = description.getAttributes("language");
				if ((attributes.Length > 0) && (attributes[0].Length > 0))
					language = attributes[0];
				element.SetDescription(language, description.Value);
			}
			elements = baseElement["version"];
			if (elements.Length > 0)
			{
				// A malformed version such as 1 or abc throws and leaves Version null.
				try
				{
					element.Version = new Version(elements[0].Value);
				}
				catch
				{
					;
				}
			}

			// Only the first dependencies element is read; requires and uses entries that fail to
			// parse are skipped.
			elements = baseElement["dependencies"];
			if (elements.Length > 0)
			{
				foreach (Element req in elements[0]["requires"])
				{
					Requirement r = Requirement.Parse(req);
					if (r != null)
						element.AddRequirement(r);
				}

				foreach (Element use in elements[0]["uses"])
				{
					Uses uses = Uses.Parse(use);
					if (uses != null)
						element.AddUses(uses);
				}
			}

			// An invalid image leaves Image null, so GetFile then returns null for every name.
			elements = baseElement["image"];
			if (elements.Length > 0)
			{
				Image i = MetaData.Image.Parse(elements[0]);
				if (i != null)
					element.Image = i;
			}

			return element;

		}


	}
}
