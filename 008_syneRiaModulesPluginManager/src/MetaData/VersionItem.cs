/*
 * Describes one version in a file's change history: its version number, per-language comments,
 * per-language lists of change lines and whether synchronizing is forced. Parse builds it from a
 * versionItem element and returns null on any failure. Items order by version through CompareTo,
 * so a list of them can be sorted oldest first.
 */
using System;
using System.Collections;
using Calnerix.Xml;

using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	/// <summary>
	/// Summary description for VersionItem.
	/// </summary>
	public class VersionItem : IComparable
	{
		private Version _version;
		private Hashtable _comment;
		/// <summary>
		/// Maps language to an ArrayList of change strings; a language key exists only while its
		/// list has entries.
		/// </summary>
		private Hashtable _changes;
		private bool _forcedSynchronize;

		public Version Version
		{
			get 
			{
				return _version;
			}
		}

		public bool ForcedSynchronize
		{
			get
			{
				return _forcedSynchronize;
			}
			set
			{
				_forcedSynchronize = value;
			}
		}

		public VersionItem(Version version)
		{
			_version = version;
			_comment = null;
			_forcedSynchronize = false;
			_comment = new Hashtable();
			_changes = new Hashtable();
		}

		public string GetComment(string language)
		{
			if (language == null)
				language = "english";
			if (_comment.ContainsKey(language))
				return (string)_comment[language];
			return null;
		}

		public void SetComment(string language, string value)
		{
			if (language != null)
			{
				if (value == null)
					_comment.Remove(language);
				else
				{
					if (_comment.ContainsKey(language))
						_comment[language] = value;
					else
						_comment.Add(language, value);
				}

			}

		}

		/// <summary>
		/// A language with no changes gives an empty array rather than null, unlike GetComment.
		/// </summary>
		public string[] GetChanges(string language)
		{
			if (language == null)
				language = "english";
			if (_changes.ContainsKey(language))
				return (string[])((ArrayList)_changes[language]).ToArray(typeof(string));
			else
			{
				return new string[0];
			}
		}

		/// <summary>
		/// Changes accumulate with duplicates: adding the same english text twice stores it twice.
		/// </summary>
		public void AddChange(string language, string value)
		{
			if (language != null && value != null)
			{
				if (_changes.ContainsKey(language))
					((ArrayList)_changes[language]).Add(value);
				else
				{
					ArrayList list = new ArrayList();
					list.Add(value);
					_changes.Add(language, list);
				}
			}
		}

		/// <summary>
		/// Removes the first matching entry and drops the language key once its list is empty.
		/// </summary>
		public void RemoveChange(string language, string value)
		{
			if (language != null && value != null && _changes.ContainsKey(language))
			{
				ArrayList list = (ArrayList)_changes[language];
				list.Remove(value);
				if (list.Count == 0)
					_changes.Remove(language);
			}
		}


		public static VersionItem Parse(Element baseElement)
		{
			if (baseElement.Name != "versionItem")
				return null;

			VersionItem element;
			Element[] elements = baseElement["version"];
			if (elements.Length == 0)
				return null;
			// Everything below runs in one try, so any exception, such as a version of 1 or abc,
			// yields null instead of a partial item.
			try
			{
				element = new VersionItem(new Version(elements[0].Value));
				foreach (Element comment in baseElement["comment"])
				{
					string language = "english";
					string[] attributes = comment.getAttributes("language");
					if (attributes.Length > 0 && attributes[0].Length > 0)
						language = attributes[0];
					element.SetComment(language, comment.Value);
				}

				foreach (Element change in baseElement["change"])
				{
					string language = "english";
					string[] attributes = change.getAttributes("language");
					if (attributes.Length > 0 && attributes[0].Length > 0)
						language = attributes[0];
					element.AddChange(language, change.Value);

				}

				// ForcedSynchronize is true only for yes or true, case ignored.
				elements = baseElement["forcedSynchronize"];
				if (elements.Length > 0)
				{
					if (elements[0].Value.ToLower() == "yes" || elements[0].Value.ToLower() == "true")
						element.ForcedSynchronize = true;
					else
						element.ForcedSynchronize = false;
				}
				
				return element;
			}
			catch
			{
				return null;
			}
		}

		#region IComparable Members

		/// <summary>
		/// Compares by Version, so 1.2 sorts before 1.10 because the parts compare as numbers.
		/// </summary>
		public int CompareTo(object obj)
		{
			VersionItem versionItem2 = (VersionItem)obj;
			return this.Version.CompareTo(versionItem2.Version);
		}

		#endregion
	}
}
