using System;
using System.Xml;

using Calnerix.Xml;
using Element = Calnerix.Xml.XmlObject.XmlBaseElement;

namespace syneRia.Modules.PluginManager.MetaData
{
	/// <summary>
	/// Base of Requirement and Uses: the id of another module and the lowest version accepted. Both
	/// are set only by the constructor.
	/// </summary>
	public class Dependency
	{
		// Contains id property
		private string _id;
		// Contains the minimum version
		private Version _minimumVersion;
		
		/// <summary>
		/// Returns Id of required module
		/// </summary>
		public string Id
		{
			get
			{
				return this._id;
			}
		}

		/// <summary>
		/// Returns MinimumVersion
		/// </summary>
		public Version MinimumVersion
		{
			get
			{
				return this._minimumVersion;
			}
		}

		/// <summary>
		/// Create a new instance of the Dependency class
		/// </summary>
		/// <param name="id">Module id this dependency is connected to</param>
		/// <param name="minimumVersion">Minimum module version</param>
		public Dependency(string id, Version minimumVersion)
		{
			this._id = id;
			this._minimumVersion = minimumVersion;
		}
	}
}
