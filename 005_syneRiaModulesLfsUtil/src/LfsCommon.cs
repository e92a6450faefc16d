/*
 * Static helpers: a non-null, non-empty check for user names, and removal of caret-digit color
 * codes from text.
 */
using System;
using System.Text.RegularExpressions;

namespace syneRia.Modules.LfsUtil
{
	public class LfsCommon
	{
		public static bool IsUsernameValid(string username)
		{
			return (username != null && username.Length > 0);
		}

		public static string stripColorCodes(string value)
		{
			// Matches a caret followed by one digit, e.g. '^1Fast^7 Car' becomes 'Fast Car'.
			Regex reg = new Regex(@"\^[0-9]");
			MatchCollection matches = reg.Matches(value);
			foreach (Match match in matches)
			{
				value = value.Replace(match.Value, "");
			}
			return value;
		}
	}
}
