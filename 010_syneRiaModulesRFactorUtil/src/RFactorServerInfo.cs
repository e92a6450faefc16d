/*
 * RFactorServerInfo.cs:
 *
 * this class contains info about an rfactor server, it is used by the rfactor class
 */
using System;
using System.Collections;
using System.Net;
using System.Text;

namespace syneRia.Modules.RFactorUtil {
				/// <summary>
				/// Holds the live description of one game server, fixed by IP, port and query port
				/// at construction, plus settable details such as names, player counts, session,
				/// car filter classes and ping data. Each settable property raises its own private
				/// change event only when the new value differs, and outside code subscribes
				/// through paired Set…/Remove…EventHandler methods instead of event syntax.
				/// ObjectObsolete combines the Online flag with whether fifteen of those events
				/// still have subscribers. ObjectObsoleteChanged, the only public event, fires when
				/// the server goes offline or a handler is removed, in each case only while that
				/// condition holds.
				/// </summary>
				public class RFactorServerInfo {
								#region game name property
								private string _gameName;

								/// <summary>
								/// Public so an owner can learn when this object is offline and has
								/// lost the listed subscribers; raised by the Online setter and by
								/// every Remove…EventHandler method, not by the constructor.
								/// </summary>
								public event EventHandler ObjectObsoleteChanged;

								/// <summary>
								/// The per-property events are private; handlers get in and out
								/// only through the Set…/Remove…EventHandler methods below, which
								/// lets each removal run the obsolescence check.
								/// </summary>
								private event EventHandler gameNameChanged;

								public string GameName {
												get {
																return _gameName;
												}
												set {
																// Comparing before storing means subscribers hear
																// only of a real change; strings compare by value
																// here, so assigning the same name twice raises
																// nothing.
																if (_gameName != value) {
																				_gameName = value;
																				onGameNameChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region ip property
								/// <summary>
								/// IP, port and query port have getters only; their values are
								/// fixed once the constructor's range checks pass.
								/// </summary>
								private IPAddress _ip;

								public IPAddress Ip {
												get {
																return _ip;
												}
								}
								#endregion

								#region port property
								private int _port;

								public int Port {
												get {
																return _port;
												}
								}
								#endregion

								#region query port property
								private int _queryPort;

								public int QueryPort {
												get {
																return _queryPort;
												}
								}
								#endregion

								#region mod name property
								private string _modName;

								private event EventHandler modNameChanged;

								public string ModName {
												get {
																return _modName;
												}
												set {
																if (_modName != value) {
																				_modName = value;
																				onModNameChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region track name property
								private string _trackName;

								private event EventHandler trackNameChanged;

								public string TrackName {
												get {
																return _trackName;
												}
												set {
																if (_trackName != value) {
																				_trackName = value;
																				onTrackNameChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region number of players property
								private int _numberOfPlayers;

								private event EventHandler numberOfPlayersChanged;

								public int NumberOfPlayers {
												get {
																return _numberOfPlayers;
												}
												set {
																if (_numberOfPlayers != value) {
																				_numberOfPlayers = value;
																				onNumberOfPlayersChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region number of ai property
								private int _numberOfAi;

								private event EventHandler numberOfAiChanged;

								public int NumberOfAi {
												get {
																return _numberOfAi;
												}
												set {
																if (_numberOfAi != value) {
																				_numberOfAi = value;
																				onNumberOfAiChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region maximum number of players property
								private int _maximumNumberOfPlayers;

								private event EventHandler maximumNumberOfPlayersChanged;

								public int MaximumNumberOfPlayers {
												get {
																return _maximumNumberOfPlayers;
												}
												set {
																if (_maximumNumberOfPlayers != value) {
																				_maximumNumberOfPlayers = value;
																				onMaximumNumberOfPlayersChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region passworded property
								private bool _passworded;

								private event EventHandler passwordedChanged;

								public bool Passworded {
												get {
																return _passworded;
												}
												set {
																if (_passworded != value) {
																				_passworded = value;
																				onPasswordedChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region dedicated property
								private bool _dedicated;

								private event EventHandler dedicatedChanged;

								public bool Dedicated {
												get {
																return _dedicated;
												}
												set {
																if (_dedicated != value) {
																				_dedicated = value;
																				onDedicatedChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region racecast property
								private bool _racecast;

								private event EventHandler racecastChanged;

								public bool Racecast {
												get {
																return _racecast;
												}
												set {
																if (_racecast != value) {
																				_racecast = value;
																				onRacecastChanged(new EventArgs());
																}
												}
								}
								#endregion

								/// <summary>
								/// Unlike the other events, this one has no backing property here;
								/// it is raised through onBuddiesChanged and still counts in the
								/// ObjectObsolete test.
								/// </summary>
								private event EventHandler buddiesChanged;

								#region time left property
								private int _timeLeft;

								private event EventHandler timeLeftChanged;

								public int TimeLeft {
												get {
																return _timeLeft;
												}
												set {
																if (_timeLeft != value) {
																				_timeLeft = value;
																				onTimeLeftChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region laps left property
								private int _lapsLeft;

								private event EventHandler lapsLeftChanged;

								public int LapsLeft {
												get {
																return _lapsLeft;
												}
												set {
																if (_lapsLeft != value) {
																				_lapsLeft = value;
																				onLapsLeftChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region session property
								private RFactorSession _session;

								private event EventHandler sessionChanged;

								public RFactorSession Session {
												get {
																return _session;
												}
												set {
																if (_session != value) {
																				_session = value;
																				onSessionChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region online propery
								private bool _online;

								private event EventHandler onlineChanged;

								public bool Online {
												get {
																return _online;
												}
												set {
																if (_online != value) {
																				_online = value;
																				onOnlineChanged(new EventArgs());

																				// ObjectObsolete is false while _online is true, so
																				// this fires only when Online has just become false
																				// and none of the fifteen checked events has a
																				// handler; e.g. setting Online = false on a server
																				// no one watches raises the online event and then
																				// ObjectObsoleteChanged.
																				if (ObjectObsolete)
																								onObjectObsoleteChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region last refresh property
								private DateTime _lastRefresh;

								private event EventHandler lastRefreshChanged;

								public DateTime LastRefresh {
												get {
																return _lastRefresh;
												}
												set {
																// Only assignments through this setter raise the
																// event; setDefaults writes the field directly with
																// DateTime.Now during construction.
																if (_lastRefresh != value) {
																				_lastRefresh = value;
																				onLastRefreshChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region carfilterclasses property
								/// <summary>
								/// Holds the classes as strings in the order given; it starts
								/// empty, is replaced as a whole by SetCarFilterClasses and is only
								/// handed out as a copy.
								/// </summary>
								private ArrayList _carFilterClasses;

								private event EventHandler carFilterClassesChanged;

								public string CarFilterClassesConcatenate {
												get {
																// The cache stays null until the first read or
																// SetCarFilterClasses call, so on a fresh object the
																// first access builds an empty string here.
																if (_carFilterClassesCache == null)
																				refreshCarFilterClassesCache();

																return _carFilterClassesCache;
												}
								}
								#endregion

								#region local ping info property
								private PingInfo _localPingInfo;

								private event EventHandler localPingInfoChanged;

								/// <summary>
								/// Returns the live PingInfo instance, so the statistics a caller
								/// holds keep changing as AddLocalPing is called.
								/// </summary>
								public PingInfo LocalPingInfo {
												get {
																return _localPingInfo;
												}
								}
								#endregion

								#region global ping property
								private int _globalPing;

								private event EventHandler globalPingChanged;

								public int GlobalPing {
												get {
																return _globalPing;
												}
												set {
																// Starts at 0, because setDefaults does not assign
																// it.
																if (_globalPing != value) {
																				_globalPing = value;
																				onGlobalPingChanged(new EventArgs());
																}
												}
								}
								#endregion

								#region aids property
								private RFactorAids _aids;

								private event EventHandler aidsChanged;

								public RFactorAids Aids {
												get {
																return _aids;
												}
												set {
																if (_aids != value) {
																				_aids = value;
																				onAidsChanged(new EventArgs());
																}
												}
								}
								#endregion

								/// <summary>
								/// Comma-joined text of _carFilterClasses; SetCarFilterClasses
								/// rebuilds it on every change, and CarFilterClassesConcatenate
								/// fills it on first read.
								/// </summary>
								private string _carFilterClassesCache = null;

								/// <summary>
								/// True when nothing keeps this object in use: the server is
								/// offline and no handler remains on any of the fifteen events
								/// tested below.
								/// </summary>
								public bool ObjectObsolete {
												get {
																// An online server is never obsolete, whatever its
																// subscribers.
																if( _online)
																				return false;

																// carFilterClassesChanged, onlineChanged,
																// lastRefreshChanged and aidsChanged are not part of
																// this test, so handlers on those alone do not stop
																// an offline object from counting as obsolete.
																if( gameNameChanged == null &&
																					modNameChanged == null &&
																					trackNameChanged == null &&
																					numberOfPlayersChanged == null &&
																					numberOfAiChanged == null &&
																					maximumNumberOfPlayersChanged == null &&
																					passwordedChanged == null &&
																					dedicatedChanged == null &&
																					racecastChanged == null &&
																					buddiesChanged == null &&
																					timeLeftChanged == null &&
																					lapsLeftChanged == null &&
																					sessionChanged == null &&
																					localPingInfoChanged == null &&
																					globalPingChanged == null
																	)
																				return true;

																return false;
												}
								}

								public RFactorServerInfo(IPAddress ip, int port, int queryPort) {
												// Both ports must lie in IPEndPoint.MinPort..MaxPort
												// (0 to 65535); e.g. port 70000 or a null ip skips
												// every assignment and throws.
												if( ip != null && port >= IPEndPoint.MinPort && port <= IPEndPoint.MaxPort && queryPort >= IPEndPoint.MinPort && queryPort <= IPEndPoint.MaxPort) {
																_ip = ip;
																_port = port;
																_queryPort = queryPort;

																// The list and PingInfo are created here, so the
																// later methods that use them can rely on their
																// existence.
																_carFilterClasses = new ArrayList();
																_localPingInfo = new PingInfo();

																// setDefaults writes fields directly, so
																// construction raises no change events; Online
																// starts true, which keeps a new object from being
																// obsolete.
																setDefaults();
												} else {
																throw new ArgumentException("Ip can't be null, and port in [0,65535].");
												}
								}

								public void SetCarFilterClasses(string[] carClasses) {
												bool changed = false;

												// carClasses must not be null, since its Length is
												// read here. Equal lengths lead to an
												// element-by-element ordinal comparison that stops
												// at the first difference; e.g. stored {"GT","F1"}
												// against {"GT","F3"} sets changed at index 1.
												if( _carFilterClasses.Count == carClasses.Length) {
																for( int x = 0; !changed && x != carClasses.Length; x++) {
																				if( !((string)_carFilterClasses[x]).Equals(carClasses[x]))
																								changed = true;
																}
												} else
																changed = true;

												// Identical contents leave the list and cache
												// untouched and raise no event.
												if( changed) {
																_carFilterClasses.Clear();
																// AddRange copies the elements, so later changes to
																// the caller's array do not reach the stored list.
																_carFilterClasses.AddRange(carClasses);

																// Rebuilt before the event is raised, so handlers
																// reading CarFilterClassesConcatenate already see
																// the new joined text.
																refreshCarFilterClassesCache();

																onCarFilterClassesChanged(new EventArgs());
												}
								}

								public string[] GetCarFilterClasses() {
												// ToArray builds a new string array, so callers may
												// change the result without affecting the stored
												// classes.
												return (string[])_carFilterClasses.ToArray(typeof(string));
								}

								public void AddLocalPing(int ping) {
												// Negative pings are discarded inside
												// PingInfo.AddPing, yet the change event below is
												// raised either way.
												_localPingInfo.AddPing(ping);

												onLocalPingInfoChanged(new EventArgs());
								}

								private void refreshCarFilterClassesCache() {
												// The capacity argument only sets the initial size;
												// the builder grows as needed.
												StringBuilder sb = new StringBuilder(_carFilterClasses.Count);

												int n = 0;
												foreach( string carClass in _carFilterClasses) {
																// The n counter keeps a comma off the front:
																// {"GT","F1"} becomes "GT,F1", a single class has no
																// comma, and an empty list yields an empty string.
																sb.Append((n++ == 0 ? "" : ",") + carClass);
												}

												_carFilterClassesCache = sb.ToString();
								}

								private void setDefaults() {
												// Placeholder text and -1 counts mark values that
												// have not been set yet; the session starts as
												// RFactorSession.Unknown.
												_gameName = "<not set>";
												_modName = "<not set>";
												_trackName = "<not set>";
												_numberOfPlayers = -1;
												_numberOfAi = -1;
												_maximumNumberOfPlayers = -1;
												_passworded = false;
												_dedicated = false;
												_racecast = false;
												_lapsLeft = -1;
												_timeLeft = -1;
												_session = RFactorSession.Unknown;
												// Starting online keeps ObjectObsolete false until
												// some caller sets Online to false.
												_online = true;
												_lastRefresh = DateTime.Now;
								}

								/// <summary>
								/// Each on… method invokes its event with this as sender and does
								/// nothing when no handler is attached.
								/// </summary>
								protected void onObjectObsoleteChanged(EventArgs e) {
												if( ObjectObsoleteChanged != null)
																ObjectObsoleteChanged(this, e);
								}

								protected void onGameNameChanged(EventArgs e) {
												if( gameNameChanged != null)
																gameNameChanged(this, e);
								}

								protected void onModNameChanged(EventArgs e) {
												if( modNameChanged != null)
																modNameChanged(this, e);
								}

								protected void onTrackNameChanged(EventArgs e) {
												if( trackNameChanged != null)
																trackNameChanged(this, e);
								}

								protected void onNumberOfPlayersChanged(EventArgs e) {
												if( numberOfPlayersChanged != null)
																numberOfPlayersChanged(this, e);
								}

								protected void onNumberOfAiChanged(EventArgs e) {
												if( numberOfAiChanged != null)
																numberOfAiChanged(this, e);
								}

								protected void onMaximumNumberOfPlayersChanged(EventArgs e) {
												if( maximumNumberOfPlayersChanged != null)
																maximumNumberOfPlayersChanged(this, e);
								}

								protected void onPasswordedChanged(EventArgs e) {
												if( passwordedChanged != null)
																passwordedChanged(this, e);
								}

								protected void onDedicatedChanged(EventArgs e) {
												if( dedicatedChanged != null)
																dedicatedChanged(this, e);
								}

								protected void onRacecastChanged(EventArgs e) {
												if( racecastChanged != null)
																racecastChanged(this, e);
								}

								protected void onTimeLeftChanged(EventArgs e) {
												if( timeLeftChanged != null)
																timeLeftChanged(this, e);
								}

								protected void onLapsLeftChanged(EventArgs e) {
												if( lapsLeftChanged != null)
																lapsLeftChanged(this, e);
								}

								protected void onSessionChanged(EventArgs e) {
												if( sessionChanged != null)
																sessionChanged(this, e);
								}

								protected void onBuddiesChanged(EventArgs e) {
												if( buddiesChanged != null)
																buddiesChanged(this, e);
								}

								protected void onCarFilterClassesChanged(EventArgs e) {
												if( carFilterClassesChanged != null)
																carFilterClassesChanged(this, e);
								}

								protected void onOnlineChanged(EventArgs e) {
												if( onlineChanged != null)
																onlineChanged(this, e);
								}

								protected void onLastRefreshChanged(EventArgs e) {
												if( lastRefreshChanged != null)
																lastRefreshChanged(this, e);
								}

								protected void onLocalPingInfoChanged(EventArgs e) {
												if( localPingInfoChanged != null)
																localPingInfoChanged(this, e);
								}

								protected void onGlobalPingChanged(EventArgs e) {
												if( globalPingChanged != null)
																globalPingChanged(this, e);
								}

								protected void onAidsChanged(EventArgs e) {
												if( aidsChanged != null)
																aidsChanged(this, e);
								}

								/// <summary>
								/// Set… methods ignore a null handler; adding the same handler
								/// twice makes it run twice, as usual for multicast delegates.
								/// </summary>
								public void SetGameNameChangedEventHandler(EventHandler handler) {
												if( handler != null)
																gameNameChanged += handler;
								}

								public void RemoveGameNameChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																// Removing a handler that was never added changes
																// nothing, but the check below still runs. It raises
																// ObjectObsoleteChanged each time the object is
																// obsolete after a removal, so several removals
																// while offline can raise it several times.
																gameNameChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetModNameChangedEventHandler(EventHandler handler) {
												if( handler != null)
																modNameChanged += handler;
								}

								public void RemoveModNameChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																modNameChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetTrackNameChangedEventHandler(EventHandler handler) {
												if( handler != null)
																trackNameChanged += handler;
								}

								public void RemoveTrackNameChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																trackNameChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetNumberOfPlayersChangedEventHandler(EventHandler handler) {
												if( handler != null)
																numberOfPlayersChanged += handler;
								}

								public void RemoveNumberOfPlayersChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																numberOfPlayersChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetNumberOfAiChangedEventHandler(EventHandler handler) {
												if( handler != null)
																numberOfAiChanged += handler;
								}

								public void RemoveNumberOfAiChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																numberOfAiChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetMaximumNumberOfPlayersChangedEventHandler(EventHandler handler) {
												if( handler != null)
																maximumNumberOfPlayersChanged += handler;
								}

								public void RemoveMaximumNumberOfPlayersChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																maximumNumberOfPlayersChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetPasswordedChangedEventHandler(EventHandler handler) {
												if( handler != null)
																passwordedChanged += handler;
								}

								public void RemovePasswordedChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																passwordedChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetDedicatedChangedEventHandler(EventHandler handler) {
												if( handler != null)
																dedicatedChanged += handler;
								}

								public void RemoveDedicatedChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																dedicatedChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetRacecastChangedEventHandler(EventHandler handler) {
												if( handler != null)
																racecastChanged += handler;
								}

								public void RemoveRacecastChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																racecastChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetTimeLeftChangedEventHandler(EventHandler handler) {
												if( handler != null)
																timeLeftChanged += handler;
								}

								public void RemoveTimeLeftChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																timeLeftChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetLapsLeftChangedEventHandler(EventHandler handler) {
												if( handler != null)
																lapsLeftChanged += handler;
								}

								public void RemoveLapsLeftChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																lapsLeftChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetSessionChangedEventHandler(EventHandler handler) {
												if( handler != null)
																sessionChanged += handler;
								}

								public void RemoveSessionChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																sessionChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetCarFilterClassesChangedEventHandler(EventHandler handler) {
												if( handler != null)
																carFilterClassesChanged += handler;
								}

								public void RemoveCarFilterClassesChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																carFilterClassesChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetOnlineChangedEventHandler(EventHandler handler) {
												if( handler != null)
																onlineChanged += handler;
								}

								/// <summary>
								/// Removing this handler still runs the obsolescence check, though
								/// onlineChanged itself is not among the events ObjectObsolete
								/// tests.
								/// </summary>
								public void RemoveOnlineChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																onlineChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetLastRefreshChangedEventHandler(EventHandler handler) {
												if( handler != null)
																lastRefreshChanged += handler;
								}

								public void RemoveLastRefreshChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																lastRefreshChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								/// <summary>
								/// A handler on buddiesChanged counts in the ObjectObsolete test
								/// like the property events, so adding one keeps an offline object
								/// from counting as obsolete.
								/// </summary>
								public void SetBuddiesChangedEventHandler(EventHandler handler) {
												if( handler != null)
																buddiesChanged += handler;
								}

								public void RemoveBuddiesChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																buddiesChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								/// <summary>
								/// LocalPingInfo has no setter, so this event reaches subscribers
								/// through AddLocalPing.
								/// </summary>
								public void SetLocalPingInfoChangedEventHandler(EventHandler handler) {
												if( handler != null)
																localPingInfoChanged += handler;
								}

								public void RemoveLocalPingInfoChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																localPingInfoChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								public void SetGlobalPingChangedEventHandler(EventHandler handler) {
												if( handler != null)
																globalPingChanged += handler;
								}

								public void RemoveGlobalPingChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																globalPingChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}

								/// <summary>
								/// aidsChanged is not in the ObjectObsolete test, so a handler
								/// added here alone does not stop an offline object from counting
								/// as obsolete.
								/// </summary>
								public void SetAidsChangedEventHandler(EventHandler handler) {
												if( handler != null)
																aidsChanged += handler;
								}

								/// <summary>
								/// Runs the same obsolescence check as every other Remove… method,
								/// even though aidsChanged takes no part in that test.
								/// </summary>
								public void RemoveAidsChangedEventHandler(EventHandler handler) {
												if( handler != null) {
																aidsChanged -= handler;

																if( ObjectObsolete)
																				onObjectObsoleteChanged(new EventArgs());
												}
								}
				}
}
