/*
 * Holds the fixed strings and the version number that the module uses. They identify the module,
 * name its stored settings and their options, tag its hot-key actions, and build requests to the
 * stats web service. Every member is a public static field with no logic, so these values only
 * mean something to the code that writes and reads settings, hot keys and requests under them.
 */
using System;

namespace syneRia.Modules.LfsUtil
{
	public class Constants
	{
		public static string ModuleId = "lfsUtilModule";
		public static string ModuleName = "Lfs utilities";
		public static string ModuleDescription = "Various LFS utilities";
		// Version. Only major.minor
		public static double ModuleVersion = 1.0;

		/// <summary>
		/// Setting key for buddies. It stands alone, with no option names of its own in this class.
		/// </summary>
		public static string SettingBuddy = "buddy";

		/// <summary>
		/// Setting key for the periodic data refresh. No option names are defined for it here.
		/// </summary>
		public static string SettingPeriodicDataRefresh = "periodicDataRefresh";
		
		/// <summary>
		/// Key of one server-list filter entry. The SettingOption constants that follow are the
		/// option names inside such an entry, one for each field a server can be filtered on.
		/// </summary>
		public static string SettingServerListFilterItem = "serverListFilterItem";
		public static string SettingOptionServerListFilterName = "name";
		/// <summary>
		/// The three server-type options are separate flags, so a filter can pick any combination
		/// of them.
		/// </summary>
		public static string SettingOptionServerListFilterServerTypeS1Old = "serverTypeS1Old";
		public static string SettingOptionServerListFilterServerTypeS1New = "serverTypeS1New";
		public static string SettingOptionServerListFilterServerTypeS2 = "serverTypeS2";
		public static string SettingOptionServerListFilterTrack = "track";
		public static string SettingOptionServerListFilterTrackConfiguration = "trackConfiguration";
		public static string SettingOptionServerListFilterTrackDirection = "trackDirection";
		/// <summary>
		/// Player-count and length options hold thresholds; the rule options that follow are
		/// per-rule choices.
		/// </summary>
		public static string SettingOptionServerListFilterMinimumAmountJoined = "minimumAmountJoined";
		public static string SettingOptionServerListFilterMinimumAmountAllowed = "minimumAmountAllowed";
		public static string SettingOptionServerListFilterFilterFullServers = "filterFullServers";
		public static string SettingOptionServerListFilterMinimumQualifyLength = "minimumQualifyLength";
		public static string SettingOptionServerListFilterMinimumRaceLengthLaps = "minimumRaceLengthLaps";
		public static string SettingOptionServerListFilterMinimumRaceLengthHours = "minimumRaceLengthHours";
		public static string SettingOptionServerListFilterRuleCanSelect = "ruleCanSelect";
		public static string SettingOptionServerListFilterRuleCanVote = "ruleCanVote";
		public static string SettingOptionServerListFilterRuleMidRaceJoin = "ruleMidRaceJoin";
		public static string SettingOptionServerListFilterRuleModified = "ruleModified";
		public static string SettingOptionServerListFilterRuleMustPit = "ruleMustPit";
		public static string SettingOptionServerListFilterRulePrivate = "rulePrivate";
		public static string SettingOptionServerListFilterRuleQualify = "ruleQualify";
		/// <summary>
		/// Car options follow one pattern: 'car' followed by the three-letter car code in upper
		/// case.
		/// </summary>
		public static string SettingOptionServerListFilterCarXFG = "carXFG";
		public static string SettingOptionServerListFilterCarXRG = "carXRG";
		public static string SettingOptionServerListFilterCarXRT = "carXRT";
		public static string SettingOptionServerListFilterCarRB4 = "carRB4";
		public static string SettingOptionServerListFilterCarFXO = "carFXO";
		public static string SettingOptionServerListFilterCarLX4 = "carLX4";
		public static string SettingOptionServerListFilterCarLX6 = "carLX6";
		public static string SettingOptionServerListFilterCarMRT = "carMRT";
		public static string SettingOptionServerListFilterCarUF1 = "carUF1";
		public static string SettingOptionServerListFilterCarRAC = "carRAC";
		public static string SettingOptionServerListFilterCarFZ5 = "carFZ5";
		public static string SettingOptionServerListFilterCarFOX = "carFOX";
		public static string SettingOptionServerListFilterCarXFR = "carXFR";
		public static string SettingOptionServerListFilterCarUFR = "carUFR";
		public static string SettingOptionServerListFilterCarFO8 = "carFO8";
		public static string SettingOptionServerListFilterCarFXR = "carFXR";
		public static string SettingOptionServerListFilterCarXRR = "carXRR";
		public static string SettingOptionServerListFilterCarFZR = "carFZR";

		/// <summary>
		/// Key of the buddy notice setting, with one option for buddies coming online and one for
		/// going offline.
		/// </summary>
		public static string SettingShowBuddyNotice = "showBuddyNotice";
		public static string SettingShowBuddyNoticeOnline = "online";
		public static string SettingShowBuddyNoticeOffline = "offline";

		/// <summary>
		/// Identifiers for hot-key actions. The string values, not the field names, are what
		/// identify each action.
		/// </summary>
		public static string HotKeyActionIdShowBuddiesForm = "showBuddiesForm";
		public static string HotKeyActionIdShowServersForm = "showServersForm";
		public static string HotKeyActionIdRefresh = "refresh";

		public static string StatsUrl = "http://www.lfsworld.net/pubstat/get_stat2.php";
		/// <summary>
		/// Start argument that replaces StatsUrl, e.g. -lfsUtil_statsUrl=http://127.0.0.1:8080/get_stat2.php
		/// </summary>
		public static string CmdArgStatsUrl = "lfsUtil_statsUrl";
		/// <summary>
		/// Query parameter names and values for StatsUrl: 'action' takes 'hosts' or 'pst', and
		/// 'racer' names the player for a player lookup.
		/// </summary>
		public static string StatsUrlKeyAction = "action";
		public static string StatsUrlActionValueHosts = "hosts";
		public static string StatsUrlActionValuePlayerInfo = "pst";
		public static string StatsUrlKeyRacer = "racer";
		/// <summary>
		/// Profile page template. Its double-braced name placeholder has to be replaced by a racer
		/// name before the address is usable.
		/// </summary>
		public static string StatsUrlLfsWorld = "http://www.lfsworld.com/?win=stats&racer={{name}}";
	}
}
