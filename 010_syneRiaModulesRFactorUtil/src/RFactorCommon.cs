/*
 * Static helpers: a null-or-empty check for user names, and removal of every caret followed by one
 * digit, so "^1Fast^7Car" becomes "FastCar".
 */
using System;
using System.Text.RegularExpressions;
namespace syneRia.Modules.RFactorUtil
{
	public class RFactorCommon
	{
		public static bool IsUsernameValid(string username)
		{			
			return (username!=null && username.Length!=0);
		}
		public static string stripColorCodes(string value)
		{

			Regex re=new Regex("\\^[0-9]");		
	
			MatchCollection matches=re.Matches(value);
			
			foreach(Match match in matches)
			{
				value=value.Replace(match.Value,"");
			}
			return value;
		}
	}
}
