/*
 * Edits a collection of saved server filters in a form that keeps one filter open for editing.
 * Initialise must be called after construction: it fills cboFilters, picks the filter to edit, and
 * loads it into the controls. dataToUi copies the edited filter into the controls and uiToData
 * copies them back. Both raise _localFilterChange so that the change events the controls fire do
 * not mark the filter as modified. In the track, mod and car-class lists a checked item means "not
 * filtered" and an unchecked item means "filtered". The items listed are the distinct names found
 * on the server infos RFactorUtil currently holds.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace syneRia.Modules.RFactorUtil.Gui {
    public partial class FrmServersFilter : Form {

        #region Filter editing
		private const string newFilterName = "< new filter >";
		/// <summary>
		/// initFilters finds the stored default filter by comparing names with this string.
		/// lnkRemoveFilter and lnkClearFilter give this name to any replacement default they
		/// create.
		/// </summary>
		private const string defaultFilterName = "< default >";

		/// <summary>
		/// Only builds the controls. Initialise has to run before the form is used, because
		/// dataToUi and the event handlers dereference _filters, _editingFilter and _rFactorUtil.
		/// </summary>
		public FrmServersFilter() {
			InitializeComponent();
		}

        /// <summary>
        /// Throws ArgumentException when either argument is null. initFilters must run before
        /// initControls, because dataToUi reads the _editingFilter that initFilters sets.
        /// </summary>
        public void Initialise(RFactorServerInfoFilters filters, RFactorUtil rFactorUtil) {
		    if (filters == null || rFactorUtil == null) {
				throw new ArgumentException("filter and rFactorUtil can't be null.");
			}
			_filters = filters;
			_rFactorUtil = rFactorUtil;

            initFilters();
            initControls();
		}

        private void initFilters() {
			// Built in advance but only stored when the collection holds no default filter and no
			// filter is active.
			RFactorServerInfoFilter newFilter = new RFactorServerInfoFilter(defaultFilterName);
            // While this flag is set, cboFilters_SelectedIndexChanged does nothing. That stops the
            // clear and the SelectedItem assignments below from saving and switching filters as if
            // the user had picked one.
            _localFiltersSelectedIndexChanged = true;
            cboFilters.BeginUpdate();
			cboFilters.Items.Clear();

			RFactorServerInfoFilter[] filters = _filters.GetFilters();
			foreach(RFactorServerInfoFilter filter in filters) {
				cboFilters.Items.Add(filter);
				// Each match overwrites the previous one, so if several stored filters carry the
				// default name, the last one returned by GetFilters wins.
				if (filter.Name == defaultFilterName) {
					_defaultFilter = filter;
				}
			}

            // A default filter is created and stored only when none is stored and none is
            // active. The first time this runs, the collection therefore gains one.
            if (_defaultFilter == null && _filters.ActiveFilter == null) {
				_defaultFilter = newFilter;
                _filters.AddFilter(newFilter);
				cboFilters.Items.Add(newFilter);
			}

			cboFilters.EndUpdate();

			// With no active filter, editing starts on the stored default. Otherwise it
			// starts on the active filter, so the window opens showing what is in force.
			if (_filters.ActiveFilter == null) {
				// If a filter is active but none has the default name, _defaultFilter stays null
				// here. lnkClearFilter creates one later when needed.
				cboFilters.SelectedItem = _defaultFilter;
				_editingFilter = _defaultFilter;
			} else {
				cboFilters.SelectedItem = _filters.ActiveFilter;
                _editingFilter = _filters.ActiveFilter;
			}
            _localFiltersSelectedIndexChanged = false;
       }

        private void refreshFilters() {
            _localFiltersSelectedIndexChanged = true;
            cboFilters.Items.Clear();
			cboFilters.Items.AddRange(_filters.GetFilters());

            cboFilters.SelectedItem = _editingFilter;
            dataToUi();
			_localFiltersSelectedIndexChanged = false;
		}

        private void initControls() {
			refreshControls();
		}

		/// <summary>
		/// Disables Set because the controls now match the stored filter. Any edit re-enables it
		/// through setFilterChanged.
		/// </summary>
		private void refreshControls() {
			dataToUi();
			btnSet.Enabled = false;
		}

		/// <summary>
		/// Collects distinct track names, using a Hashtable as a set. For example, servers on
		/// tracks A, B and A give { A, B }. The order of the keys is arbitrary, but lstTracks is
		/// Sorted, so the list displays alphabetically.
		/// </summary>
		private string[] getTracksList() {
			Hashtable trackNames = new Hashtable();

			foreach(RFactorServerInfo si in _rFactorUtil.GetServerInfos()) {
				if (!trackNames.ContainsKey(si.TrackName)) {
					trackNames.Add(si.TrackName, null);
				}
			}

			return (string[])new ArrayList(trackNames.Keys).ToArray(typeof(string));
		}

        /// <summary>
        /// Same distinct-name collection as getTracksList, applied to each server's ModName.
        /// </summary>
        private string[] getModsList() {
			Hashtable modNames = new Hashtable();

			foreach(RFactorServerInfo si in _rFactorUtil.GetServerInfos()) {
				if (!modNames.ContainsKey(si.ModName)) {
					modNames.Add(si.ModName, null);
				}
			}

			return (string[])new ArrayList(modNames.Keys).ToArray(typeof(string));
		}

		/// <summary>
		/// Unlike the single-valued track and mod names, each server can contribute several car
		/// classes. The arrays from GetCarFilterClasses are merged into one distinct set.
		/// </summary>
		private string[] getCarClassesList() {
		    Hashtable carClasses = new Hashtable();

            foreach (RFactorServerInfo si in _rFactorUtil.GetServerInfos()) {
                string[] carNames = si.GetCarFilterClasses();
                foreach (string carName in carNames) {
                    if (!carClasses.ContainsKey(carName)) {
                        carClasses.Add(carName, null);
                    }
                }
            }

            return (string[])new ArrayList(carClasses.Keys).ToArray(typeof(string));
		}

		/// <summary>
		/// Rebuilds every control from _editingFilter. With _localFilterChange set, each
		/// CheckedChanged, ItemCheck and ValueChanged fired here reaches setFilterChanged without
		/// setting _filterChanged or enabling Set.
		/// </summary>
		private void dataToUi() {
		    _localFilterChange = true;

            txtServerName.Text = _editingFilter.GameName;

		    chkTracks.Checked = _editingFilter.TracksFilterEnabled;
            menuItemFilterNewTracksByDefault.Checked = _editingFilter.NewTracksDefaultFiltered;
            // The list is rebuilt from the servers now known. Names stored in the filter that no
            // current server uses are not shown; the allTracksHt lookups skip them, so IndexOf is
            // never -1 when passed to SetItemChecked.
            string[] allTracks = getTracksList();
			Hashtable allTracksHt = new Hashtable();
			string[] tracksFiltered = _editingFilter.GetTracksDoFilter();
			string[] tracksNotFiltered = _editingFilter.GetTracksDontFilter();
			lstTracks.BeginUpdate();
			lstTracks.Items.Clear();
			Hashtable addedTracks = new Hashtable();

			foreach(string track in allTracks) {
				lstTracks.Items.Add(track);
				allTracksHt.Add(track, null);
			}

			//Items in the filteredTracks list are checked false
			foreach(string track in tracksFiltered) {
				if (allTracksHt.ContainsKey(track)) {
					lstTracks.SetItemChecked(lstTracks.Items.IndexOf(track), false);
					addedTracks.Add(track, null);
				}
			}

			//Items in the notFilteredTracks list are checked true
			foreach(string track in tracksNotFiltered) {
				if (allTracksHt.ContainsKey(track)) {
					lstTracks.SetItemChecked(lstTracks.Items.IndexOf(track), true);
					addedTracks.Add(track, null);
				}
			}

			//Tracks not added earlier are checked acording to
			//the NewTracksDefaultFiltered property
            if (!_editingFilter.NewTracksDefaultFiltered) {
				foreach(string track in allTracks) {
					if (!addedTracks.ContainsKey(track)) {
						lstTracks.SetItemChecked(lstTracks.Items.IndexOf(track), true);
					}
				}
			}

			lstTracks.EndUpdate();

			// Mods follow the same three passes as tracks: explicitly filtered, explicitly not
			// filtered, then unlisted names checked unless new mods are filtered by default.
			chkMod.Checked = _editingFilter.ModsFilterEnabled;
            menuItemFilterNewModsByDefault.Checked = _editingFilter.NewModsDefaultFiltered;
			{
			string[] allMods = getModsList();
			Hashtable allModsHt = new Hashtable();
			string[] modsFiltered = _editingFilter.GetModsDoFilter();
			string[] modsNotFiltered = _editingFilter.GetModsDontFilter();
			lstMods.BeginUpdate();
			lstMods.Items.Clear();
			Hashtable addedMods = new Hashtable();

				foreach(string mod in allMods) {
					lstMods.Items.Add(mod);
					allModsHt.Add(mod, null);
				}

				//Items in the modsFiltered list are checked false
				foreach(string mod in modsFiltered) {
					if (allModsHt.ContainsKey(mod)) {
						lstMods.SetItemChecked(lstMods.Items.IndexOf(mod), false);
						addedMods.Add(mod, null);
					}
				}

				//Items in the modsNotFiltered list are checked true
				foreach(string mod in modsNotFiltered) {
					if (allModsHt.ContainsKey(mod)) {
						lstMods.SetItemChecked(lstMods.Items.IndexOf(mod), true);
						addedMods.Add(mod, null);
					}
				}

				//mods not added earlier are checked acording to
				//the NewModsDefaultFiltered property
				if (!_editingFilter.NewModsDefaultFiltered) {
					foreach(string mod in allMods) {
						if (!addedMods.ContainsKey(mod)) {
							lstMods.SetItemChecked(lstMods.Items.IndexOf(mod), true);
					}
				}
			}

			lstMods.EndUpdate();
			}
            // Car classes use the same three-pass scheme as tracks and mods, over the merged class
            // names from getCarClassesList.
            chkCarClasses.Checked = _editingFilter.CarClassesFilterEnabled;
            menuItemFilterNewCarClassesByDefault.Checked = _editingFilter.NewCarClassesDefaultFiltered;
			{
			string[] allCarClasses = getCarClassesList();
			Hashtable allCarClassesHt = new Hashtable();
			string[] carClassesFiltered = _editingFilter.GetCarClassesDoFilter();
			string[] carClassesNotFiltered = _editingFilter.GetCarClassesDontFilter();
			lstCarClasses.BeginUpdate();
			lstCarClasses.Items.Clear();
			Hashtable addedCarClasses = new Hashtable();

			foreach(string carClass in allCarClasses) {
				lstCarClasses.Items.Add(carClass);
				allCarClassesHt.Add(carClass, null);
			}

			//Items in the CarClassesFiltered list are checked false
			foreach(string carClass in carClassesFiltered) {
				if (allCarClassesHt.ContainsKey(carClass)) {
					lstCarClasses.SetItemChecked(lstCarClasses.Items.IndexOf(carClass), false);
					addedCarClasses.Add(carClass, null);
				}
			}

			//Items in the CarClassesNotFiltered list are checked true
			foreach(string carClass in carClassesNotFiltered) {
				if (allCarClassesHt.ContainsKey(carClass)) {
					lstCarClasses.SetItemChecked(lstCarClasses.Items.IndexOf(carClass), true);
					addedCarClasses.Add(carClass, null);
				}
			}

			//Car classes not added earlier are checked acording to
			//the NewCarClassesDefaultFiltered property
			if (!_editingFilter.NewCarClassesDefaultFiltered) {
				foreach(string carClass in allCarClasses) {
					if (!addedCarClasses.ContainsKey(carClass)) {
						lstCarClasses.SetItemChecked(lstCarClasses.Items.IndexOf(carClass), true);
					}
				}
			}

			lstCarClasses.EndUpdate();
			}
			// Both spinners have the default minimum of 0 and a designer maximum of 50.
			// NumericUpDown throws ArgumentOutOfRangeException if a stored count lies outside 0 to
			// 50.
			numMinAmountOfRacers.Value = _editingFilter.MinimumAmountOfPlayers;
            numMinAmountOfServerSize.Value = _editingFilter.MinimumMaximumAmountOfPlayers;
            chkFilterFullServers.Checked = _editingFilter.FilterFullServers;

            // Maps the filter's three states to the check box: Ignored becomes Indeterminate,
            // Enabled becomes Checked, and any other value becomes Unchecked. uiToData applies the
            // reverse mapping.
            chkPrivate.CheckState = (_editingFilter.Passworded == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.Passworded == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkRacecast.CheckState = (_editingFilter.Racecast == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.Racecast == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));

            chkAidAntiLockBraking.CheckState = (_editingFilter.AidAntiLockBraking == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidAntiLockBraking == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidAutoClutch.CheckState = (_editingFilter.AidAutoClutch == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidAutoClutch == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidAutoPitStop.CheckState = (_editingFilter.AidAutoPitstop == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidAutoPitstop == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidAutoShifting.CheckState = (_editingFilter.AidAutoShift == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidAutoShift == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidBrakingHelp.CheckState = (_editingFilter.AidBrakingHelp == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidBrakingHelp == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidInvulnerability.CheckState = (_editingFilter.AidInvulnerability == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidInvulnerability == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidOppositeLock.CheckState = (_editingFilter.AidOppositeLock == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidOppositeLock == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidSpinRecovery.CheckState = (_editingFilter.AidSpinRecovery == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidSpinRecovery == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidStabilityControl.CheckState = (_editingFilter.AidStabilityControl == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidStabilityControl == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidSteeringHelp.CheckState = (_editingFilter.AidSteeringHelp == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidSteeringHelp == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
            chkAidTractionControl.CheckState = (_editingFilter.AidTractionControl == RFactorServerInfoFilter.ThreeState.Ignored ?
                CheckState.Indeterminate :
                (_editingFilter.AidTractionControl == RFactorServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));

            // Cleared only at the end, so that every control assignment above counts as a local
            // change.
            _localFilterChange = false;
		}

        /// <summary>
        /// Writes every control back into _editingFilter between BeginEdit and EndEdit. saveFilter
        /// calls it after clearing _filterChanged. The guard flag stops events from re-marking the
        /// filter during the copy.
        /// </summary>
        private void uiToData() {
            _localFilterChange = true;

            _editingFilter.BeginEdit();

            _editingFilter.GameName = txtServerName.Text;

            _editingFilter.TracksFilterEnabled = chkTracks.Checked;
			_editingFilter.NewTracksDefaultFiltered = menuItemFilterNewTracksByDefault.Checked;
			ArrayList notFilteredTracks = new ArrayList();
			ArrayList filteredTracks = new ArrayList();
			// Every listed name goes into one of the two arrays. For example, A unchecked with B
			// and C checked gives SetTracksFilter({ A }, { B, C }). After a save, the "new by
			// default" flag therefore only matters for names that first appear later.
			for(int i = 0; i < lstTracks.Items.Count; i++) {
				// The cast holds because dataToUi adds only strings to this list.
				string track = (string)lstTracks.Items[i];
				if (lstTracks.GetItemChecked(i)) {
					notFilteredTracks.Add(track);
				} else {
					filteredTracks.Add(track);
				}
			}
            _editingFilter.SetTracksFilter((string[])filteredTracks.ToArray(typeof(string)), (string[])notFilteredTracks.ToArray(typeof(string)));

			_editingFilter.ModsFilterEnabled = chkMod.Checked;
			_editingFilter.NewModsDefaultFiltered = menuItemFilterNewModsByDefault.Checked;
			ArrayList notFilteredMods = new ArrayList();
			ArrayList filteredMods = new ArrayList();
			for(int i = 0; i < lstMods.Items.Count; i++) {
				string mod = (string)lstMods.Items[i];
				if (lstMods.GetItemChecked(i)) {
					notFilteredMods.Add(mod);
				} else {
					filteredMods.Add(mod);
				}
			}
            _editingFilter.SetModsFilter((string[])filteredMods.ToArray(typeof(string)),(string[])notFilteredMods.ToArray(typeof(string)));

            _editingFilter.CarClassesFilterEnabled = chkCarClasses.Checked;
			_editingFilter.NewCarClassesDefaultFiltered = menuItemFilterNewCarClassesByDefault.Checked;
			ArrayList notFilteredCarClasses = new ArrayList();
			ArrayList filteredCarClasses = new ArrayList();
			for (int i = 0; i < lstCarClasses.Items.Count; i++) {
				string carClass = (string)lstCarClasses.Items[i];
				if (lstCarClasses.GetItemChecked(i)) {
					notFilteredCarClasses.Add(carClass);
				} else {
					filteredCarClasses.Add(carClass);
				}
			}
            _editingFilter.SetCarClassesFilter((string[])filteredCarClasses.ToArray(typeof(string)),(string[])notFilteredCarClasses.ToArray(typeof(string)));

            // The spinners keep values between 0 and 50, so the decimal-to-int casts cannot
            // overflow.
            _editingFilter.MinimumAmountOfPlayers = (int)numMinAmountOfRacers.Value;
            _editingFilter.MinimumMaximumAmountOfPlayers = (int)numMinAmountOfServerSize.Value;
            _editingFilter.FilterFullServers = chkFilterFullServers.Checked;

            // Indeterminate maps to Ignored, Checked to Enabled, and Unchecked to Disabled. This
            // mirrors the mapping in dataToUi, so a save followed by a load gives back the same
            // check states.
            _editingFilter.Passworded = (chkPrivate.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkPrivate.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.Racecast = (chkRacecast.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkRacecast.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));

            _editingFilter.AidAntiLockBraking = (chkAidAntiLockBraking.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidAntiLockBraking.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidAutoClutch = (chkAidAutoClutch.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidAutoClutch.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidAutoPitstop = (chkAidAutoPitStop.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidAutoPitStop.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidAutoShift = (chkAidAutoShifting.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidAutoShifting.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidBrakingHelp = (chkAidBrakingHelp.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidBrakingHelp.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidInvulnerability = (chkAidInvulnerability.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidInvulnerability.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidOppositeLock = (chkAidOppositeLock.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidOppositeLock.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidSpinRecovery = (chkAidSpinRecovery.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidSpinRecovery.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidStabilityControl = (chkAidStabilityControl.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidStabilityControl.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidSteeringHelp = (chkAidSteeringHelp.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidSteeringHelp.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));
            _editingFilter.AidTractionControl = (chkAidTractionControl.CheckState == CheckState.Indeterminate ?
                RFactorServerInfoFilter.ThreeState.Ignored :
                (chkAidTractionControl.CheckState == CheckState.Checked ? RFactorServerInfoFilter.ThreeState.Enabled : RFactorServerInfoFilter.ThreeState.Disabled));

			_editingFilter.EndEdit();
		    
            _localFilterChange = false;
        }

        #endregion
    }
}
