/*
 * Copies an LfsServerInfoFilter into the form's controls and back again. Initialise fills the
 * controls through dataToUi, and any edit enables Set. Set runs uiToData, which first tests the
 * name as a regular expression and then writes every control into the filter. The
 * _localFilterChange flag stops the events raised while the controls are being filled from
 * enabling Set.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using syneRia.Modules.LfsUtil.Gui.Controls;

namespace syneRia.Modules.LfsUtil.Gui
{
	/// <summary>
	/// Edits the servers filter in place; "Set" writes every control back in one edit, so the
	/// Servers window refreshes once.
	/// </summary>
	public partial class FrmServersFilter : Form
	{
		/// <summary>
		/// The caller's filter, changed in place; it stays null until Initialise runs.
		/// </summary>
		private LfsServerInfoFilter _filter = null;
		/// <summary>
		/// True only while dataToUi runs, so filterControl_Changed leaves Set disabled.
		/// </summary>
		private bool _localFilterChange = false;

		public FrmServersFilter()
		{
			InitializeComponent();
		}

		public void Initialise(LfsServerInfoFilter filter)
		{
			if(filter == null)
			{
				throw new ArgumentException("filter can't be null.");
			}
			_filter = filter;
			dataToUi();
			// Set starts disabled because nothing has been edited yet.
			btnSet.Enabled = false;
		}

		/// <summary>
		/// The three-state boxes map Ignored to Indeterminate, Enabled to Checked and Disabled to
		/// Unchecked; each box's Tag names its filter property.
		/// </summary>
		private void dataToUi()
		{
			_localFilterChange = true;

			txtServerName.Text = _filter.Name;
			// Index 0 is "Any", which stands for Unknown, and every other track sits one past its
			// enum value, so track value 2 is index 3. Setting the track raises its
			// SelectedIndexChanged, which rebuilds the configuration list and selects "Any", so
			// the configuration has to be set after the track.
			cboTrack.SelectedIndex = (_filter.Track == LfsTrack.Unknown ? 0 : (int)_filter.Track + 1);
			// This uses the same one-step offset into the list that was just rebuilt, so
			// configuration 0 is index 1.
			cboTrackConfiguration.SelectedIndex = (_filter.TrackConfiguration == (int)LfsTrackConfiguration.Unknown ? 0 : _filter.TrackConfiguration + 1);
			cboTrackDirection.SelectedIndex = (_filter.TrackDirection == LfsTrackDirection.Unknown ? 0 : (int)_filter.TrackDirection + 1);
			numMinAmountJoined.Value = _filter.MinimumAmountJoined;
			numMinAmountAllowed.Value = _filter.MinimumAmountAllowed;
			chkFilterFullServers.Checked = _filter.FilterFullServers;
			numMinQualifyLength.Value = _filter.MinimumQualifyLength;
			numMinRaceLengthLaps.Value = _filter.MinimumRaceLengthLaps;
			numMinRaceLengthHours.Value = _filter.MinimumRaceLengthHours;

			foreach(ChkBase chk in _threeStateBoxes)
			{
				LfsServerInfoFilter.ThreeState state = (LfsServerInfoFilter.ThreeState)typeof(LfsServerInfoFilter).GetProperty((string)chk.Tag).GetValue(_filter, null);
				chk.CheckState = (state == LfsServerInfoFilter.ThreeState.Ignored ?
					CheckState.Indeterminate :
					(state == LfsServerInfoFilter.ThreeState.Enabled ? CheckState.Checked : CheckState.Unchecked));
			}

			_localFilterChange = false;
		}

		/// <summary>
		/// Returns false, leaving the filter as it was, when the name is no valid regular
		/// expression.
		/// </summary>
		private bool uiToData()
		{
			try
			{
				// The Regex is built only to test the pattern and is then discarded; a bad pattern
				// raises ArgumentException.
				new Regex(txtServerName.Text);
			}
			catch(ArgumentException ex)
			{
				MessageBox.Show(this, "The server name is not a valid regular expression: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Only a valid pattern gets here, so a bad name never opens an edit. From here the
			// offsets of dataToUi are reversed, so index 3 maps back to track value 2.
			_filter.BeginEdit();

			_filter.Name = txtServerName.Text;
			_filter.Track = (cboTrack.SelectedIndex == 0 ? LfsTrack.Unknown : (LfsTrack)(cboTrack.SelectedIndex - 1));
			_filter.TrackConfiguration = (cboTrackConfiguration.SelectedIndex == 0 ? (int)LfsTrackConfiguration.Unknown : cboTrackConfiguration.SelectedIndex - 1);
			_filter.TrackDirection = (cboTrackDirection.SelectedIndex == 0 ? LfsTrackDirection.Unknown : (LfsTrackDirection)(cboTrackDirection.SelectedIndex - 1));
			_filter.MinimumAmountJoined = (int)numMinAmountJoined.Value;
			_filter.MinimumAmountAllowed = (int)numMinAmountAllowed.Value;
			_filter.FilterFullServers = chkFilterFullServers.Checked;
			_filter.MinimumQualifyLength = (int)numMinQualifyLength.Value;
			_filter.MinimumRaceLengthLaps = (int)numMinRaceLengthLaps.Value;
			_filter.MinimumRaceLengthHours = (int)numMinRaceLengthHours.Value;

			foreach(ChkBase chk in _threeStateBoxes)
			{
				typeof(LfsServerInfoFilter).GetProperty((string)chk.Tag).SetValue(_filter, (chk.CheckState == CheckState.Indeterminate ?
					LfsServerInfoFilter.ThreeState.Ignored :
					(chk.CheckState == CheckState.Checked ? LfsServerInfoFilter.ThreeState.Enabled : LfsServerInfoFilter.ThreeState.Disabled)), null);
			}

			_filter.EndEdit();
			return true;
		}
	}
}
