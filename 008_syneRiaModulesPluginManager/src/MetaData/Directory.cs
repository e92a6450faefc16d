/*
 * Parses a named directory element into a Directory, recursing through nested directory entries
 * and storing files and subdirectories in the lists inherited from RootDirectory.
 */
using System.Xml;

using Calnerix.Xml;
using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	public class Directory : RootDirectory
	{
		private string _name;

		public string Name
		{
			get { return _name; }
		}

		public Directory(string name)
		{
			_name = name;
		}

		public static new Directory Parse(Element baseElement)
		{
			Element[] elements;
			string name;
			Directory dir;

			if (baseElement.Name != "directory")
				return null;

			elements = baseElement["name"];
			if (elements.Length == 0)
				return null;
			name = elements[0].Value;
		
			dir = new Directory(name);

			// A directory without contents is kept but empty; one without a name was already
			// rejected above.
			elements = baseElement["contents"];
			if (elements.Length == 0)
				return dir;

			foreach (Element file in elements[0]["file"])
			{
				File f = File.Parse(file);
				if (f != null)
					dir.AddFile(f);
			}

			// Child entries that fail to parse are skipped rather than failing the whole tree.
			foreach (Element dirEl in elements[0]["directory"])
			{
				Directory d = Directory.Parse(dirEl);
				if (d != null)
					dir.AddDirectory(d);
			}

			return dir;
		}
	}
}
