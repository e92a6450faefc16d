/*
 * Holds the files and subdirectories at the top of a module image and is the base of Directory,
 * which adds a name. Parse reads the first contents element, adding each file and directory entry
 * that parses, and returns an empty root when contents is missing. Getters return new arrays, so
 * changing them leaves the stored lists untouched.
 */
using System;
using System.Xml;
using System.Collections;

using Calnerix.Xml;
using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	public class RootDirectory
	{
		private ArrayList _files = new ArrayList();
		private ArrayList _directories = new ArrayList();

		public RootDirectory()
		{;}

		#region Parsing
		public static RootDirectory Parse(Element baseElement)
		{
			if (baseElement.Name != "rootDirectory")
				return null;

			RootDirectory element = new RootDirectory();

			Element[] elements = baseElement["contents"];
			if (elements.Length == 0)
				return element;

			foreach (Element file in elements[0]["file"])
			{
				File f = File.Parse(file);
				if (f != null)
					element.AddFile(f);
			}

			foreach (Element dir in elements[0]["directory"])
			{
				Directory d = Directory.Parse(dir);
				if (d != null)
					element.AddDirectory(d);
			}

			return element;
		}
		#endregion

		#region File members

		public File[] GetFiles()
		{
			return (File[])this._files.ToArray(typeof(File));
		}

		/// <summary>
		/// Contains uses Equals, which File does not override, so two File objects with the same
		/// name are both added; only the same instance is refused.
		/// </summary>
		public bool AddFile(File file)
		{
			if (!this._files.Contains(file))
			{
				this._files.Add(file);
				return true;
			}

			return false;
		}

		public bool RemoveFile(File file)
		{
			if (this._files.Contains(file))
			{
				this._files.Remove(file);
				return true;
			}

			return false;
		}
		#endregion

		#region Directory members
		public Directory[] GetDirectories()
		{
			return (Directory[])this._directories.ToArray(typeof(Directory));
		}

		public bool AddDirectory(Directory directory)
		{
			if (!this._directories.Contains(directory))
			{
				this._directories.Add(directory);
				return true;
			}

			return false;
		}

		public bool RemoveDirectory(Directory directory)
		{
			if (this._directories.Contains(directory))
			{
				this._directories.Remove(directory);
				return true;
			}

			return false;
		}
		#endregion
	}
}
