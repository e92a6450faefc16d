/*
 * A dependency parsed from a requires element; Parse returns null unless both an id and a
 * minimumVersion that System.Version accepts are present, so 1.0 passes but 1 fails.
 */
using System;
using System.Xml;
using Calnerix.Xml;

using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	public class Requirement : Dependency
	{
		public Requirement(string id, Version minimumVersion) : base(id, minimumVersion)
		{

		}

		public static Requirement Parse(Element baseElement)
		{
			if (baseElement.Name != "requires")
				return null;

			Element[] elements = baseElement["id"];
			if (elements.Length == 0)
				return null;
			string id = elements[0].Value;
			elements = baseElement["minimumVersion"];
			if (elements.Length == 0)
				return null;
			try 
			{
				Version minimumVersion = new Version(elements[0].Value);
				return new Requirement(id, minimumVersion);
			} 
			catch
			{;}

			return null;
		}
	}
}
