/*
 * A dependency parsed from a uses element, read the same way as Requirement: an id and a valid
 * minimumVersion are both needed, otherwise Parse returns null, for example for minimumVersion
 * 2.x.
 */
using System;
using System.Xml;
using Calnerix.Xml;

using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	/// <summary>
	/// Summary description for Uses.
	/// </summary>
	public class Uses : Dependency
	{
		public Uses(string id, Version minimumVersion) : base(id, minimumVersion)
		{

		}

		public static Uses Parse(Element baseElement)
		{
			if (baseElement.Name != "uses")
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
				return new Uses(id, minimumVersion);
			} 
			catch
			{;}

			return null;
		}
	}
}
