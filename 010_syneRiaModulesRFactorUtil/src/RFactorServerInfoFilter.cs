using System;
using System.Text.RegularExpressions;
using System.Collections;

namespace syneRia.Modules.RFactorUtil
{
    /// <summary>
    /// Represents a filter for server info results.
    /// </summary>
    public class RFactorServerInfoFilter
    {
        #region State
        /// <summary>
        /// Represents a three-state value.
        /// </summary>
        public enum ThreeState { Disabled, Ignored, Enabled };
        #endregion State

        #region Members
        /// <summary>
        /// The name is the only thing Equals and GetHashCode look at, so two filters with the same
        /// name count as the same filter in any collection, whatever their other settings.
        /// </summary>
        private string _name;
        private string _gameName;
        /// <summary>
        /// Compiled lazily from _gameName by IsServerFiltered. Any change to _gameName has to reset
        /// this to null, or the old pattern keeps being used.
        /// </summary>
        private Regex _gameNameRegex = null;
        private bool _tracksFilterEnabled;
        /// <summary>
        /// These Hashtables are used as sets. Only the keys matter and every value stored is null.
        /// </summary>
        private Hashtable _tracksDoFilter;
        private Hashtable _tracksDontFilter;
        private bool _modsFilterEnabled;
        private Hashtable _modsDoFilter;
        private Hashtable _modsDontFilter;
        private bool _carClassesFilterEnabled;
        private Hashtable _carClassesDoFilter;
        private Hashtable _carClassesDontFilter;
        /// <summary>
        /// Compared with strict less-than, so the default of 0 lets every server through.
        /// </summary>
        private int _minimumAmountOfPlayers;
        private int _minimumMaximumAmountOfPlayers;
        private bool _filterFullServers;
        private ThreeState _passworded;
        private ThreeState _racecast;
        #endregion Members
        #region State Members
        // Aids.
        private ThreeState _aidInvulnerability;
        private ThreeState _aidAutoClutch;
        private ThreeState _aidAutoShift;
        private ThreeState _aidStabilityControl;
        private ThreeState _aidAntiLockBraking;
        private ThreeState _aidTractionControl;
        private ThreeState _aidSteeringHelp;
        private ThreeState _aidOppositeLock;
        private ThreeState _aidBrakingHelp;
        private ThreeState _aidSpinRecovery;
        private ThreeState _aidAutoPitstop;
        #endregion State Members
        #region Events
        /// <summary>
        /// Raised once per effective change, or once at EndEdit when changes were made between
        /// BeginEdit and EndEdit.
        /// </summary>
        public event EventHandler FilterUpdated;
        #endregion Events
        #region Properties
        /// <summary>
        /// Name of this filter.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// GameName of the server must match this to pass this
        /// filter. The value of GameName can be regexp.
        /// 
        /// Set to "" to disable this filter.
        /// </summary>
        public string GameName
        {
            get
            {
                return _gameName;
            }
            set
            {
                // Setting the same value again does nothing, so listeners are not told about
                // changes that did not happen.
                if (_gameName != value)
                {
                    // A null value is stored as "", which is the value that turns the game-name
                    // check off. This means _gameName is never null after a set.
                    if (value == null)
                    {
                        _gameName = "";
                    }
                    else
                    {
                        _gameName = value;
                    }
                    // Drops the compiled pattern so the next check builds a new one from the new
                    // text. The pattern is not compiled here, so an invalid expression only throws
                    // later, inside IsServerFiltered.
                    _gameNameRegex = null;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Whether the name track filter is enabled.
        /// </summary>
        public bool TracksFilterEnabled
        {
            get
            {
                return _tracksFilterEnabled;
            }
            set
            {
                // Every setter below follows the same rule. A listener is notified only when the
                // stored value really changes, and the notice is held back while an edit is open.
                if (_tracksFilterEnabled != value)
                {
                    _tracksFilterEnabled = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Whether new tracks are filtered by default if not specified in track filter lists.
        /// </summary>
        public bool NewTracksDefaultFiltered
        {
            get
            {
                // Only matters while TracksFilterEnabled is true. When set, any track that is not
                // in the don't-filter list is excluded.
                return _newTracksDefaultFiltered;
            }
            set
            {
                if (_newTracksDefaultFiltered != value)
                {
                    _newTracksDefaultFiltered = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Whether the name mod filter is enabled.
        /// </summary>
        public bool ModsFilterEnabled
        {
            get
            {
                return _modsFilterEnabled;
            }
            set
            {
                if (_modsFilterEnabled != value)
                {
                    _modsFilterEnabled = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Whether new mods are filtered by default if not specified in mod filter lists.
        /// </summary>
        public bool NewModsDefaultFiltered
        {
            get
            {
                return _newModsDefaultFiltered;
            }
            set
            {
                if (_newModsDefaultFiltered != value)
                {
                    _newModsDefaultFiltered = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Whether the name carclasses filter is enabled.
        /// </summary>
        public bool CarClassesFilterEnabled
        {
            get
            {
                return _carClassesFilterEnabled;
            }
            set
            {
                if (_carClassesFilterEnabled != value)
                {
                    _carClassesFilterEnabled = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        
        /// <summary>
        /// Whether new CarClasses are filtered by default if not specified in CarClasses filter lists.
        /// </summary>
        public bool NewCarClassesDefaultFiltered
        {
            get
            {
                return _newCarClassesDefaultFiltered;
            }
            set
            {
                if (_newCarClassesDefaultFiltered != value)
                {
                    _newCarClassesDefaultFiltered = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Minimum amount of players the server must have in order
        /// to pass this filter.
        /// </summary>
        public int MinimumAmountOfPlayers
        {
            get
            {
                return _minimumAmountOfPlayers;
            }
            // The value is not checked against a range. A negative value behaves like 0, because
            // every server passes the less-than test.
            set
            {
                if (_minimumAmountOfPlayers != value)
                {
                    _minimumAmountOfPlayers = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Minimum amount of players the server must support in order
        /// to pass this filter.
        /// </summary>
        public int MinimumMaximumAmountOfPlayers
        {
            get
            {
                return _minimumMaximumAmountOfPlayers;
            }
            // Compared with the server's MaximumNumberOfPlayers, not its current count. For
            // example, 16 hides servers that allow only 8 players, even when they are empty.
            set
            {
                if (_minimumMaximumAmountOfPlayers != value)
                {
                    _minimumMaximumAmountOfPlayers = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Whether to filter servers that has the maximum amount of players
        /// active.
        /// </summary>
        public bool FilterFullServers
        {
            get
            {
                return _filterFullServers;
            }
            // A server counts as full when NumberOfPlayers equals MaximumNumberOfPlayers exactly.
            set
            {
                if (_filterFullServers != value)
                {
                    _filterFullServers = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Whether to show servers that has passwords.
        /// </summary>
        public ThreeState Passworded
        {
            get
            {
                return _passworded;
            }
            // Enabled keeps only servers with a password, Disabled keeps only servers without one,
            // and Ignored skips the check.
            set
            {
                if (_passworded != value)
                {
                    _passworded = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }

        /// <summary>
        /// Whether to show servers that are racecast => chat enabled.
        /// </summary>
        public ThreeState Racecast
        {
            get
            {
                return _racecast;
            }
            set
            {
                if (_racecast != value)
                {
                    _racecast = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        #region Aids
        /// <summary>
        /// Show only servers that has this Aid Invulnerability enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has invulnerability on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have invulnerability on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has invulnerability
        /// on.</remarks>
        public ThreeState AidInvulnerability
        {
            get
            {
                return _aidInvulnerability;
            }
            set
            {
                if (_aidInvulnerability != value)
                {
                    _aidInvulnerability = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Auto Clutch enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has auto clutch on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have auto clutch on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has auto clutch
        /// on.</remarks>
        public ThreeState AidAutoClutch
        {
            get
            {
                return _aidAutoClutch;
            }
            set
            {
                if (_aidAutoClutch != value)
                {
                    _aidAutoClutch = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Auto Shift enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has auto shifter on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have auto shifter on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has auto shifter
        /// on.</remarks>
        public ThreeState AidAutoShift
        {
            get
            {
                return _aidAutoShift;
            }
            set
            {
                if (_aidAutoShift != value)
                {
                    _aidAutoShift = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Stability Control enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has stability control on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have stability control on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has stability control
        /// on.</remarks>
        public ThreeState AidStabilityControl
        {
            get
            {
                return _aidStabilityControl;
            }
            set
            {
                if (_aidStabilityControl != value)
                {
                    _aidStabilityControl = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Anti Lock Braking enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has anti-lock braking on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have anti-lock braking on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has anti-lock 
        /// braking on.</remarks>
        public ThreeState AidAntiLockBraking
        {
            get
            {
                return _aidAntiLockBraking;
            }
            set
            {
                if (_aidAntiLockBraking != value)
                {
                    _aidAntiLockBraking = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Traction Control enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has traction control on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have traction control on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has traction control
        /// on.</remarks>
        public ThreeState AidTractionControl
        {
            get
            {
                return _aidTractionControl;
            }
            set
            {
                if (_aidTractionControl != value)
                {
                    _aidTractionControl = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Steering Help enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has steering help on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have steering help on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has steering help
        /// on.</remarks>
        public ThreeState AidSteeringHelp
        {
            get
            {
                return _aidSteeringHelp;
            }
            set
            {
                if (_aidSteeringHelp != value)
                {
                    _aidSteeringHelp = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Opposite Lock enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has opposite lock on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have opposite lock on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has opposite lock 
        /// on.</remarks>
        public ThreeState AidOppositeLock
        {
            get
            {
                return _aidOppositeLock;
            }
            set
            {
                if (_aidOppositeLock != value)
                {
                    _aidOppositeLock = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Braking Help enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has braking help on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have braking help on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has braking help
        /// on.</remarks>
        public ThreeState AidBrakingHelp
        {
            get
            {
                return _aidBrakingHelp;
            }
            set
            {
                if (_aidBrakingHelp != value)
                {
                    _aidBrakingHelp = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Spin Recovery enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has spin recovery on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have spin recovery on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has spin recovery
        /// on.</remarks>
        public ThreeState AidSpinRecovery
        {
            get
            {
                return _aidSpinRecovery;
            }
            set
            {
                if (_aidSpinRecovery != value)
                {
                    _aidSpinRecovery = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        /// <summary>
        /// Show only servers that has this Aid Auto Pitstop enabled.
        /// </summary>
        /// <remarks>Setting this to ThreeState.Enabled means that only servers that has pitstop on will show,
        /// and setting it to ThreeState.Disabled means that only servers that does not have pitstop on will
        /// show. Setting it to ThreeState.Ignored means that it won't matter whether or not the server has pitstop
        /// on.</remarks>
        public ThreeState AidAutoPitstop
        {
            get
            {
                return _aidAutoPitstop;
            }
            set
            {
                if (_aidAutoPitstop != value)
                {
                    _aidAutoPitstop = value;
                    tryFilterUpdated(new EventArgs());
                }
            }
        }
        #endregion Aids
        #endregion Properties
        #region Members
        /// <summary>
        /// Create a new filter with specified name. Which would have to be unique in order
        /// to separate this filter from others.
        /// </summary>
        /// <param name="name">Name of the filter.</param>
        public RFactorServerInfoFilter(string name)
        {
            // The six sets are created before SetDefaults runs, because SetDefaults calls the
            // Set*Filter methods, which read them.
            _name = name;
            _tracksDoFilter = new Hashtable();
            _tracksDontFilter = new Hashtable();
            _modsDoFilter = new Hashtable();
            _modsDontFilter = new Hashtable();
            _carClassesDoFilter = new Hashtable();
            _carClassesDontFilter = new Hashtable();
            
            // Disable things by default.
            SetDefaults();
        }

        /// <summary>
        /// Sets the filtering for the tracks. A hashset fast lookup will be created of provided
        /// lists.
        /// </summary>
        /// <param name="doFilter">The tracks to filter.</param>
        /// <param name="dontFilter">The tracks to not filter.</param>
        public void SetTracksFilter(string[] doFilter, string[] dontFilter)
        {
            // Collects whether any set actually changed, so that at most one notice is sent per
            // call, however many names were passed.
            bool fire = false;
            // Names in doFilter are moved out of the don't-filter set, so a name is never in both
            // sets. If the same name is in both arrays, the dontFilter loop runs second and wins.
            foreach (string track in doFilter)
            {
                // Names already in the sets are skipped, not rejected. Passing duplicates is
                // harmless. Null arrays throw, and null keys make Hashtable throw.
                if (_tracksDontFilter.ContainsKey(track))
                {
                    _tracksDontFilter.Remove(track);
                    fire = true;
                }
                if (!_tracksDoFilter.ContainsKey(track))
                {
                    _tracksDoFilter.Add(track, null);
                    fire = true;
                }
            }
            // This adds names but never clears the existing ones. A name only leaves one set by
            // being added to the other one.
            foreach (string track in dontFilter)
            {
                if (_tracksDoFilter.ContainsKey(track))
                {
                    _tracksDoFilter.Remove(track);
                    fire = true;
                }
                if (!_tracksDontFilter.ContainsKey(track))
                {
                    _tracksDontFilter.Add(track, null);
                    fire = true;
                }
            }
            if (fire)
            {
                tryFilterUpdated(new EventArgs());
            }
        }

        /// <summary>
        /// Get an array of tracks that is currently set for being filtered.
        /// </summary>
        /// <returns></returns>
        public string[] GetTracksDoFilter()
        {
            // The order of the returned names follows Hashtable order, not the order in which they
            // were added.
            return (string[])new ArrayList(_tracksDoFilter.Keys).ToArray(typeof(string));
        }

        /// <summary>
        /// Get an array of tracks that is currently set for not being filtered.
        /// </summary>
        /// <returns></returns>
        public string[] GetTracksDontFilter()
        {
            return (string[])new ArrayList(_tracksDontFilter.Keys).ToArray(typeof(string));
        }

        /// <summary>
        /// Sets the filtering for the mods. A hashset fast lookup will be created of provided
        /// lists.
        /// </summary>
        /// <param name="doFilter">The mods to filter.</param>
        /// <param name="dontFilter">The mods to not filter.</param>
        public void SetModsFilter(string[] doFilter, string[] dontFilter)
        {
            // Works the same way as SetTracksFilter, but on the mod sets.
            bool fire = false;
            foreach (string mod in doFilter)
            {
                if (_modsDontFilter.ContainsKey(mod))
                {
                    _modsDontFilter.Remove(mod);
                    fire = true;
                }
                if (!_modsDoFilter.ContainsKey(mod))
                {
                    _modsDoFilter.Add(mod, null);
                    fire = true;
                }
            }
            foreach (string mod in dontFilter)
            {
                if (_modsDoFilter.ContainsKey(mod))
                {
                    _modsDoFilter.Remove(mod);
                    fire = true;
                }
                if (!_modsDontFilter.ContainsKey(mod))
                {
                    _modsDontFilter.Add(mod, null);
                    fire = true;
                }
            }
            if (fire)
            {
                tryFilterUpdated(new EventArgs());
            }
        }

        /// <summary>
        /// Get an array of mods that is currently set for being filtered.
        /// </summary>
        /// <returns></returns>
        public string[] GetModsDoFilter()
        {
            return (string[])new ArrayList(_modsDoFilter.Keys).ToArray(typeof(string));
        }

        /// <summary>
        /// Get an array of mods that is currently set for not being filtered.
        /// </summary>
        /// <returns></returns>
        public string[] GetModsDontFilter()
        {
            return (string[])new ArrayList(_modsDontFilter.Keys).ToArray(typeof(string));
        }

        /// <summary>
        /// Gets an array of car classes that is currently set for being filtered.
        /// </summary>
        /// <returns></returns>
        public string[] GetCarClassesDoFilter()
        {
            return (string[])new ArrayList(_carClassesDoFilter.Keys).ToArray(typeof(string));
        }

        /// <summary>
        /// Gets an array of car classes that is currently set for not being filtered.
        /// </summary>
        /// <returns></returns>
        public string[] GetCarClassesDontFilter()
        {
            return (string[])new ArrayList(_carClassesDontFilter.Keys).ToArray(typeof(string));
        }

        /// <summary>
        /// Sets the filtering for the car classes. A hashset fast lookup will be created of provided
        /// lists.
        /// </summary>
        /// <param name="doFilter">The car classes to filter.</param>
        /// <param name="dontFilter">The car classes to not filter.</param>
        public void SetCarClassesFilter(string[] doFilter, string[] dontFilter)
        {
            // Works the same way as SetTracksFilter, but on the car-class sets.
            bool fire = false;
            foreach (string carClass in doFilter)
            {
                if (_carClassesDontFilter.ContainsKey(carClass))
                {
                    _carClassesDontFilter.Remove(carClass);
                    fire = true;
                }
                if (!_carClassesDoFilter.ContainsKey(carClass))
                {
                    _carClassesDoFilter.Add(carClass, null);
                    fire = true;
                }
            }
            foreach (string carClass in dontFilter)
            {
                if (_carClassesDoFilter.ContainsKey(carClass))
                {
                    _carClassesDoFilter.Remove(carClass);
                    fire = true;
                }
                if (!_carClassesDontFilter.ContainsKey(carClass))
                {
                    _carClassesDontFilter.Add(carClass, null);
                    fire = true;
                }
            }
            if (fire)
            {
                tryFilterUpdated(new EventArgs());
            }
        }

        /// <summary>
        /// Sets default filter values, such a the filter to show everything.
        /// </summary>
        public void SetDefaults()
        {
            // Opens an edit, so the many resets below produce at most one FilterUpdated, sent at
            // EndEdit.
            BeginEdit();

            GameName = "";
            TracksFilterEnabled = false;
            // The arrays passed below are empty, so these calls change nothing. Track, mod and
            // car-class names that are already set stay in place.
            SetTracksFilter(new string[0], new string[0]);
            ModsFilterEnabled = false;
            SetModsFilter(new string[0], new string[0]);
            CarClassesFilterEnabled = false;
            SetCarClassesFilter(new string[0], new string[0]);
            MinimumAmountOfPlayers = 0;
            MinimumMaximumAmountOfPlayers = 0;
            // This line uses the setter, so it counts towards the one notice that EndEdit sends.
            Passworded = ThreeState.Ignored;
            FilterFullServers = false;
            Racecast = ThreeState.Ignored;
            AidInvulnerability = ThreeState.Ignored;
            AidAutoClutch = ThreeState.Ignored;
            AidAutoShift = ThreeState.Ignored;
            AidStabilityControl = ThreeState.Ignored;
            AidAntiLockBraking = ThreeState.Ignored;
            AidTractionControl = ThreeState.Ignored;
            AidSteeringHelp = ThreeState.Ignored;
            AidOppositeLock = ThreeState.Ignored;
            AidBrakingHelp = ThreeState.Ignored;
            AidSpinRecovery = ThreeState.Ignored;
            AidAutoPitstop = ThreeState.Ignored;

            // EndEdit sends a single notice if any setter above changed a value.
            EndEdit();
        }
        /// <summary>
        /// Check whether a given server passes the filter.
        /// </summary>
        /// <param name="server">Server to check.</param>
        /// <returns>true if server supplied has passed the filter, otherwise false.</returns>
        public bool IsServerFiltered(RFactorServerInfo server)
        {
            // Returns true when the server is excluded. The first rule that applies decides the
            // result, and later checks are not evaluated.
            if (server.NumberOfPlayers < _minimumAmountOfPlayers)
            {
                return true;
            }
            if (server.MaximumNumberOfPlayers < _minimumMaximumAmountOfPlayers)
            {
                return true;
            }
            // The full check only applies when FilterFullServers is on.
            if (server.NumberOfPlayers == server.MaximumNumberOfPlayers && _filterFullServers)
            {
                return true;
            }
            // A mod in the do-filter set always excludes the server. An unlisted mod is excluded
            // only when NewModsDefaultFiltered is set. A mod in the don't-filter set is never
            // excluded.
            if (_modsFilterEnabled)
            {
                if (_modsDoFilter.ContainsKey(server.ModName))
                {
                    return true;
                }
                if (_newModsDefaultFiltered && !_modsDontFilter.ContainsKey(server.ModName))
                {
                    return true;
                }
            }
            if (_tracksFilterEnabled)
            {
                if (_tracksDoFilter.ContainsKey(server.TrackName))
                {
                    return true;
                }
                if (_newTracksDefaultFiltered && !_tracksDontFilter.ContainsKey(server.TrackName))
                {
                    return true;
                }
            }
            #region Aids
            // Each aid rule compares the wanted state with whether that aid's bit is set in
            // server.Aids. Enabled requires the bit to be set and Disabled requires it to be
            // clear. For example, with AidAutoShift Enabled, a server whose Aids lacks the
            // aidAutoShift bit is excluded.
            if (_aidInvulnerability != ThreeState.Ignored)
            {
                if ((_aidInvulnerability == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.Invulnerability) > 0)
                {
                    return true;
                }
            }
            if (_aidAutoClutch != ThreeState.Ignored)
            {
                if ((_aidAutoClutch == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.AutoClutch) > 0)
                {
                    return true;
                }
            }
            if (_aidAutoShift != ThreeState.Ignored)
            {
                if ((_aidAutoShift == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.AutoShift) > 0)
                {
                    return true;
                }
            }
            if (_aidStabilityControl != ThreeState.Ignored)
            {
                if ((_aidStabilityControl == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.StabilityControl) > 0)
                {
                    return true;
                }
            }
            if (_aidAntiLockBraking != ThreeState.Ignored)
            {
                if ((_aidAntiLockBraking == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.AntiLockBraking) > 0)
                {
                    return true;
                }
            }
            if (_aidTractionControl != ThreeState.Ignored)
            {
                if ((_aidTractionControl == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.TractionControl) > 0)
                {
                    return true;
                }
            }
            if (_aidSteeringHelp != ThreeState.Ignored)
            {
                if ((_aidSteeringHelp == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.SteeringHelp) > 0)
                {
                    return true;
                }
            }
            if (_aidOppositeLock != ThreeState.Ignored)
            {
                if ((_aidOppositeLock == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.OppositeLock) > 0)
                {
                    return true;
                }
            }
            if (_aidBrakingHelp != ThreeState.Ignored)
            {
                if ((_aidBrakingHelp == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.BrakingHelp) > 0)
                {
                    return true;
                }
            }
            if (_aidSpinRecovery != ThreeState.Ignored)
            {
                if ((_aidSpinRecovery == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.SpinRecovery) > 0)
                {
                    return true;
                }
            }
            if (_aidAutoPitstop != ThreeState.Ignored)
            {
                if ((_aidAutoPitstop == ThreeState.Enabled) != ((int)server.Aids & (int)RFactorAids.AutoPitstop) > 0)
                {
                    return true;
                }
            }
            #endregion Aids
            #region CarClasses
            // The server is excluded only when every one of its car classes is filtered. A class
            // counts as filtered when it is in the do-filter set, or when it is unlisted and
            // NewCarClassesDefaultFiltered is set. A single class in the don't-filter set, or an
            // unlisted class while the default is off, keeps the server.
            if (_carClassesFilterEnabled)
            {
                // Starts as true, so a server that reports no car classes at all is excluded
                // whenever this filter is enabled.
                bool found = true;
                string[] carclasses = server.GetCarFilterClasses();
                // Stops at the first class that keeps the server, because the result can no longer
                // change after that.
                for (int i = 0; found && i < carclasses.Length; ++i)
                {
                    if (!_carClassesDoFilter.ContainsKey(carclasses[i]))
                    {
                        if (_carClassesDontFilter.ContainsKey(carclasses[i]) || !_newCarClassesDefaultFiltered)
                        {
                            found = false;
                        }
                    }
                }
                if (found)
                {
                    return true;
                }
            }
            #endregion CarClasses
            // An empty name turns this check off. The GameName setter turns null into "", so null
            // does not reach this line.
            if (_gameName != "")
            {
                if (_gameNameRegex == null)
                {
                    // Built on first use and cached until GameName changes. Matching ignores case
                    // and is not anchored, so the pattern can match any part of the server's game
                    // name.
                    _gameNameRegex = new Regex(_gameName, RegexOptions.IgnoreCase);
                }
                // An invalid pattern throws from the Regex constructor on the line above, on every
                // call, because the cache stays null.
                if (!(_gameNameRegex.IsMatch(server.GameName)))
                {
                    return true;
                }
            }
            if (_passworded != ThreeState.Ignored)
            {
                // This follows the same three-state rule as the aids, using the server's
                // Passworded flag.
                if ((_passworded == ThreeState.Enabled) != server.Passworded)
                {
                    return true;
                }
            }
            if (_racecast != ThreeState.Ignored)
            {
                if ((_racecast == ThreeState.Enabled) != server.Racecast)
                {
                    return true;
                }
            }
            // The server passed every active rule, so it is kept.
            return false;
        }
        #region Editing
        /// <summary>
        /// Begin editing this filter. Called EndEdit when done to fire
        /// any potential event.
        /// </summary>
        public void BeginEdit()
        {
            // The calls do not nest. The first EndEdit closes the edit, even if BeginEdit was
            // called several times.
            editing = true;
        }

        /// <summary>
        /// End editing this object. All changes to this filter should be completed
        /// and the EndEdit function should be called in order for events to fire.
        /// </summary>
        public void EndEdit()
        {
            // The edit is closed before the event is raised, so a handler that changes the filter
            // gets its own immediate notice.
            editing = false;
            if (updated)
            {
                onFilterUpdated(new EventArgs());
            }
            // The flag is cleared after the event, so a change made by a handler while it runs
            // does not leave a notice pending.
            updated = false;
        }
        #endregion Editing
        #region Filter Event
        private bool updated = false;
        private bool editing = false;
        private bool _newTracksDefaultFiltered = false;
        private bool _newModsDefaultFiltered = false;
        private bool _newCarClassesDefaultFiltered = false;
        private void tryFilterUpdated(EventArgs e)
        {
            // While an edit is open, the change is only recorded. EndEdit raises one event for any
            // number of changes.
            if (editing)
            {
                updated = true;
            }
            else
            {
                onFilterUpdated(new EventArgs());
            }
        }

        protected void onFilterUpdated(EventArgs e)
        {
            // Checks for null, because an event with no subscribers is null and calling it would
            // throw.
            if (FilterUpdated != null)
            {
                FilterUpdated(this, e);
            }
        }
        
        #endregion Filter Event
        /// <summary>
        /// Gets the name of the filter. It is a string so a RFactorServerInfoFilter
        /// instance can easily be converted to a string.
        /// </summary>
        /// <returns>Filter name.</returns>
        public override string ToString()
        {
            return _name;
        }
        public override bool Equals(object obj)
        {
            // Null or an object of any other type is not equal.
            RFactorServerInfoFilter o = obj as RFactorServerInfoFilter;
            return o != null && _name.Equals(o._name);
        }
        public override int GetHashCode()
        {
            // This uses the same field as Equals, so equal filters hash the same. The name must
            // not change while the filter is a key in a hashed collection.
            return _name.GetHashCode();
        }
        #endregion Members
    }
}
