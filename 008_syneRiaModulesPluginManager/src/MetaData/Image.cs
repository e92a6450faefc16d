/*
 * Pairs a module's download location with its parsed root directory tree, built from an image
 * element. Parse returns null unless both a location and a valid rootDirectory are present.
 */
using System.Xml;
using Calnerix.Xml;

using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	public class Image
	{
		private string _locationUrl;
		private RootDirectory _rootDirectory;

		/// <summary>
		/// Url for downloading the module
		/// </summary>
		public string LocationUrl
		{
			get
			{
				return _locationUrl;
			}
		}

		/// <summary>
		/// Images RootDirectory
		/// </summary>
		public RootDirectory RootDirectory
		{
			get { return _rootDirectory; }
		}

		public Image(string locationUrl, RootDirectory rootDirectory)
		{
			_locationUrl = locationUrl;
			_rootDirectory = rootDirectory;
		}

		public static Image Parse(Element baseElement)
		{
			if (baseElement.Name != "image")
				return null;

			Element[] elements = baseElement["location"];
			if (elements.Length == 0)
				return null;
			string locationUrl = elements[0].Value;

			elements = baseElement["rootDirectory"];
			if (elements.Length == 0)
				return null;

			// A rootDirectory element that RootDirectory.Parse rejects makes the whole image fail,
			// not just lack files.
			RootDirectory rootDirectory = MetaData.RootDirectory.Parse(elements[0]);
			if (rootDirectory == null)
				return null;

			return new Image(locationUrl, rootDirectory);
		}
	}
}
