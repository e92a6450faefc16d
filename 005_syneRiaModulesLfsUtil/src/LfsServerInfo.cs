/*
 * Holds the state of one game server: name, type, version, track, player limit, allowed cars,
 * rules, race and qualify length, online flag and the racer ids on it. Most setters raise a
 * per-property event only when the value really changes. Consumers subscribe through Set/Remove
 * method pairs, because the events themselves are private. The object counts as obsolete once it
 * is offline and no data event has a listener. Going offline and every unsubscribe re-run that
 * test and raise ObjectObsoleteChanged when it holds. Two text caches, display name and
 * allowed-cars text, are cleared when their source value changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace syneRia.Modules.LfsUtil
{
	public class LfsServerInfo
	{
		/// <summary>
		/// Lazily filled by DisplayName and AllowedCarsText. Null means recompute on the next read.
		/// </summary>
		private string _displayNameCache = null;
		private string _allowedCarsStringCache = null;

		private string _name;
		private LfsServerType _type;
		private float _versionNumber;
		private char _versionLetter;
		private int _testId;
		private LfsTrackInfo _track;
		private int _maxPlayers;
		private LfsCars _allowedCars;
		private LfsRules _rules;
		private LfsRaceLengthMode _raceLengthMode;
		private int _raceLength;
		private int _qualifyMinutes;
		/// <summary>
		/// Racer id strings without duplicates. The Contains checks in the add methods keep it that
		/// way.
		/// </summary>
		private ArrayList _racers;
		private bool _online;

		/// <summary>
		/// Set to the creation time by setDefaults; changes only when assigned.
		/// </summary>
		private DateTime _lastRefresh;

		// has been obsolete, and host can be deleted from cache
		public event EventHandler ObjectObsoleteChanged;
		
		public string Name
		{
			get { return _name; }
			set
			{
				// Name raises no event. It only clears the display-name cache so the next
				// DisplayName read recomputes it.
				if (_name != value)
				{
					_name = value;
					_displayNameCache = null;
				}
			}
		}

		public string DisplayName
		{
			get
			{
				if (_displayNameCache == null)
				{
					// Example: '^1My ^7Server ' becomes 'My Server'. A null name makes this throw,
					// because Regex.Matches rejects null input.
					_displayNameCache = LfsCommon.stripColorCodes(_name).Trim();
				}
				return _displayNameCache;
			}
		}

		public LfsServerType Type
		{
			get { return _type; }
			set
			{
				if (_type != value)
				{
					_type = value;
					onServerTypeChanged(new EventArgs());
				}
			}
		}

		public float VersionNumber
		{
			get { return _versionNumber; }
			// Unlike most setters, this one raises its event on every assignment, even when the
			// value is unchanged. VersionLetter does the same.
			set
			{
				_versionNumber = value;
				onVersionNumberChanged(new EventArgs());
			}
		}

		public char VersionLetter
		{
			get { return _versionLetter; }
			set
			{
				_versionLetter = value;
				onVersionLetterChanged(new EventArgs());
			}
		}

		/// <summary>
		/// TestId raises no event and has no subscription pair.
		/// </summary>
		public int TestId
		{
			get { return _testId; }
			set { _testId = value; }
		}

		public LfsTrackInfo Track
		{
			get { return _track; }
			set
			{
				// This is a reference comparison, since LfsTrackInfo does not override equality. A
				// new instance describing the same track still raises TrackChanged.
				if (_track != value)
				{
					_track = value;
					onTrackChanged(new EventArgs());
				}
			}
		}

		public int MaximumPlayers
		{
			get { return _maxPlayers; }
			set
			{
				if (value != _maxPlayers)
				{
					_maxPlayers = value;
					onMaximumPlayersChanged(new EventArgs());
				}
			}
		}

		public LfsCars AllowedCars
		{
			get { return _allowedCars; }
			set
			{
				if (value != _allowedCars)
				{
					_allowedCars = value;
					// Clears the cached text so AllowedCarsText renders the new value.
					_allowedCarsStringCache = null;
					onAllowedCarsChanged(new EventArgs());
				}
			}
		}

		public LfsRules Rules
		{
			get { return _rules; }
			set
			{
				if (value != _rules)
				{
					_rules = value;
					onRulesChanged(new EventArgs());
				}
			}
		}

		public LfsRaceLengthMode RaceLengthMode
		{
			get { return _raceLengthMode; }
			set
			{
				if (value != _raceLengthMode)
				{
					_raceLengthMode = value;
					// RaceLengthMode and RaceLength share RaceLengthChanged, so one subscriber is
					// told about either change.
					onRaceLengthChanged(new EventArgs());
				}
			}
		}

		public int RaceLength
		{
			get { return _raceLength; }
			set
			{
				if (value != _raceLength)
				{
					_raceLength = value;
					onRaceLengthChanged(new EventArgs());
				}
			}
		}

		public int QualifyMinutes
		{
			get { return _qualifyMinutes; }
			set
			{
				if (value != _qualifyMinutes)
				{
					_qualifyMinutes = value;
					onQualifyMinutesChanged(new EventArgs());
				}
			}
		}

		public bool Online
		{
			get { return _online; }
			set
			{
				if (_online != value)
				{
					// OnlineChanged fires before the racers are dropped, so its listeners still
					// see the old racer list.
					_online = value;
					onOnlineChanged(new EventArgs());

					// Going offline drops all racers, which raises RacersChanged if any were
					// listed; a server back online keeps the racers of the fetch that brought it back.
					if (!value)
					{
						RemoveRacers(GetRacers());
					}

					// Runs after the racers are cleared. It can only fire when going offline,
					// since ObjectObsolete is false while online.
					if (ObjectObsolete)
					{
						onObjectObsoleteChanged(new EventArgs());
					}
				}
			}
		}

		public DateTime LastRefresh
		{
			get { return _lastRefresh; }
			set
			{
				if (_lastRefresh != value)
				{
					_lastRefresh = value;
					onLastRefreshChanged(new EventArgs());
				}
			}
		}

		/// <summary>
		/// Online servers are never obsolete. An offline server is obsolete when none of the ten
		/// data events has a subscriber. OnlineChanged, LastRefreshChanged and
		/// ObjectObsoleteChanged subscribers are not counted, so they do not prevent it.
		/// </summary>
		public bool ObjectObsolete
		{
			get
			{
				if (_online)
				{
					return false;
				}

				// not online, check if anyone consumes
				if (ServerTypeChanged == null &&
					VersionNumberChanged == null &&
					VersionLetterChanged == null &&
					TrackChanged == null &&
					MaximumPlayersChanged == null &&
					AllowedCarsChanged == null &&
					RulesChanged == null &&
					RaceLengthChanged == null &&
					QualifyMinutesChanged == null &&
					RacersChanged == null)
				{
					return true;
				}
				return false;
			}
		}

		public int AmountOfRacers
		{
			get { return _racers.Count; }
		}

		public string AllowedCarsText
		{
			get
			{
				if (_allowedCarsStringCache == null)
				{
					_allowedCarsStringCache = EnumUtil.CarsToString(_allowedCars);
				}
				return _allowedCarsStringCache;
			}
		}

		/// <summary>
		/// Fields are set directly here, so no events are raised during construction.
		/// </summary>
		public LfsServerInfo(string name)
		{
			_name = name;
			_racers = new ArrayList();
			setDefaults();
		}

		/// <summary>
		/// Adds each id not yet present and raises RacersChanged at most once, after the loop. An
		/// id repeated inside racerIds is added only once.
		/// </summary>
		public void AddRacers(string[] racerIds)
		{
			bool valueChanged = false;
			foreach (string racerId in racerIds)
			{
				if (!_racers.Contains(racerId))
				{
					_racers.Add(racerId);
					valueChanged = true;
				}
			}
			if (valueChanged)
			{
				onRacersChanged(new EventArgs());
			}
		}

		/// <summary>
		/// The single-id form raises the event on each actual add.
		/// </summary>
		public void AddRacer(string racerId)
		{
			if (!_racers.Contains(racerId))
			{
				_racers.Add(racerId);
				onRacersChanged(new EventArgs());
			}
		}

		public void RemoveRacer(string racerId)
		{
			if (_racers.Contains(racerId))
			{
				_racers.Remove(racerId);
				onRacersChanged(new EventArgs());
			}
		}

		/// <summary>
		/// Mirror of AddRacers: one event if at least one listed id was present and removed.
		/// </summary>
		public void RemoveRacers(string[] racerIds)
		{
			bool valueChanged = false;
			foreach (string racerId in racerIds)
			{
				if (_racers.Contains(racerId))
				{
					_racers.Remove(racerId);
					valueChanged = true;
				}
			}
			if (valueChanged)
			{
				onRacersChanged(new EventArgs());
			}
		}

		public string[] GetRacers()
		{
			// Returns a new array, so the Online setter can pass it to RemoveRacers while the list
			// is being changed.
			return (string[])_racers.ToArray(typeof(string));
		}

		/// <summary>
		/// Uses sentinels for unknown values: -1 for numbers, '-' for the letter, Unknown, null
		/// track and empty car and rule values.
		/// </summary>
		private void setDefaults()
		{
			_type = LfsServerType.Unknown;
			_versionNumber = -1.0f;
			_versionLetter = '-';
			_testId = -1;
			_track = null;
			_maxPlayers = -1;
			_allowedCars = 0;
			_rules = 0;
			_raceLengthMode = LfsRaceLengthMode.ByLaps;
			_raceLength = -1;
			_qualifyMinutes = -1;
			// Starting online keeps ObjectObsolete false until the first switch to offline.
			_online = true;
			_lastRefresh = DateTime.Now;
		}

		#region Event handler Calls
		// calls

		protected void onObjectObsoleteChanged(EventArgs e)
		{
			// Each raiser checks for null first, because invoking an event that has no subscribers
			// would throw.
			if (ObjectObsoleteChanged != null)
			{
				ObjectObsoleteChanged(this, e);
			}
		}

		protected void onServerTypeChanged(EventArgs e)
		{
			if (ServerTypeChanged != null)
			{
				ServerTypeChanged(this, e);
			}
		}

		protected void onVersionNumberChanged(EventArgs e)
		{
			if (VersionNumberChanged != null)
			{
				VersionNumberChanged(this, e);
			}
		}

		protected void onVersionLetterChanged(EventArgs e)
		{
			if (VersionLetterChanged != null)
			{
				VersionLetterChanged(this, e);
			}
		}

		protected void onTrackChanged(EventArgs e)
		{
			if (TrackChanged != null)
			{
				TrackChanged(this, e);
			}
		}

		protected void onMaximumPlayersChanged(EventArgs e)
		{
			if (MaximumPlayersChanged != null)
			{
				MaximumPlayersChanged(this, e);
			}
		}

		protected void onAllowedCarsChanged(EventArgs e)
		{
			if (AllowedCarsChanged != null)
			{
				AllowedCarsChanged(this, e);
			}
		}

		protected void onRulesChanged(EventArgs e)
		{
			if (RulesChanged != null)
			{
				RulesChanged(this, e);
			}
		}

		protected void onRaceLengthChanged(EventArgs e)
		{
			if (RaceLengthChanged != null)
			{
				RaceLengthChanged(this, e);
			}
		}

		protected void onQualifyMinutesChanged(EventArgs e)
		{
			if (QualifyMinutesChanged != null)
			{
				QualifyMinutesChanged(this, e);
			}
		}

		protected void onRacersChanged(EventArgs e)
		{
			if (RacersChanged != null)
			{
				RacersChanged(this, e);
			}
		}

		protected void onOnlineChanged(EventArgs e)
		{
			if (OnlineChanged != null)
			{
				OnlineChanged(this, e);
			}
		}

		protected void onLastRefreshChanged(EventArgs e)
		{
			if (LastRefreshChanged != null)
			{
				LastRefreshChanged(this, e);
			}
		}
		#endregion

		#region Subscribe/Unsubscribe event handlers

		// server type
		private event EventHandler ServerTypeChanged;
		/// <summary>
		/// A null handler is ignored both when subscribing and when unsubscribing.
		/// </summary>
		public void SetServerTypeChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				ServerTypeChanged += handler;
			}
		}
		public void RemoveServerTypeChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				ServerTypeChanged -= handler;
				// Every unsubscribe re-runs the obsolete test, so removing the last data listener
				// from an offline server raises ObjectObsoleteChanged. It fires again on each
				// later removal while the server stays obsolete.
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// versionNumber
		private event EventHandler VersionNumberChanged;
		public void SetVersionNumberChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				VersionNumberChanged += handler;
			}
		}
		public void RemoveVersionNumberChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				VersionNumberChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// versionLetter
		private event EventHandler VersionLetterChanged;
		public void SetVersionLetterChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				VersionLetterChanged += handler;
			}
		}
		public void RemoveVersionLetterChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				VersionLetterChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// track
		private event EventHandler TrackChanged;
		public void SetTrackChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				TrackChanged += handler;
			}
		}
		public void RemoveTrackChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				TrackChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// maximumPlayers
		private event EventHandler MaximumPlayersChanged;
		public void SetMaximumPlayersChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				MaximumPlayersChanged += handler;
			}
		}
		public void RemoveMaximumPlayersChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				MaximumPlayersChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// allowedCars
		private event EventHandler AllowedCarsChanged;
		public void SetAllowedCarsChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				AllowedCarsChanged += handler;
			}
		}
		public void RemoveAllowedCarsChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				AllowedCarsChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// rules
		private event EventHandler RulesChanged;
		public void SetRulesChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				RulesChanged += handler;
			}
		}
		public void RemoveRulesChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				RulesChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// raceLength
		private event EventHandler RaceLengthChanged;
		public void SetRaceLengthChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				RaceLengthChanged += handler;
			}
		}
		public void RemoveRaceLengthChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				RaceLengthChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// qualifyMinutes
		private event EventHandler QualifyMinutesChanged;
		public void SetQualifyMinutesChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				QualifyMinutesChanged += handler;
			}
		}
		public void RemoveQualifyMinutesChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				QualifyMinutesChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// racers
		private event EventHandler RacersChanged;
		public void SetRacersChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				RacersChanged += handler;
			}
		}
		public void RemoveRacersChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				RacersChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// online
		private event EventHandler OnlineChanged;
		public void SetOnlineChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				OnlineChanged += handler;
			}
		}
		public void RemoveOnlineChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				OnlineChanged -= handler;
				// This check also runs for OnlineChanged and LastRefreshChanged, although those
				// events do not count toward ObjectObsolete.
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}

		// lastRefresh
		private event EventHandler LastRefreshChanged;
		public void SetLastRefreshChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				LastRefreshChanged += handler;
			}
		}
		public void RemoveLastRefreshChangedEventHandler(EventHandler handler)
		{
			if (handler != null)
			{
				LastRefreshChanged -= handler;
				if (ObjectObsolete)
				{
					onObjectObsoleteChanged(new EventArgs());
				}
			}
		}
		#endregion
	}
}
