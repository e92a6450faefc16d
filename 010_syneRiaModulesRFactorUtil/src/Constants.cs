/*
 * Holds the module's identity, the string keys for its settings and hot-key actions, and the match
 * host with two port numbers, all as public static fields. The fields are neither const nor
 * readonly, so any code can reassign them at run time and later readers see the new value. Nothing
 * here computes anything; a value matters only where other code reads it through these fields.
 */
using syneRia;
using syneRia.Modules.RFactorUtil.Networking;

namespace syneRia.Modules.RFactorUtil
{
	public class Constants
	{	
		/// <summary>
		/// Module identity values; code that compares against one of these strings stops matching
		/// if the string is changed.
		/// </summary>
		public static string ModuleId="rFactorUtilModule";
		public static string ModuleName="rFactor utilities";
		public static string ModuleDescription="Various rFactor utilities";
		/// <summary>
		/// A double, so version 1 is held as 1.0 and a fractional version such as 1.5 fits without
		/// changing the type.
		/// </summary>
		public static double ModuleVersion=1;

		/// <summary>
		/// Setting keys; each value in this class is a different string, so no two fields can be
		/// confused by value.
		/// </summary>
		public static string SettingBuddy="buddy";
		public static string SettingPeriodicDataRefresh="periodicDataRefresh";
		public static string SettingServerListFilterActive="activeServerListFilter";
		public static string SettingServerListFilter="serverListFilter";
		/// <summary>
		/// A short, generic value, compared only as the string "name".
		/// </summary>
		public static string SettingServerListFilterName="name";
		public static string SettingServerListFilterItem="serverListFilterItem";
		/// <summary>
		/// The option keys below share the SettingOptionServerListFilter prefix in their field
		/// names, but their values carry no such prefix.
		/// </summary>
		public static string SettingOptionServerListFilterGameName="gameName";
		public static string SettingOptionServerListFilterFilterTracks="filterTracks";
		public static string SettingOptionServerListFilterFilterTrackByDefault="filterTrackByDefault";
		public static string SettingOptionServerListFilterDoFilterTrack="doFilterTrack";
		public static string SettingOptionServerListFilterDontFilterTrack="dontFilterTrack";
		/// <summary>
		/// The value is the singular "filterMod", unlike "filterTracks" above, so a key built from
		/// the field name would not match; read this field instead.
		/// </summary>
		public static string SettingOptionServerListFilterFilterMods="filterMod";
		public static string SettingOptionServerListFilterFilterModsByDefault="filterModByDefault";
		public static string SettingOptionServerListFilterDoFilterMod="doFilterMod";
		public static string SettingOptionServerListFilterDontFilterMod="dontFilterMod";
		public static string SettingOptionServerListFilterFilterCarClass="filterCarClass";
		public static string SettingOptionServerListFilterFilterCarClassByDefault="filterCarClassByDefault";
		public static string SettingOptionServerListFilterDoFilterCarClass="doFilterCarClass";
		public static string SettingOptionServerListFilterDontFilterCarClass="dontFilterCarClass";
		public static string SettingOptionServerListFilterMinimumAmountOfPlayers="minimumAmountOfPlayers";
		public static string SettingOptionServerListFilterMinimumMaximumAmountOfPlayers="minimumMaximumAmountOfPlayers";
		public static string SettingOptionServerListFilterFilterFullServers="filterFullServers";
		public static string SettingOptionServerListFilterPrivate="private";
		public static string SettingOptionServerListFilterRacecast="racecast";
		public static string SettingOptionServerListFilterInvulnerability="invulnerability";
		public static string SettingOptionServerListFilterAutoClutch="autoClutch";
		public static string SettingOptionServerListFilterAutoShift="autoShift";
		public static string SettingOptionServerListFilterStabilityControl="stabilityControl";
		public static string SettingOptionServerListFilterAntiLockBraking="antiLockBraking";
		public static string SettingOptionServerListFilterTractionControl="tractionControl";
		public static string SettingOptionServerListFilterSteeringHelp="steeringHelp";
		public static string SettingOptionServerListFilterOppositeLock="oppositeLock";
		public static string SettingOptionServerListFilterBrakingHelp="brakingHelp";
		public static string SettingOptionServerListFilterSpinRecovery="spinRecovery";
		public static string SettingOptionServerListFilterAutoPitstop="autoPitstop";
		public static string SettingShowBuddyNotice="showBuddyNotice";
		/// <summary>
		/// The values "online" and "offline" are paired with SettingShowBuddyNotice by name only;
		/// nothing here links them.
		/// </summary>
		public static string SettingShowBuddyNoticeOnline="online";
		public static string SettingShowBuddyNoticeOffline="offline";
		public static string SettingFavorite="favorite";
		public static string SettingJoinByIpIp="joinByIpIp";
		public static string SettingJoinByIpPort="joinByIpPort";		
		/// <summary>
		/// Hot-key action ids; "joinByIp" differs from the setting keys "joinByIpIp" and
		/// "joinByIpPort", so these ids and the setting keys do not collide.
		/// </summary>
		public static string HotKeyActionIdShowBuddiesForm="showBuddiesForm";
		public static string HotKeyActionIdShowServersForm="showServersForm";
		public static string HotKeyActionIdShowFavoritesForm="showFavoritesForm";
		public static string HotKeyActionIdJoinByIp="joinByIp";
		public static string HotKeyActionIdRefresh="refresh";
		/// <summary>
		/// A bare host name with no scheme or path.
		/// </summary>
		public static string MatchUrl="match.rfactor.net";
		/// <summary>
		/// Two distinct port numbers, both paired with the same host in MatchUrl.
		/// </summary>
		public static int MatchServersQueryPort=34385;
		public static int MatchBuddyQueryPort=34382;
		/// <summary>
		/// Start argument naming the match server host, e.g. -rFactorUtil_matchUrl=127.0.0.1 (replaces MatchUrl).
		/// </summary>
		public static string CmdArgMatchUrl="rFactorUtil_matchUrl";

	}
}
