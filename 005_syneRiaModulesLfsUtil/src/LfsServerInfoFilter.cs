/*
 * Holds a set of server criteria and decides whether a given server should be hidden. Each
 * criterion is a property whose setter stores a value only when it differs from the current one,
 * then raises FilterUpdated, either at once or, between BeginEdit and EndEdit, once at EndEdit.
 * IsServerFiltered reads the private fields directly and returns true at the first criterion the
 * server fails. Criteria left at Ignored, Unknown or a null name are skipped. SetDefaults uses the
 * same batching to reset every criterion with at most one event.
 */
using System;
using System.Text.RegularExpressions;

namespace syneRia.Modules.LfsUtil {
	public class LfsServerInfoFilter {
		/// <summary>
		/// Raised with this filter as sender after a criterion changes; during an edit batch,
		/// several changes produce a single raise at EndEdit.
		/// </summary>
		public event EventHandler FilterUpdated;
		
		#region Properties
		/// <summary>
		/// _name is the pattern text as given. _nameRegexCache is built from it once, in the
		/// setter, so IsServerFiltered does not re-parse the pattern for every server; both are
		/// null when no name filter is set.
		/// </summary>
		private string _name = null;
		private Regex  _nameRegexCache = null;
		/// <summary>
		/// Only Disabled is acted on here: it hides servers of that type, while Enabled and Ignored
		/// both let them through.
		/// </summary>
		private ThreeState _serverTypeS1Old = ThreeState.Ignored, _serverTypeS1New = ThreeState.Ignored, _serverTypeS2 = ThreeState.Ignored;
		private LfsTrack _track = LfsTrack.Unknown;
		/// <summary>
		/// Kept as an int and compared against (int)LfsTrackConfiguration.Unknown, which means no
		/// constraint on the configuration.
		/// </summary>
		private int _trackConfiguration = (int)LfsTrackConfiguration.Unknown;
		private LfsTrackDirection _trackDirection = LfsTrackDirection.Unknown;
		/// <summary>
		/// Lower bounds checked against the server's racer count and maximum player count; the
		/// setters keep them at zero or above.
		/// </summary>
		private int _minimumAmountJoined = 0, _minimumAmountAllowed = 0;
		/// <summary>
		/// When true, a server counts as full if MaximumPlayers equals AmountOfRacers.
		/// </summary>
		private bool _filterFullServers = false;
		private int _minimumQualifyLength = 0;
		/// <summary>
		/// Both are compared against server.RaceLength; the laps bound applies only to ByLaps
		/// servers and the hours bound only to ByTime servers.
		/// </summary>
		private int _minimumRaceLengthLaps = 0, _minimumRaceLengthHours = 0;
		/// <summary>
		/// Rule flags work three ways: Enabled requires the flag to be set in server.Rules,
		/// Disabled requires it to be clear, and Ignored skips the check.
		/// </summary>
		private ThreeState _ruleCanSelect = ThreeState.Ignored,
		                   _ruleCanVote = ThreeState.Ignored,
		                   _ruleMidRaceJoin = ThreeState.Ignored,
		                   _ruleModified = ThreeState.Ignored,
		                   _ruleMustPit = ThreeState.Ignored,
		                   _rulePrivate = ThreeState.Ignored,
		                   _ruleQualify = ThreeState.Ignored;
		/// <summary>
		/// Same three-way meaning as the rule flags, tested against the bits of server.AllowedCars.
		/// </summary>
		private ThreeState _carXFG = ThreeState.Ignored,
		                   _carXRG = ThreeState.Ignored,
		                   _carXRT = ThreeState.Ignored,
		                   _carRB4 = ThreeState.Ignored,
		                   _carFXO = ThreeState.Ignored,
		                   _carLX4 = ThreeState.Ignored,
		                   _carLX6 = ThreeState.Ignored,
		                   _carMRT = ThreeState.Ignored,
		                   _carUF1 = ThreeState.Ignored,
		                   _carRAC = ThreeState.Ignored,
		                   _carFZ5 = ThreeState.Ignored,
		                   _carFOX = ThreeState.Ignored,
		                   _carXFR = ThreeState.Ignored,
		                   _carUFR = ThreeState.Ignored,
		                   _carFO8 = ThreeState.Ignored,
		                   _carFXR = ThreeState.Ignored,
		                   _carXRR = ThreeState.Ignored,
		                   _carFZR = ThreeState.Ignored;
		public string Name {
			get { return _name; }
			set {
				// An empty string is normalised to null, so both mean no name filter; switching
				// between them raises no event.
				if(value == "") value = null;
				if(value != _name) {
					if(value == null) {
						_name = null;
						_nameRegexCache = null;
					} else {
						_name = value;
						// The pattern is matched case-insensitively and is not anchored, so "race"
						// matches a DisplayName of "Pro Racers". The value must be a valid .NET
						// regular expression, or the Regex constructor throws ArgumentException.
						_nameRegexCache = new Regex(_name, RegexOptions.IgnoreCase);
					}
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState ServerTypeS1Old {
			get { return _serverTypeS1Old; }
			set {
				if(value != _serverTypeS1Old) {
					_serverTypeS1Old = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState ServerTypeS1New {
			get { return _serverTypeS1New; }
			set {
				if(value != _serverTypeS1New) {
					_serverTypeS1New = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState ServerTypeS2 {
			get { return _serverTypeS2; }
			set {
				if(value != _serverTypeS2) {
					_serverTypeS2 = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public LfsTrack Track {
			get { return _track; }
			set {
				if(value != _track) {
					_track = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		/// <summary>
		/// Setting this to the Unknown value turns the configuration check off.
		/// </summary>
		public int TrackConfiguration {
			get { return _trackConfiguration; }
			set {
				if(value != _trackConfiguration) {
					_trackConfiguration = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public LfsTrackDirection TrackDirection {
			get { return _trackDirection; }
			set {
				if(value != _trackDirection) {
					_trackDirection = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public int MinimumAmountJoined {
			get { return _minimumAmountJoined; }
			set {
				// Negative values are dropped without an exception, so the previous minimum stays
				// in force and no event is raised.
				if(value >= 0 && value != _minimumAmountJoined) {
					_minimumAmountJoined = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public int MinimumAmountAllowed {
			get { return _minimumAmountAllowed; }
			set {
				if(value >= 0 && value != _minimumAmountAllowed) {
					_minimumAmountAllowed = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		/// <summary>
		/// Unlike the numeric minimums, this has no range to check; only a real change raises the
		/// event.
		/// </summary>
		public bool FilterFullServers {
			get { return _filterFullServers; }
			set {
				if(_filterFullServers != value) {
					_filterFullServers = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public int MinimumQualifyLength {
			get { return _minimumQualifyLength; }
			set {
				if(value >= 0 && value != _minimumQualifyLength) {
					_minimumQualifyLength = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		/// <summary>
		/// Checked only against servers whose RaceLengthMode is ByLaps.
		/// </summary>
		public int MinimumRaceLengthLaps {
			get { return _minimumRaceLengthLaps; }
			set {
				if(value >= 0 && value != _minimumRaceLengthLaps) {
					_minimumRaceLengthLaps = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		/// <summary>
		/// Checked only against servers whose RaceLengthMode is ByTime, using the same RaceLength
		/// value as the laps bound.
		/// </summary>
		public int MinimumRaceLengthHours {
			get { return _minimumRaceLengthHours; }
			set {
				if(value >= 0 && value != _minimumRaceLengthHours) {
					_minimumRaceLengthHours = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState RuleCanSelect {
			get { return _ruleCanSelect; }
			set {
				if(value != _ruleCanSelect) {
					_ruleCanSelect = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState RuleCanVote {
			get { return _ruleCanVote; }
			set {
				if(value != _ruleCanVote) {
					_ruleCanVote = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState RuleMidRaceJoin {
			get { return _ruleMidRaceJoin; }
			set {
				if(value != _ruleMidRaceJoin) {
					_ruleMidRaceJoin = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState RuleModified {
			get { return _ruleModified; }
			set {
				if(value != _ruleModified) {
					_ruleModified = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState RuleMustPit {
			get { return _ruleMustPit; }
			set {
				if(value != _ruleMustPit) {
					_ruleMustPit = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState RulePrivate {
			get { return _rulePrivate; }
			set {
				if(value != _rulePrivate) {
					_rulePrivate = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState RuleQualify {
			get { return _ruleQualify; }
			set {
				if(value != _ruleQualify) {
					_ruleQualify = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		/// <summary>
		/// Every car property follows the same pattern: it stores the value on change and raises or
		/// defers FilterUpdated.
		/// </summary>
		public ThreeState CarXFG {
			get { return _carXFG; }
			set {
				if(value != _carXFG) {
					_carXFG = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarXRG {
			get { return _carXRG; }
			set {
				if(value != _carXRG) {
					_carXRG = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarXRT {
			get { return _carXRT; }
			set {
				if(value != _carXRT) {
					_carXRT = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarRB4 {
			get { return _carRB4; }
			set {
				if(value != _carRB4) {
					_carRB4 = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarFXO {
			get { return _carFXO; }
			set {
				if(value != _carFXO) {
					_carFXO = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarLX4 {
			get { return _carLX4; }
			set {
				if(value != _carLX4) {
					_carLX4 = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarLX6 {
			get { return _carLX6; }
			set {
				if(value != _carLX6) {
					_carLX6 = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarMRT {
			get { return _carMRT; }
			set {
				if(value != _carMRT) {
					_carMRT = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarUF1 {
			get { return _carUF1; }
			set {
				if(value != _carUF1) {
					_carUF1 = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarRAC {
			get { return _carRAC; }
			set {
				if(value != _carRAC) {
					_carRAC = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarFZ5 {
			get { return _carFZ5; }
			set {
				if(value != _carFZ5) {
					_carFZ5 = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarFOX {
			get { return _carFOX; }
			set {
				if(value != _carFOX) {
					_carFOX = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarXFR {
			get { return _carXFR; }
			set {
				if(value != _carXFR) {
					_carXFR = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarUFR {
			get { return _carUFR; }
			set {
				if(value != _carUFR) {
					_carUFR = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarFO8 {
			get { return _carFO8; }
			set {
				if(value != _carFO8) {
					_carFO8 = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarFXR {
			get { return _carFXR; }
			set {
				if(value != _carFXR) {
					_carFXR = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarXRR {
			get { return _carXRR; }
			set {
				if(value != _carXRR) {
					_carXRR = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		public ThreeState CarFZR {
			get { return _carFZR; }
			set {
				if(value != _carFZR) {
					_carFZR = value;
					tryFilterUpdated(new EventArgs());
				}
			}
		}
		#endregion
		
		/// <summary>
		/// editing defers events while a batch is open. updated records that at least one setter
		/// changed a value during that batch.
		/// </summary>
		private bool updated = false, editing = false;
		
		public LfsServerInfoFilter() {}
		
		/// <summary>
		/// Runs every setter inside one edit batch. Subscribers therefore get one FilterUpdated if
		/// anything was not already at its default, and none if everything already was. Because
		/// edits do not nest, calling this inside a caller's BeginEdit also closes that caller's
		/// batch.
		/// </summary>
		public void SetDefaults() {
			BeginEdit();
			Name = null;
			// Chained assignment runs right to left, and every property setter in the chain is
			// invoked, so each one does its own change check.
			ServerTypeS1Old = ServerTypeS1New = ServerTypeS2 = ThreeState.Ignored;
			Track = LfsTrack.Unknown;
			TrackConfiguration = (int)LfsTrackConfiguration.Unknown;
			TrackDirection = LfsTrackDirection.Unknown;
			MinimumAmountJoined = MinimumAmountAllowed = 0;
			FilterFullServers = false;
			MinimumQualifyLength = 0;
			MinimumRaceLengthLaps = MinimumRaceLengthHours = 0;
			RuleCanSelect = RuleCanVote = RuleMidRaceJoin = RuleModified = RuleMustPit = RulePrivate = RuleQualify = ThreeState.Ignored;
			CarXFG = CarXRG = CarXRT = CarRB4 = CarFXO = CarLX4 = CarLX6 = CarMRT = CarUF1 = CarRAC = CarFZ5 = CarFOX = CarXFR = CarUFR = CarFO8 = CarFXR = CarXRR = CarFZR = ThreeState.Ignored;
			EndEdit();
		}
		
		/// <summary>
		/// Returns true when the server fails any active criterion and should be hidden, and false
		/// when it passes them all. The server must not be null, since its members are read
		/// straight away.
		/// </summary>
		public bool IsServerFiltered(LfsServerInfo server) {
			if(_serverTypeS1Old == ThreeState.Disabled && server.Type == LfsServerType.OldS1) return true;
			if(_serverTypeS1New == ThreeState.Disabled && server.Type == LfsServerType.NewS1) return true;
			if(_serverTypeS2    == ThreeState.Disabled && server.Type == LfsServerType.S2)    return true;
			if(_track               != LfsTrack.Unknown    && server.Track.Track           != _track)              return true;
			if(_trackConfiguration  != (int)LfsTrackConfiguration.Unknown && _trackConfiguration           != server.Track.Configuration)   return true;
			if(_trackDirection      != LfsTrackDirection.Unknown && _trackDirection           != server.Track.Direction) return true;

			// == is left-associative, so this reads (_carXFG == Enabled) == (bit clear). Enabled
			// with the bit clear gives true == true and the server is filtered. Disabled with the
			// bit set gives false == false and it is filtered too. Enabled with the bit set gives
			// true == false and the server is kept.
			if(_carXFG != ThreeState.Ignored && _carXFG == ThreeState.Enabled == ((server.AllowedCars & LfsCars.XFG) == 0)) return true;
			if(_carXRG != ThreeState.Ignored && _carXRG == ThreeState.Enabled == ((server.AllowedCars & LfsCars.XRG) == 0)) return true;
			if(_carXRT != ThreeState.Ignored && _carXRT == ThreeState.Enabled == ((server.AllowedCars & LfsCars.XRT) == 0)) return true;
			if(_carRB4 != ThreeState.Ignored && _carRB4 == ThreeState.Enabled == ((server.AllowedCars & LfsCars.RB4) == 0)) return true;
			if(_carFXO != ThreeState.Ignored && _carFXO == ThreeState.Enabled == ((server.AllowedCars & LfsCars.FXO) == 0)) return true;
			if(_carLX4 != ThreeState.Ignored && _carLX4 == ThreeState.Enabled == ((server.AllowedCars & LfsCars.LX4) == 0)) return true;
			if(_carLX6 != ThreeState.Ignored && _carLX6 == ThreeState.Enabled == ((server.AllowedCars & LfsCars.LX6) == 0)) return true;
			if(_carMRT != ThreeState.Ignored && _carMRT == ThreeState.Enabled == ((server.AllowedCars & LfsCars.MRT) == 0)) return true;
			if(_carUF1 != ThreeState.Ignored && _carUF1 == ThreeState.Enabled == ((server.AllowedCars & LfsCars.UF1) == 0)) return true;
			if(_carRAC != ThreeState.Ignored && _carRAC == ThreeState.Enabled == ((server.AllowedCars & LfsCars.RAC) == 0)) return true;
			if(_carFZ5 != ThreeState.Ignored && _carFZ5 == ThreeState.Enabled == ((server.AllowedCars & LfsCars.FZ5) == 0)) return true;
			if(_carFOX != ThreeState.Ignored && _carFOX == ThreeState.Enabled == ((server.AllowedCars & LfsCars.FOX) == 0)) return true;
			if(_carXFR != ThreeState.Ignored && _carXFR == ThreeState.Enabled == ((server.AllowedCars & LfsCars.XFR) == 0)) return true;
			if(_carUFR != ThreeState.Ignored && _carUFR == ThreeState.Enabled == ((server.AllowedCars & LfsCars.UFR) == 0)) return true;
			if(_carFO8 != ThreeState.Ignored && _carFO8 == ThreeState.Enabled == ((server.AllowedCars & LfsCars.FO8) == 0)) return true;
			if(_carFXR != ThreeState.Ignored && _carFXR == ThreeState.Enabled == ((server.AllowedCars & LfsCars.FXR) == 0)) return true;
			if(_carXRR != ThreeState.Ignored && _carXRR == ThreeState.Enabled == ((server.AllowedCars & LfsCars.XRR) == 0)) return true;
			if(_carFZR != ThreeState.Ignored && _carFZR == ThreeState.Enabled == ((server.AllowedCars & LfsCars.FZR) == 0)) return true;

			// Filtered when a name pattern is set and the server's DisplayName contains no match
			// for it.
			if(_nameRegexCache != null && !_nameRegexCache.IsMatch(server.DisplayName)) return true;
			// For example, a minimum of 5 against a server with 3 racers gives 5 > 3, so the
			// server is filtered.
			if(          _minimumAmountJoined  > server.AmountOfRacers ) return true;
			if(          _minimumAmountAllowed > server.MaximumPlayers ) return true;
			// For example, a server with 12 of 12 slots taken is filtered only when
			// FilterFullServers is on.
			if(         _filterFullServers      && server.MaximumPlayers == server.AmountOfRacers ) return true;
			if(           _minimumQualifyLength > server.QualifyMinutes ) return true;
			// For example, a minimum of 10 laps against a ByLaps server with RaceLength 5 filters
			// it. Servers in any other mode skip both race-length checks.
			if(server.RaceLengthMode == LfsRaceLengthMode.ByLaps   && _minimumRaceLengthLaps  > server.RaceLength) return true;
			if(server.RaceLengthMode == LfsRaceLengthMode.ByTime   && _minimumRaceLengthHours > server.RaceLength) return true;
			// Same three-way comparison as the car checks, applied to the bits of server.Rules.
			if(_ruleCanSelect != ThreeState.Ignored && _ruleCanSelect == ThreeState.Enabled == ((server.Rules & LfsRules.CanSelect) == 0)) return true;
			if(_ruleCanVote   != ThreeState.Ignored && _ruleCanVote   == ThreeState.Enabled == ((server.Rules & LfsRules.CanVote) == 0)) return true;
			if(_ruleMidRaceJoin      != ThreeState.Ignored && _ruleMidRaceJoin      == ThreeState.Enabled == ((server.Rules & LfsRules.MidRaceJoin) == 0)) return true;
			if(_ruleModified         != ThreeState.Ignored && _ruleModified          == ThreeState.Enabled == ((server.Rules & LfsRules.Modified) == 0)) return true;
			if(_ruleMustPit          != ThreeState.Ignored && _ruleMustPit          == ThreeState.Enabled == ((server.Rules & LfsRules.MustPit) == 0)) return true;
			if(_rulePrivate          != ThreeState.Ignored && _rulePrivate          == ThreeState.Enabled == ((server.Rules & LfsRules.Private) == 0)) return true;
			if(_ruleQualify          != ThreeState.Ignored && _ruleQualify          == ThreeState.Enabled == ((server.Rules & LfsRules.Qualify) == 0)) return true;

			// Reached only when no check above matched, so the server stays visible.
			return false;
		}
		
		/// <summary>
		/// Sets a flag rather than a counter, so a second BeginEdit has no extra effect and a
		/// single EndEdit closes the batch.
		/// </summary>
		public void BeginEdit() {
			editing = true;
		}
		
		/// <summary>
		/// Raises at most one event for the whole batch, then clears updated so the next batch
		/// starts clean. With no prior changes, for example when called without BeginEdit, nothing
		/// is raised.
		/// </summary>
		public void EndEdit() {
			editing = false;
			if(updated) onFilterUpdated(new EventArgs());
			updated = false;
		}
		
		/// <summary>
		/// Central gate that every setter calls: while editing, it only marks the batch as changed;
		/// otherwise it notifies subscribers at once.
		/// </summary>
		private void tryFilterUpdated(EventArgs e) {
			if(editing) {
				updated = true;
				return;
			}
			onFilterUpdated(new EventArgs());
		}
		
		/// <summary>
		/// Does nothing when there are no subscribers.
		/// </summary>
		protected void onFilterUpdated(EventArgs e) {
			if(FilterUpdated != null) FilterUpdated(this, e);
		}
		
		/// <summary>
		/// default(ThreeState) is Disabled (0), which is why every ThreeState field above is
		/// explicitly initialised to Ignored. A field left at the default would hide servers
		/// instead of ignoring that criterion.
		/// </summary>
		public enum ThreeState {
			Disabled = 0,
			Ignored  = 1,
			Enabled  = 2
		}
	}
}
