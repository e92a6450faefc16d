using System;

namespace syneRia.Modules.PowerManagement
{
	/// <summary>
	/// A scheme as enumerated by PowrProf; the index identifies it for activation and settings.
	/// </summary>
	public class PowerScheme
	{
		private uint _index;
		private string _name;
		private string _description;

		public uint Index
		{
			get{return _index;}
		}

		public string Name
		{
			get{return _name;}
		}

		public string Description
		{
			get{return _description;}
		}

		public PowerScheme(uint index, string name, string description)
		{
			_index = index;
			_name = name;
			_description = description;
		}

		public override string ToString()
		{
			return _name;
		}

		public override bool Equals(object obj)
		{
			// Equality uses the index only; null or a non-PowerScheme argument is not equal.
			PowerScheme pS = obj as PowerScheme;
			return pS != null && _index.Equals(pS._index);
		}

		public override int GetHashCode()
		{
			// The hash uses the index only, as Equals does, so equal schemes hash alike.
			return _index.GetHashCode();
		}
	}
}
