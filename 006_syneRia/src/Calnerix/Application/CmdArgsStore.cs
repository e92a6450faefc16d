/*
 * Parses command-line tokens of the form "-key=value" into a table that maps each key to a list of
 * its values, in arrival order. ParseArguments registers every key even when it has no value, so
 * ArgumentExists can test bare flags, while the getters read those lists.
 */
using System;
using System.Collections;

namespace Calnerix.Application
{
	public class CmdArgsStore
	{
		private Hashtable	_arguments;
		
		public CmdArgsStore()
		{
			_arguments = new Hashtable();
		}

		/// <summary>
		/// Example: "-a=1", "-a=2", "-b" gives a → [1, 2] and b → []. Tokens with no key, such as
		/// "=x" or "-", are skipped.
		/// </summary>
		public void ParseArguments(string[] args)
		{
			foreach (string arg in args)
			{
				string key			= getKey(arg);
				string value		= getValue(arg);
				if (key != null)
				{
					ArrayList values = createArgumentValues(key);
					if (value != null && value != "")
					{
						values.Add(value);
					}
				}
			}
		}
		public bool ArgumentExists(string key)
		{
			return getArgumentValues(key) != null;
		}
		public string GetArgumentValue(string key)
		{
			ArrayList values = getArgumentValues(key);
			if (values != null && values.Count > 0)
			{
				return (string) values[0];
			}
			else
				return null;
		}
		public string[] GetArgumentValues(string key)
		{
			ArrayList values = getArgumentValues(key);
			if (values != null)
			{
				return (string[]) values.ToArray(typeof(string));
			}
			else
				return null;
		}
		public string[] GetArgumentKeys()
		{
			ArrayList keys = new ArrayList(_arguments.Keys);
			return (string[]) keys.ToArray(typeof(string));
		}

		private string getKey(string arg)
		{
			if (arg.Length > 0 && arg[0] == '-')
				arg = arg.Substring(1);

			int valueIndex = arg.IndexOf("=");
			if (valueIndex != -1)
				arg = arg.Substring(0, valueIndex);

			if (arg.Length > 0)
				return arg;
			else
				return null;
		}
		/// <summary>
		/// Splits at the first '=', so "k=a=b" yields "a=b".
		/// </summary>
		private string getValue(string arg)
		{
			int valueIndex = arg.IndexOf("=");
			if (valueIndex == -1)
				return null;

			if (arg.Length == valueIndex + 1)
				return "";

			return arg.Substring(valueIndex + 1);
		}

		private ArrayList createArgumentValues(string key)
		{
			if (_arguments.Contains(key))
				return (ArrayList) _arguments[key];
			
			ArrayList values = new ArrayList();
			_arguments.Add(key, values);
			return values;
		}
		/// <summary>
		/// The Hashtable indexer yields null for an unknown key, and the public lookups pass that
		/// null on.
		/// </summary>
		private ArrayList getArgumentValues(string key)
		{
			return (ArrayList) _arguments[key];
		}
	}
}
