/*
 * Shows one race server's details in a read-only Windows Forms window and keeps them in step with
 * a server info object. After construction, Initialise binds an LfsServerInfo and an LfsUtil,
 * subscribes prebuilt delegates to their change and fetch events, and fills every field once. Each
 * later change event reruns only the refresh method for the fields it affects. Rules and
 * allowed-car bitmasks are decoded into locked check boxes. Two links hand actions to LfsUtil:
 * joining the shown server, and refreshing the race list, where a failure is reported only if this
 * form asked for the refresh.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace syneRia.Modules.LfsUtil.Gui
{
    /// <summary>
    /// Besides its controls, the form holds only references to the bound server info and LfsUtil
    /// plus a refresh flag, and recomputes every displayed value from _serverInfo.
    /// </summary>
    public class FrmServer : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        /// <summary>
        /// Each car check box shows one bit of _serverInfo.AllowedCars and is written only inside
        /// refreshCarsAllowed.
        /// </summary>
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedXFG;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedXRG;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedXRT;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedRB4;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedFXO;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedLX4;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedMRT;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedLX6;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedFOX;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedFZ5;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedRAC;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedUF1;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedFZR;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedXRR;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedFXR;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedFO8;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedUFR;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkCarAllowedXFR;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtRacers;
        private System.Windows.Forms.TextBox txtServerName;
        private System.Windows.Forms.TextBox txtServerVersion;
        private System.Windows.Forms.TextBox txtTrack;
        private System.Windows.Forms.TextBox txtOccupation;
        /// <summary>
        /// Each rule check box shows one bit of _serverInfo.Rules; the Qualify bit also decides
        /// whether txtRaceQuallyLength shows qualify minutes.
        /// </summary>
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkRuleCanSelect;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkRuleCanVote;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkRuleMidRaceJoin;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkRuleModified;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkRuleMustPit;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkRulePrivate;
        private syneRia.Modules.LfsUtil.Gui.Controls.ChkBase chkRuleQualify;
        private System.Windows.Forms.TextBox txtRaceQuallyLength;

        /// <summary>
        /// These delegates are built once in initEventHandlers and kept, so setEventHandlers and
        /// removeEventHandlers pass the very same instances to the server info's Set and Remove
        /// methods.
        /// </summary>
        private EventHandler serverTypeChangedEventHandler
            = null;
        private EventHandler versionNumberChangedEventHandler
            = null;
        private EventHandler versionLetterChangedEventHandler
            = null;
        private EventHandler trackChangedEventHandler
            = null;
        private EventHandler maximumPlayersChangedEventHandler
            = null;
        private EventHandler allowedCarsChangedEventHandler
            = null;
        private EventHandler rulesChangedEventHandler
            = null;
        private EventHandler raceLengthChangedEventHandler
            = null;
        private EventHandler qualifyMinutesChangedEventHandler
            = null;
        private EventHandler racersChangedEventHandler
            = null;
        private EventHandler onlineChangedEventHandler
            = null;
        private EventHandler lastRefreshChangedEventHandler
            = null;
        /// <summary>
        /// The two fetch handlers go on LfsUtil's race list events rather than on the server info,
        /// and are attached and detached together with the server info handlers.
        /// </summary>
        private EventHandler _raceListFetchStartedEventHandler
            = null;
        private RaceListFetchEndedEventHandler _raceListFetchEndedEventHandler
            = null;
        private System.Windows.Forms.LinkLabel lnkJoinServer;
        private System.Windows.Forms.LinkLabel lnkRefresh;

        /// <summary>
        /// Null until Initialise receives a non-null server info; the refresh methods, change
        /// handlers and setEventHandlers all dereference it without a check.
        /// </summary>
        private LfsServerInfo _serverInfo;
        /// <summary>
        /// Assigned only together with a new _serverInfo in Initialise, so a call that passes the
        /// same server info with a different LfsUtil keeps the old LfsUtil bound.
        /// </summary>
        private LfsUtil _lfsUtil;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Construction only builds the controls and delegates; no values are shown until
        /// Initialise binds a server info.
        /// </summary>
        public FrmServer()
        {
            InitializeComponent();
            // The delegates must exist before Initialise runs setEventHandlers, otherwise null
            // handlers would be passed to the server info and LfsUtil.
            initEventHandlers();
        }
        private void initEventHandlers()
        {
            serverTypeChangedEventHandler = new EventHandler(
                _serverInfo_serverTypeChanged
                );
            versionNumberChangedEventHandler = new EventHandler(
                _serverInfo_versionNumberChanged
                );
            versionLetterChangedEventHandler = new EventHandler(
                _serverInfo_versionLetterChanged
                );
            trackChangedEventHandler = new EventHandler(
                _serverInfo_trackChanged
                );
            maximumPlayersChangedEventHandler = new EventHandler(
                _serverInfo_maximumPlayersChanged
                );
            allowedCarsChangedEventHandler = new EventHandler(
                _serverInfo_allowedCarsChanged
                );
            rulesChangedEventHandler = new EventHandler(
                _serverInfo_rulesChanged
                );
            raceLengthChangedEventHandler = new EventHandler(
                _serverInfo_raceLengthChanged
                );
            qualifyMinutesChangedEventHandler = new EventHandler(
                _serverInfo_qualifyMinutesChanged
                );
            racersChangedEventHandler = new EventHandler(
                _serverInfo_racersChanged
                );
            onlineChangedEventHandler = new EventHandler(
                _serverInfo_onlineChanged
                );
            lastRefreshChangedEventHandler = new EventHandler(
                _serverInfo_lastRefreshChanged
                );
            _raceListFetchStartedEventHandler = new EventHandler(
                _lfsUtil_RaceListFetchStarted
                );
            _raceListFetchEndedEventHandler = new RaceListFetchEndedEventHandler(
                _lfsUtil_RaceListFetchEnded
                );
        }

        /// <summary>
        /// Binds this window to a server info and LfsUtil, then fills every field once; from then
        /// on the subscribed events keep the fields current. The module only supplies the window
        /// icon and may be null, in which case the icon is left unchanged.
        /// </summary>
        public void Initialise(LfsUtilModule module, LfsServerInfo serverInfo, LfsUtil lfsUtil)
        {
            if (module != null)
            {
                this.Icon = module.IconLfs;
            }
            // Rebinding is skipped when the same server info is passed again, so repeated calls
            // neither double-subscribe nor repaint needlessly. A null server info keeps the
            // current binding, LfsUtil included.
            if (serverInfo != null && serverInfo != _serverInfo)
            {
                // Handlers must come off the old server info and LfsUtil before the fields are
                // replaced, because removeEventHandlers works on whatever they hold at the time of
                // the call.
                if (_serverInfo != null)
                {
                    removeEventHandlers();
                }
                _lfsUtil = lfsUtil;
                _serverInfo = serverInfo;
                setEventHandlers();
                // Every refresh call reads _serverInfo, so they must follow the assignment above.
                refreshServerName();
                refreshServerVersion();
                refreshTrack();
                refreshOccupation();
                refreshRaceQuallyLength();
                refreshRules();
                refreshCarsAllowed();
                refreshRacers();
                // An offline server starts with a disabled join link; lnkJoinServer_LinkClicked
                // does not check the online state itself.
                this.lnkJoinServer.Enabled = _serverInfo.Online;
            }
        }
        /// <summary>
        /// Subscribes one handler per server info change event plus the two LfsUtil fetch events;
        /// removeEventHandlers mirrors this list, so any event added here needs its removal added
        /// there too.
        /// </summary>
        private void setEventHandlers()
        {
            _serverInfo.SetAllowedCarsChangedEventHandler(
                allowedCarsChangedEventHandler
                );
            _serverInfo.SetMaximumPlayersChangedEventHandler(
                maximumPlayersChangedEventHandler
                );
            _serverInfo.SetQualifyMinutesChangedEventHandler(
                qualifyMinutesChangedEventHandler
                );
            _serverInfo.SetRaceLengthChangedEventHandler(
                raceLengthChangedEventHandler
                );
            _serverInfo.SetRacersChangedEventHandler(
                racersChangedEventHandler
                );
            _serverInfo.SetRulesChangedEventHandler(
                rulesChangedEventHandler
                );
            _serverInfo.SetServerTypeChangedEventHandler(
                serverTypeChangedEventHandler
                );
            _serverInfo.SetTrackChangedEventHandler(
                trackChangedEventHandler
                );
            _serverInfo.SetVersionLetterChangedEventHandler(
                versionLetterChangedEventHandler
                );
            _serverInfo.SetVersionNumberChangedEventHandler(
                versionNumberChangedEventHandler
                );
            _serverInfo.SetOnlineChangedEventHandler(
                onlineChangedEventHandler
                );
            _serverInfo.SetLastRefreshChangedEventHandler(
                lastRefreshChangedEventHandler
                );
            _lfsUtil.RaceListFetchStarted += _raceListFetchStartedEventHandler;
            _lfsUtil.RaceListFetchEnded += _raceListFetchEndedEventHandler;
        }
        /// <summary>
        /// Mirrors setEventHandlers and dereferences both _serverInfo and _lfsUtil without a null
        /// check, so it needs a bound server info and LfsUtil.
        /// </summary>
        private void removeEventHandlers()
        {
            _serverInfo.RemoveAllowedCarsChangedEventHandler(
                allowedCarsChangedEventHandler
                );
            _serverInfo.RemoveMaximumPlayersChangedEventHandler(
                maximumPlayersChangedEventHandler
                );
            _serverInfo.RemoveQualifyMinutesChangedEventHandler(
                qualifyMinutesChangedEventHandler
                );
            _serverInfo.RemoveRaceLengthChangedEventHandler(
                raceLengthChangedEventHandler
                );
            _serverInfo.RemoveRacersChangedEventHandler(
                racersChangedEventHandler
                );
            _serverInfo.RemoveRulesChangedEventHandler(
                rulesChangedEventHandler
                );
            _serverInfo.RemoveServerTypeChangedEventHandler(
                serverTypeChangedEventHandler
                );
            _serverInfo.RemoveTrackChangedEventHandler(
                trackChangedEventHandler
                );
            _serverInfo.RemoveVersionLetterChangedEventHandler(
                versionLetterChangedEventHandler
                );
            _serverInfo.RemoveVersionNumberChangedEventHandler(
                versionNumberChangedEventHandler
                );
            _serverInfo.RemoveOnlineChangedEventHandler(
                onlineChangedEventHandler
                );
            _serverInfo.RemoveLastRefreshChangedEventHandler(
                lastRefreshChangedEventHandler
                );
            _lfsUtil.RaceListFetchStarted -= _raceListFetchStartedEventHandler;
            _lfsUtil.RaceListFetchEnded -= _raceListFetchEndedEventHandler;
        }

        /// <summary>
        /// The window title combines the name with colour codes stripped and trimmed, the online
        /// state and the last refresh time. DateTime.MinValue marks "never refreshed": with it the
        /// title ends "(no update done yet)", otherwise "(latest update: " plus the local long time
        /// string and ")". For example, a name "  Test  " on an online server never refreshed gives
        /// "Test - online (no update done yet)".
        /// </summary>
        private void refreshServerName()
        {
            this.Text = LfsCommon.stripColorCodes(_serverInfo.Name).Trim()
                + " - "
                + (_serverInfo.Online ? "online" : "offline")
                + " ("
                + (_serverInfo.LastRefresh.Equals(DateTime.MinValue) ? "no update done yet)" : "latest update: "+ _serverInfo.LastRefresh.ToLongTimeString() + ")");
            // The name box gets the same stripped and trimmed name, without the status suffix.
            txtServerName.Text = LfsCommon.stripColorCodes(_serverInfo.Name).Trim();
        }

        /// <summary>
        /// The number and letter are joined with no separator after the type string and " - ", so
        /// number 3 and letter 'b' end the text with "3b".
        /// </summary>
        private void refreshServerVersion()
        {
            txtServerVersion.Text = EnumUtil.ServerTypeToString(_serverInfo.Type)
                + " - "
                + _serverInfo.VersionNumber.ToString()
                + _serverInfo.VersionLetter.ToString();
        }
        /// <summary>
        /// The text comes entirely from the Track value's own ToString.
        /// </summary>
        private void refreshTrack()
        {
            txtTrack.Text = _serverInfo.Track.ToString();
        }

        /// <summary>
        /// Shows current over maximum, e.g. 3 racers on a 16-player server give "3 / 16".
        /// </summary>
        private void refreshOccupation()
        {
            txtOccupation.Text = _serverInfo.AmountOfRacers.ToString() + " / " + _serverInfo.MaximumPlayers.ToString();
        }

        /// <summary>
        /// The race part is RaceLength plus " laps" when RaceLengthMode is ByLaps, and " hours" for
        /// any other mode. The qualify part is QualifyMinutes plus " minutes" only if the Qualify
        /// bit is set in Rules, otherwise "-". Example: length 5 by laps, Qualify set, 10 minutes
        /// gives "5 laps / 10 minutes"; with Qualify cleared it gives "5 laps / -".
        /// </summary>
        private void refreshRaceQuallyLength()
        {
            string rl = _serverInfo.RaceLength.ToString() + (_serverInfo.RaceLengthMode.Equals(LfsRaceLengthMode.ByLaps) ? " laps" : " hours");
            string ql = ((_serverInfo.Rules & LfsRules.Qualify) > 0 ? _serverInfo.QualifyMinutes.ToString() + " minutes" : "-");
            txtRaceQuallyLength.Text = rl + " / " + ql;
        }

        /// <summary>
        /// Each box is unlocked, set from one flag and locked again, so every rule box ends locked
        /// whatever its earlier state. A flag counts as set when ANDing Rules with it leaves a
        /// nonzero value; with Rules holding only CanVote and Qualify, just those two boxes end
        /// checked.
        /// </summary>
        private void refreshRules()
        {
            chkRuleCanSelect.Locked = false;
            chkRuleCanSelect.Checked = ((_serverInfo.Rules & LfsRules.CanSelect) > 0);
            chkRuleCanSelect.Locked = true;

            chkRuleCanVote.Locked = false;
            chkRuleCanVote.Checked = ((_serverInfo.Rules & LfsRules.CanVote) > 0);
            chkRuleCanVote.Locked = true;

            chkRuleMidRaceJoin.Locked = false;
            chkRuleMidRaceJoin.Checked = ((_serverInfo.Rules & LfsRules.MidRaceJoin) > 0);
            chkRuleMidRaceJoin.Locked = true;

            chkRuleModified.Locked = false;
            chkRuleModified.Checked = ((_serverInfo.Rules & LfsRules.Modified) > 0);
            chkRuleModified.Locked = true;

            chkRuleMustPit.Locked = false;
            chkRuleMustPit.Checked = ((_serverInfo.Rules & LfsRules.MustPit) > 0);
            chkRuleMustPit.Locked = true;

            chkRulePrivate.Locked = false;
            chkRulePrivate.Checked = ((_serverInfo.Rules & LfsRules.Private) > 0);
            chkRulePrivate.Locked = true;

            chkRuleQualify.Locked = false;
            chkRuleQualify.Checked = ((_serverInfo.Rules & LfsRules.Qualify) > 0);
            chkRuleQualify.Locked = true;
        }

        /// <summary>
        /// Uses the same unlock, set, lock pattern as refreshRules, one box per LfsCars bit in
        /// AllowedCars; a zero mask leaves every car box unchecked.
        /// </summary>
        private void refreshCarsAllowed()
        {
            chkCarAllowedFO8.Locked = false;
            chkCarAllowedFO8.Checked = ((_serverInfo.AllowedCars & LfsCars.FO8) > 0);
            chkCarAllowedFO8.Locked = true;

            chkCarAllowedFOX.Locked = false;
            chkCarAllowedFOX.Checked = ((_serverInfo.AllowedCars & LfsCars.FOX) > 0);
            chkCarAllowedFOX.Locked = true;

            chkCarAllowedFXO.Locked = false;
            chkCarAllowedFXO.Checked = ((_serverInfo.AllowedCars & LfsCars.FXO) > 0);
            chkCarAllowedFXO.Locked = true;

            chkCarAllowedFXR.Locked = false;
            chkCarAllowedFXR.Checked = ((_serverInfo.AllowedCars & LfsCars.FXR) > 0);
            chkCarAllowedFXR.Locked = true;

            chkCarAllowedFZ5.Locked = false;
            chkCarAllowedFZ5.Checked = ((_serverInfo.AllowedCars & LfsCars.FZ5) > 0);
            chkCarAllowedFZ5.Locked = true;

            chkCarAllowedFZR.Locked = false;
            chkCarAllowedFZR.Checked = ((_serverInfo.AllowedCars & LfsCars.FZR) > 0);
            chkCarAllowedFZR.Locked = true;

            chkCarAllowedLX4.Locked = false;
            chkCarAllowedLX4.Checked = ((_serverInfo.AllowedCars & LfsCars.LX4) > 0);
            chkCarAllowedLX4.Locked = true;

            chkCarAllowedLX6.Locked = false;
            chkCarAllowedLX6.Checked = ((_serverInfo.AllowedCars & LfsCars.LX6) > 0);
            chkCarAllowedLX6.Locked = true;

            chkCarAllowedMRT.Locked = false;
            chkCarAllowedMRT.Checked = ((_serverInfo.AllowedCars & LfsCars.MRT) > 0);
            chkCarAllowedMRT.Locked = true;

            chkCarAllowedRAC.Locked = false;
            chkCarAllowedRAC.Checked = ((_serverInfo.AllowedCars & LfsCars.RAC) > 0);
            chkCarAllowedRAC.Locked = true;

            chkCarAllowedRB4.Locked = false;
            chkCarAllowedRB4.Checked = ((_serverInfo.AllowedCars & LfsCars.RB4) > 0);
            chkCarAllowedRB4.Locked = true;

            chkCarAllowedUF1.Locked = false;
            chkCarAllowedUF1.Checked = ((_serverInfo.AllowedCars & LfsCars.UF1) > 0);
            chkCarAllowedUF1.Locked = true;

            chkCarAllowedUFR.Locked = false;
            chkCarAllowedUFR.Checked = ((_serverInfo.AllowedCars & LfsCars.UFR) > 0);
            chkCarAllowedUFR.Locked = true;

            chkCarAllowedXFG.Locked = false;
            chkCarAllowedXFG.Checked = ((_serverInfo.AllowedCars & LfsCars.XFG) > 0);
            chkCarAllowedXFG.Locked = true;

            chkCarAllowedXFR.Locked = false;
            chkCarAllowedXFR.Checked = ((_serverInfo.AllowedCars & LfsCars.XFR) > 0);
            chkCarAllowedXFR.Locked = true;

            chkCarAllowedXRG.Locked = false;
            chkCarAllowedXRG.Checked = ((_serverInfo.AllowedCars & LfsCars.XRG) > 0);
            chkCarAllowedXRG.Locked = true;

            chkCarAllowedXRR.Locked = false;
            chkCarAllowedXRR.Checked = ((_serverInfo.AllowedCars & LfsCars.XRR) > 0);
            chkCarAllowedXRR.Locked = true;

            chkCarAllowedXRT.Locked = false;
            chkCarAllowedXRT.Checked = ((_serverInfo.AllowedCars & LfsCars.XRT) > 0);
            chkCarAllowedXRT.Locked = true;
        }

        /// <summary>
        /// Each name is wrapped in double quotes and followed by a space, so racers A and B give
        /// "A" "B" with a trailing space; an empty racer list clears the box.
        /// </summary>
        private void refreshRacers()
        {
            StringBuilder sb = new StringBuilder();
            foreach(string racer in _serverInfo.GetRacers())
            {
                sb.Append("\"" + racer + "\" ");
            }
            txtRacers.Text = sb.ToString();
        }

        /// <summary>
        /// Server type, version number and version letter all feed the one version text, so their
        /// three handlers share refreshServerVersion.
        /// </summary>
        private void _serverInfo_serverTypeChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshServerVersion();
        }
        private void _serverInfo_versionNumberChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshServerVersion();
        }
        private void _serverInfo_versionLetterChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshServerVersion();
        }
        private void _serverInfo_trackChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshTrack();
        }
        private void _serverInfo_maximumPlayersChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshOccupation();
        }
        private void _serverInfo_allowedCarsChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshCarsAllowed();
        }
        private void _serverInfo_rulesChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshRules();
        }
        /// <summary>
        /// Race length and qualify minutes share one text box, so both events rebuild it whole.
        /// </summary>
        private void _serverInfo_raceLengthChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshRaceQuallyLength();
        }
        private void _serverInfo_qualifyMinutesChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshRaceQuallyLength();
        }
        /// <summary>
        /// A racer change also reruns refreshOccupation, because that box shows AmountOfRacers.
        /// </summary>
        private void _serverInfo_racersChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshOccupation();
            refreshRacers();
        }
        private void _serverInfo_onlineChanged(
            object sender, 
            EventArgs args
            )
        {
            // As in Initialise, the join link follows the online state.
            refreshServerName();
            this.lnkJoinServer.Enabled = _serverInfo.Online;
        }
        /// <summary>
        /// Only the title and name box depend on LastRefresh, so only refreshServerName runs.
        /// </summary>
        private void _serverInfo_lastRefreshChanged(
            object sender, 
            EventArgs args
            )
        {
            refreshServerName();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // The designer container is released only on an explicit dispose; base.Dispose runs in
            // both cases.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtServerName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtServerVersion = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtTrack = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtOccupation = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.chkRuleCanSelect = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkRuleCanVote = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkRuleMidRaceJoin = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkRuleModified = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkRuleMustPit = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkRulePrivate = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkRuleQualify = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.label6 = new System.Windows.Forms.Label();
            this.txtRaceQuallyLength = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.chkCarAllowedXFG = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedXRG = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedXRT = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedRB4 = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedFXO = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedLX4 = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedFOX = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedFZ5 = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedRAC = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedUF1 = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedMRT = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedLX6 = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedFZR = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedXRR = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedFXR = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedFO8 = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedUFR = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.chkCarAllowedXFR = new syneRia.Modules.LfsUtil.Gui.Controls.ChkBase();
            this.label8 = new System.Windows.Forms.Label();
            this.txtRacers = new System.Windows.Forms.TextBox();
            this.lnkJoinServer = new System.Windows.Forms.LinkLabel();
            this.lnkRefresh = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server name:";
            // 
            // txtServerName
            // 
            this.txtServerName.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.txtServerName.Location = new System.Drawing.Point(8, 24);
            this.txtServerName.Name = "txtServerName";
            this.txtServerName.ReadOnly = true;
            this.txtServerName.Size = new System.Drawing.Size(256, 20);
            this.txtServerName.TabIndex = 1;
            this.txtServerName.Text = "";
            // 
            // label2
            // 
            this.label2.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.label2.Location = new System.Drawing.Point(280, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "Version:";
            // 
            // txtServerVersion
            // 
            this.txtServerVersion.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.txtServerVersion.Location = new System.Drawing.Point(280, 24);
            this.txtServerVersion.Name = "txtServerVersion";
            this.txtServerVersion.ReadOnly = true;
            this.txtServerVersion.Size = new System.Drawing.Size(104, 20);
            this.txtServerVersion.TabIndex = 3;
            this.txtServerVersion.Text = "";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(176, 16);
            this.label3.TabIndex = 4;
            this.label3.Text = "Track / configuration / direction:";
            // 
            // txtTrack
            // 
            this.txtTrack.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.txtTrack.Location = new System.Drawing.Point(8, 72);
            this.txtTrack.Name = "txtTrack";
            this.txtTrack.ReadOnly = true;
            this.txtTrack.Size = new System.Drawing.Size(256, 20);
            this.txtTrack.TabIndex = 5;
            this.txtTrack.Text = "";
            // 
            // label4
            // 
            this.label4.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.label4.Location = new System.Drawing.Point(280, 56);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(104, 16);
            this.label4.TabIndex = 6;
            this.label4.Text = "Occupation:";
            // 
            // txtOccupation
            // 
            this.txtOccupation.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.txtOccupation.Location = new System.Drawing.Point(280, 72);
            this.txtOccupation.Name = "txtOccupation";
            this.txtOccupation.ReadOnly = true;
            this.txtOccupation.Size = new System.Drawing.Size(104, 20);
            this.txtOccupation.TabIndex = 7;
            this.txtOccupation.Text = "";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 152);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 16);
            this.label5.TabIndex = 8;
            this.label5.Text = "Rules:";
            // 
            // chkRuleCanSelect
            // 
            this.chkRuleCanSelect.Location = new System.Drawing.Point(8, 168);
            this.chkRuleCanSelect.Name = "chkRuleCanSelect";
            this.chkRuleCanSelect.Size = new System.Drawing.Size(104, 16);
            this.chkRuleCanSelect.TabIndex = 9;
            this.chkRuleCanSelect.Text = "Can select";
            // 
            // chkRuleCanVote
            // 
            this.chkRuleCanVote.Location = new System.Drawing.Point(8, 184);
            this.chkRuleCanVote.Name = "chkRuleCanVote";
            this.chkRuleCanVote.Size = new System.Drawing.Size(104, 16);
            this.chkRuleCanVote.TabIndex = 10;
            this.chkRuleCanVote.Text = "Can vote";
            // 
            // chkRuleMidRaceJoin
            // 
            this.chkRuleMidRaceJoin.Location = new System.Drawing.Point(8, 200);
            this.chkRuleMidRaceJoin.Name = "chkRuleMidRaceJoin";
            this.chkRuleMidRaceJoin.Size = new System.Drawing.Size(104, 16);
            this.chkRuleMidRaceJoin.TabIndex = 11;
            this.chkRuleMidRaceJoin.Text = "Mid race join";
            // 
            // chkRuleModified
            // 
            this.chkRuleModified.Location = new System.Drawing.Point(128, 168);
            this.chkRuleModified.Name = "chkRuleModified";
            this.chkRuleModified.Size = new System.Drawing.Size(104, 16);
            this.chkRuleModified.TabIndex = 12;
            this.chkRuleModified.Text = "Modified";
            // 
            // chkRuleMustPit
            // 
            this.chkRuleMustPit.Location = new System.Drawing.Point(128, 184);
            this.chkRuleMustPit.Name = "chkRuleMustPit";
            this.chkRuleMustPit.Size = new System.Drawing.Size(104, 16);
            this.chkRuleMustPit.TabIndex = 13;
            this.chkRuleMustPit.Text = "Must pit";
            // 
            // chkRulePrivate
            // 
            this.chkRulePrivate.Location = new System.Drawing.Point(128, 200);
            this.chkRulePrivate.Name = "chkRulePrivate";
            this.chkRulePrivate.Size = new System.Drawing.Size(104, 16);
            this.chkRulePrivate.TabIndex = 14;
            this.chkRulePrivate.Text = "Private";
            // 
            // chkRuleQualify
            // 
            this.chkRuleQualify.Location = new System.Drawing.Point(248, 168);
            this.chkRuleQualify.Name = "chkRuleQualify";
            this.chkRuleQualify.Size = new System.Drawing.Size(104, 16);
            this.chkRuleQualify.TabIndex = 15;
            this.chkRuleQualify.Text = "Qualify";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(8, 104);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(136, 16);
            this.label6.TabIndex = 16;
            this.label6.Text = "Race / qualify length:";
            // 
            // txtRaceQuallyLength
            // 
            this.txtRaceQuallyLength.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.txtRaceQuallyLength.Location = new System.Drawing.Point(8, 120);
            this.txtRaceQuallyLength.Name = "txtRaceQuallyLength";
            this.txtRaceQuallyLength.ReadOnly = true;
            this.txtRaceQuallyLength.Size = new System.Drawing.Size(256, 20);
            this.txtRaceQuallyLength.TabIndex = 17;
            this.txtRaceQuallyLength.Text = "";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(8, 224);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(100, 16);
            this.label7.TabIndex = 18;
            this.label7.Text = "Cars allowed:";
            // 
            // chkCarAllowedXFG
            // 
            this.chkCarAllowedXFG.Location = new System.Drawing.Point(8, 240);
            this.chkCarAllowedXFG.Name = "chkCarAllowedXFG";
            this.chkCarAllowedXFG.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedXFG.TabIndex = 19;
            this.chkCarAllowedXFG.Text = "XF GTI";
            // 
            // chkCarAllowedXRG
            // 
            this.chkCarAllowedXRG.Location = new System.Drawing.Point(8, 256);
            this.chkCarAllowedXRG.Name = "chkCarAllowedXRG";
            this.chkCarAllowedXRG.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedXRG.TabIndex = 20;
            this.chkCarAllowedXRG.Text = "XR GT";
            // 
            // chkCarAllowedXRT
            // 
            this.chkCarAllowedXRT.Location = new System.Drawing.Point(8, 272);
            this.chkCarAllowedXRT.Name = "chkCarAllowedXRT";
            this.chkCarAllowedXRT.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedXRT.TabIndex = 21;
            this.chkCarAllowedXRT.Text = "XR Turbo";
            // 
            // chkCarAllowedRB4
            // 
            this.chkCarAllowedRB4.Location = new System.Drawing.Point(8, 288);
            this.chkCarAllowedRB4.Name = "chkCarAllowedRB4";
            this.chkCarAllowedRB4.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedRB4.TabIndex = 22;
            this.chkCarAllowedRB4.Text = "RB4 GT";
            // 
            // chkCarAllowedFXO
            // 
            this.chkCarAllowedFXO.Location = new System.Drawing.Point(8, 304);
            this.chkCarAllowedFXO.Name = "chkCarAllowedFXO";
            this.chkCarAllowedFXO.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedFXO.TabIndex = 23;
            this.chkCarAllowedFXO.Text = "FXO Turbo";
            // 
            // chkCarAllowedLX4
            // 
            this.chkCarAllowedLX4.Location = new System.Drawing.Point(8, 320);
            this.chkCarAllowedLX4.Name = "chkCarAllowedLX4";
            this.chkCarAllowedLX4.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedLX4.TabIndex = 24;
            this.chkCarAllowedLX4.Text = "LX4";
            // 
            // chkCarAllowedFOX
            // 
            this.chkCarAllowedFOX.Location = new System.Drawing.Point(128, 320);
            this.chkCarAllowedFOX.Name = "chkCarAllowedFOX";
            this.chkCarAllowedFOX.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedFOX.TabIndex = 30;
            this.chkCarAllowedFOX.Text = "Formula XR";
            // 
            // chkCarAllowedFZ5
            // 
            this.chkCarAllowedFZ5.Location = new System.Drawing.Point(128, 304);
            this.chkCarAllowedFZ5.Name = "chkCarAllowedFZ5";
            this.chkCarAllowedFZ5.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedFZ5.TabIndex = 29;
            this.chkCarAllowedFZ5.Text = "FZ50";
            // 
            // chkCarAllowedRAC
            // 
            this.chkCarAllowedRAC.Location = new System.Drawing.Point(128, 288);
            this.chkCarAllowedRAC.Name = "chkCarAllowedRAC";
            this.chkCarAllowedRAC.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedRAC.TabIndex = 28;
            this.chkCarAllowedRAC.Text = "RA";
            // 
            // chkCarAllowedUF1
            // 
            this.chkCarAllowedUF1.Location = new System.Drawing.Point(128, 272);
            this.chkCarAllowedUF1.Name = "chkCarAllowedUF1";
            this.chkCarAllowedUF1.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedUF1.TabIndex = 27;
            this.chkCarAllowedUF1.Text = "UF 1000";
            // 
            // chkCarAllowedMRT
            // 
            this.chkCarAllowedMRT.Location = new System.Drawing.Point(128, 256);
            this.chkCarAllowedMRT.Name = "chkCarAllowedMRT";
            this.chkCarAllowedMRT.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedMRT.TabIndex = 26;
            this.chkCarAllowedMRT.Text = "MRT5";
            // 
            // chkCarAllowedLX6
            // 
            this.chkCarAllowedLX6.Location = new System.Drawing.Point(128, 240);
            this.chkCarAllowedLX6.Name = "chkCarAllowedLX6";
            this.chkCarAllowedLX6.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedLX6.TabIndex = 25;
            this.chkCarAllowedLX6.Text = "LX6";
            // 
            // chkCarAllowedFZR
            // 
            this.chkCarAllowedFZR.Location = new System.Drawing.Point(248, 320);
            this.chkCarAllowedFZR.Name = "chkCarAllowedFZR";
            this.chkCarAllowedFZR.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedFZR.TabIndex = 36;
            this.chkCarAllowedFZR.Text = "FZ50 GTR";
            // 
            // chkCarAllowedXRR
            // 
            this.chkCarAllowedXRR.Location = new System.Drawing.Point(248, 304);
            this.chkCarAllowedXRR.Name = "chkCarAllowedXRR";
            this.chkCarAllowedXRR.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedXRR.TabIndex = 35;
            this.chkCarAllowedXRR.Text = "XR GTR";
            // 
            // chkCarAllowedFXR
            // 
            this.chkCarAllowedFXR.Location = new System.Drawing.Point(248, 288);
            this.chkCarAllowedFXR.Name = "chkCarAllowedFXR";
            this.chkCarAllowedFXR.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedFXR.TabIndex = 34;
            this.chkCarAllowedFXR.Text = "FXO GTR";
            // 
            // chkCarAllowedFO8
            // 
            this.chkCarAllowedFO8.Location = new System.Drawing.Point(248, 272);
            this.chkCarAllowedFO8.Name = "chkCarAllowedFO8";
            this.chkCarAllowedFO8.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedFO8.TabIndex = 33;
            this.chkCarAllowedFO8.Text = "Formula V8";
            // 
            // chkCarAllowedUFR
            // 
            this.chkCarAllowedUFR.Location = new System.Drawing.Point(248, 256);
            this.chkCarAllowedUFR.Name = "chkCarAllowedUFR";
            this.chkCarAllowedUFR.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedUFR.TabIndex = 32;
            this.chkCarAllowedUFR.Text = "UF GTR";
            // 
            // chkCarAllowedXFR
            // 
            this.chkCarAllowedXFR.Location = new System.Drawing.Point(248, 240);
            this.chkCarAllowedXFR.Name = "chkCarAllowedXFR";
            this.chkCarAllowedXFR.Size = new System.Drawing.Size(104, 16);
            this.chkCarAllowedXFR.TabIndex = 31;
            this.chkCarAllowedXFR.Text = "XF GTR";
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(8, 344);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(100, 16);
            this.label8.TabIndex = 37;
            this.label8.Text = "Racers:";
            // 
            // txtRacers
            // 
            this.txtRacers.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right);
            this.txtRacers.Location = new System.Drawing.Point(8, 360);
            this.txtRacers.Multiline = true;
            this.txtRacers.Name = "txtRacers";
            this.txtRacers.ReadOnly = true;
            this.txtRacers.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtRacers.Size = new System.Drawing.Size(376, 72);
            this.txtRacers.TabIndex = 38;
            this.txtRacers.Text = "";
            // 
            // lnkJoinServer
            // 
            this.lnkJoinServer.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.lnkJoinServer.Location = new System.Drawing.Point(8, 440);
            this.lnkJoinServer.Name = "lnkJoinServer";
            this.lnkJoinServer.Size = new System.Drawing.Size(64, 16);
            this.lnkJoinServer.TabIndex = 39;
            this.lnkJoinServer.TabStop = true;
            this.lnkJoinServer.Text = "Join server";
            this.lnkJoinServer.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkJoinServer_LinkClicked);
            // 
            // lnkRefresh
            // 
            this.lnkRefresh.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.lnkRefresh.Location = new System.Drawing.Point(320, 440);
            this.lnkRefresh.Name = "lnkRefresh";
            this.lnkRefresh.Size = new System.Drawing.Size(64, 16);
            this.lnkRefresh.TabIndex = 40;
            this.lnkRefresh.TabStop = true;
            this.lnkRefresh.Text = "Refresh";
            this.lnkRefresh.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRefresh_LinkClicked);
            // 
            // FrmServer
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(392, 467);
            this.Controls.Add(this.lnkRefresh);
            this.Controls.Add(this.lnkJoinServer);
            this.Controls.Add(this.txtRacers);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.chkCarAllowedFZR);
            this.Controls.Add(this.chkCarAllowedXRR);
            this.Controls.Add(this.chkCarAllowedFXR);
            this.Controls.Add(this.chkCarAllowedFO8);
            this.Controls.Add(this.chkCarAllowedUFR);
            this.Controls.Add(this.chkCarAllowedXFR);
            this.Controls.Add(this.chkCarAllowedFOX);
            this.Controls.Add(this.chkCarAllowedFZ5);
            this.Controls.Add(this.chkCarAllowedRAC);
            this.Controls.Add(this.chkCarAllowedUF1);
            this.Controls.Add(this.chkCarAllowedMRT);
            this.Controls.Add(this.chkCarAllowedLX6);
            this.Controls.Add(this.chkCarAllowedLX4);
            this.Controls.Add(this.chkCarAllowedFXO);
            this.Controls.Add(this.chkCarAllowedRB4);
            this.Controls.Add(this.chkCarAllowedXRT);
            this.Controls.Add(this.chkCarAllowedXRG);
            this.Controls.Add(this.chkCarAllowedXFG);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtRaceQuallyLength);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.chkRuleQualify);
            this.Controls.Add(this.chkRulePrivate);
            this.Controls.Add(this.chkRuleMustPit);
            this.Controls.Add(this.chkRuleModified);
            this.Controls.Add(this.chkRuleMidRaceJoin);
            this.Controls.Add(this.chkRuleCanVote);
            this.Controls.Add(this.chkRuleCanSelect);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtOccupation);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtTrack);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtServerVersion);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtServerName);
            this.Controls.Add(this.label1);
            this.Name = "FrmServer";
            this.Text = "FrmServer";
            this.Closed += new System.EventHandler(this.FrmServer_Closed);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Detaching here stops the server info and LfsUtil from calling this form's refresh
        /// methods after it has closed.
        /// </summary>
        private void FrmServer_Closed(object sender, System.EventArgs e)
        {
            removeEventHandlers();
        }

        /// <summary>
        /// Passes the bound server info to LfsUtil.JoinServer, and does nothing while either
        /// reference is unset.
        /// </summary>
        private void lnkJoinServer_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (_serverInfo != null && _lfsUtil != null)
            {
                _lfsUtil.JoinServer(_serverInfo);
            }
        }

        /// <summary>
        /// The flag is set before Refresh is called so that the fetch-ended handler can tell this
        /// request apart from fetches started elsewhere and report its failure.
        /// </summary>
        private void lnkRefresh_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (_lfsUtil != null)
            {
                _refreshRequested = true;
                _lfsUtil.Refresh();
            }
        }

        /// <summary>
        /// True only from a click on lnkRefresh until the next fetch-ended event, so error boxes
        /// appear only for refreshes this form asked for.
        /// </summary>
        private bool _refreshRequested = false;
        /// <summary>
        /// Runs for any race list fetch that LfsUtil starts, whoever requested it, and blocks
        /// further refresh clicks until that fetch ends.
        /// </summary>
        private void _lfsUtil_RaceListFetchStarted(object sender, System.EventArgs e)
        {
            this.lnkRefresh.Enabled = false;
        }

        /// <summary>
        /// An error box appears only when this form requested the fetch and the fetch failed; a
        /// failed fetch started elsewhere stays silent. After every fetch, successful or not, the
        /// flag is cleared and the refresh link is re-enabled.
        /// </summary>
        private void _lfsUtil_RaceListFetchEnded(object sender, RaceListFetchEndedEventArgs e)
        {
            if (_refreshRequested
                && !e.FetchSuccesFull)
            {
                // The box is owned by this form and shows the message of the exception carried in
                // the event args.
                MessageBox.Show(
                    this,
                    "An error occured when trying to refresh. Error message: " + e.Exception.Message,
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error
                    );
            }
            _refreshRequested = false;
            this.lnkRefresh.Enabled = true;
        }
    }
}
