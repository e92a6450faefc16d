/*
 * Shows one server's details in a window that repaints as the data changes. Initialise ties the
 * form to a shared server info object and the shared RFactorUtil. It hooks a single handler to
 * every change event of the server, and each event redraws all fields through refreshServerInfo.
 * The Refresh link starts a list fetch on RFactorUtil, and that object's start and end events turn
 * the link off and on again. The Closed handler removes exactly the delegates that Initialise
 * added.
 */
using System;
using System.Windows.Forms;
using syneRia.Modules.RFactorUtil.Gui.Controls;

namespace syneRia.Modules.RFactorUtil.Gui
{
	/// <summary>
	/// Shows one server live: every change of the server info repaints the window.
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
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.TextBox txtGameName;
		private System.Windows.Forms.TextBox txtAddress;
		private System.Windows.Forms.TextBox txtMod;
		private System.Windows.Forms.TextBox txtTrack;
		private System.Windows.Forms.TextBox txtCarClasses;
		private System.Windows.Forms.TextBox txtRacers;
		private System.Windows.Forms.TextBox txtSession;
		private System.Windows.Forms.TextBox txtPing;
		private ChkBase chkPassworded;
		private ChkBase chkRacecast;
		private ChkBase chkAidTractionControl;
		private ChkBase chkAidAntiLockBraking;
		private ChkBase chkAidStabilityControl;
		private ChkBase chkAidAutoShift;
		private ChkBase chkAidAutoClutch;
		private ChkBase chkAidInvulnerability;
		private ChkBase chkAidOppositeLock;
		private ChkBase chkAidSteeringHelp;
		private ChkBase chkAidBrakingHelp;
		private ChkBase chkAidSpinRecovery;
		private ChkBase chkAidAutoPitstop;
		private System.Windows.Forms.LinkLabel lnkJoinServer;
		private System.Windows.Forms.LinkLabel lnkRefresh;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Both references are set by Initialise, and the handlers below use them. Initialise must
		/// therefore run before the form is shown or closed.
		/// </summary>
		private RFactorServerInfo _serverInfo;
		private RFactorUtil _rFactorUtil;
		/// <summary>
		/// True only between a Refresh click in this window and the end of the next fetch.
		/// </summary>
		private bool _refreshRequested = false;
		/// <summary>
		/// Kept in fields so that the Closed handler removes the very instances it added.
		/// </summary>
		private EventHandler _serverInfoChangedEventHandler;
		private EventHandler _raceListFetchStartedEventHandler;
		private RaceListFetchEndedEventHandler _raceListFetchEndedEventHandler;

		/// <summary>
		/// The delegates are created once here, so the add calls in Initialise and the remove calls
		/// in FrmServer_Closed use the same instances.
		/// </summary>
		public FrmServer()
		{
			InitializeComponent();
			_serverInfoChangedEventHandler = new EventHandler(_serverInfo_changed);
			_raceListFetchStartedEventHandler = new EventHandler(_rFactorUtil_RaceListFetchStarted);
			_raceListFetchEndedEventHandler = new RaceListFetchEndedEventHandler(_rFactorUtil_RaceListFetchEnded);
		}

		/// <summary>
		/// Takes the shared server and util objects, sets the window icon from the module,
		/// subscribes to the change events, and then fills the controls once so the window does not
		/// wait for the first change.
		/// </summary>
		public void Initialise(RFactorUtilModule module, RFactorServerInfo server, RFactorUtil rFactorUtil)
		{
			_serverInfo = server;
			_rFactorUtil = rFactorUtil;
			this.Icon = module.IconRFactor;

			// The same handler serves every kind of change, because each one leads to a full
			// redraw.
			_serverInfo.SetGameNameChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetModNameChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetTrackNameChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetCarFilterClassesChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetNumberOfPlayersChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetNumberOfAiChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetMaximumNumberOfPlayersChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetSessionChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetTimeLeftChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetLapsLeftChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetPasswordedChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetRacecastChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetAidsChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetLocalPingInfoChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetGlobalPingChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetOnlineChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.SetLastRefreshChangedEventHandler(_serverInfoChangedEventHandler);
			// The events come from the shared RFactorUtil, so a fetch started anywhere, not only
			// from this window, also disables and re-enables this window's Refresh link.
			_rFactorUtil.RaceListFetchStarted += _raceListFetchStartedEventHandler;
			_rFactorUtil.RaceListFetchEnded += _raceListFetchEndedEventHandler;

			// A fetch may already be running when the window opens, and its start event has then
			// already passed, so the link state is read from FetchingRaceList here.
			lnkRefresh.Enabled = !_rFactorUtil.FetchingRaceList;
			refreshServerInfo();
		}

		/// <summary>
		/// Without these removals, the server info and RFactorUtil would keep references to the
		/// closed form and keep calling its handlers.
		/// </summary>
		private void FrmServer_Closed(object sender, EventArgs e)
		{
			_serverInfo.RemoveGameNameChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveModNameChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveTrackNameChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveCarFilterClassesChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveNumberOfPlayersChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveNumberOfAiChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveMaximumNumberOfPlayersChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveSessionChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveTimeLeftChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveLapsLeftChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemovePasswordedChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveRacecastChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveAidsChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveLocalPingInfoChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveGlobalPingChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveOnlineChangedEventHandler(_serverInfoChangedEventHandler);
			_serverInfo.RemoveLastRefreshChangedEventHandler(_serverInfoChangedEventHandler);
			_rFactorUtil.RaceListFetchStarted -= _raceListFetchStartedEventHandler;
			_rFactorUtil.RaceListFetchEnded -= _raceListFetchEndedEventHandler;
		}

		/// <summary>
		/// Ignores which property changed and redraws everything.
		/// </summary>
		private void _serverInfo_changed(object sender, EventArgs e)
		{
			refreshServerInfo();
		}

		/// <summary>
		/// The caption carries the online state and the time of the last refresh, e.g.
		/// "Club race - online (latest update: 14:02:11)". Session reads like the servers list:
		/// time left in minutes and laps left, either left out when unknown.
		/// </summary>
		private void refreshServerInfo()
		{
			this.Text = _serverInfo.GameName + " - " + (_serverInfo.Online ? "online" : "offline") + " (latest update: " + _serverInfo.LastRefresh.ToLongTimeString() + ")";
			txtGameName.Text = _serverInfo.GameName;
			txtAddress.Text = _serverInfo.Ip + ":" + _serverInfo.Port;
			txtMod.Text = _serverInfo.ModName;
			txtTrack.Text = _serverInfo.TrackName;
			txtCarClasses.Text = _serverInfo.CarFilterClassesConcatenate;
			// For example: "3 players, 2 AI, 16 maximum".
			txtRacers.Text = _serverInfo.NumberOfPlayers + " players, " + _serverInfo.NumberOfAi + " AI, " + _serverInfo.MaximumNumberOfPlayers + " maximum";
			// A LapsLeft of -1 shows only the minutes, a TimeLeft of 0 shows only the laps, and
			// otherwise both are shown. TimeLeft is divided by 60 for the minutes. For example,
			// TimeLeft 1800 with LapsLeft -1 gives " (30 minutes left)", and TimeLeft 600 with
			// LapsLeft 5 gives " (10 minutes / 5 laps left)".
			txtSession.Text = _serverInfo.Session + (_serverInfo.LapsLeft == -1 ? " (" + _serverInfo.TimeLeft / 60 + " minutes left)" : (_serverInfo.TimeLeft == 0 ? " (" + _serverInfo.LapsLeft + " laps left)" : " (" + _serverInfo.TimeLeft / 60 + " minutes / " + _serverInfo.LapsLeft + " laps left)"));
			// A PingCount of 0 means no local ping yet, and a GlobalPing of -1 means none is
			// known. Each of these shows "-". For example: "local: 40 ms (average 45 ms), global:
			// -".
			txtPing.Text = "local: " + (_serverInfo.LocalPingInfo.PingCount == 0 ? "-" : _serverInfo.LocalPingInfo.LatestPing + " ms (average " + _serverInfo.LocalPingInfo.AveragePing + " ms)") + ", global: " + (_serverInfo.GlobalPing == -1 ? "-" : _serverInfo.GlobalPing + " ms");
			chkPassworded.SetChecked(_serverInfo.Passworded, true);
			chkRacecast.SetChecked(_serverInfo.Racecast, true);
			// Aids is tested as a bit mask: each box is checked when its flag's bit is set in the
			// value.
			chkAidTractionControl.SetChecked((_serverInfo.Aids & RFactorAids.TractionControl) > 0, true);
			chkAidAntiLockBraking.SetChecked((_serverInfo.Aids & RFactorAids.AntiLockBraking) > 0, true);
			chkAidStabilityControl.SetChecked((_serverInfo.Aids & RFactorAids.StabilityControl) > 0, true);
			chkAidAutoShift.SetChecked((_serverInfo.Aids & RFactorAids.AutoShift) > 0, true);
			chkAidAutoClutch.SetChecked((_serverInfo.Aids & RFactorAids.AutoClutch) > 0, true);
			chkAidInvulnerability.SetChecked((_serverInfo.Aids & RFactorAids.Invulnerability) > 0, true);
			chkAidOppositeLock.SetChecked((_serverInfo.Aids & RFactorAids.OppositeLock) > 0, true);
			chkAidSteeringHelp.SetChecked((_serverInfo.Aids & RFactorAids.SteeringHelp) > 0, true);
			chkAidBrakingHelp.SetChecked((_serverInfo.Aids & RFactorAids.BrakingHelp) > 0, true);
			chkAidSpinRecovery.SetChecked((_serverInfo.Aids & RFactorAids.SpinRecovery) > 0, true);
			chkAidAutoPitstop.SetChecked((_serverInfo.Aids & RFactorAids.AutoPitstop) > 0, true);
		}

		private void lnkJoinServer_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Joins the server held in this window.
			_rFactorUtil.JoinServer(_serverInfo);
		}

		private void lnkRefresh_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The flag is set before calling Refresh, so the end event of this fetch knows that
			// the request came from this window.
			_refreshRequested = true;
			_rFactorUtil.Refresh();
		}

		private void _rFactorUtil_RaceListFetchStarted(object sender, EventArgs e)
		{
			lnkRefresh.Enabled = false;
		}

		/// <summary>
		/// Reports an error only for a refresh asked for in this window.
		/// </summary>
		private void _rFactorUtil_RaceListFetchEnded(object sender, RaceListFetchEndedEventArgs e)
		{
			// A failed fetch started elsewhere is not reported here. That case only re-enables the
			// link.
			if (_refreshRequested && !e.ServersListUpdateSuccesfull)
			{
				MessageBox.Show(this, "An error occured when trying to refresh the server list. Error message: " + e.ServersListUpdateException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// The flag is cleared after every fetch end, whether or not it succeeded, so a later
			// fetch started elsewhere does not report an error here.
			_refreshRequested = false;
			lnkRefresh.Enabled = true;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.txtGameName = new System.Windows.Forms.TextBox();
			this.txtAddress = new System.Windows.Forms.TextBox();
			this.txtMod = new System.Windows.Forms.TextBox();
			this.txtTrack = new System.Windows.Forms.TextBox();
			this.txtCarClasses = new System.Windows.Forms.TextBox();
			this.txtRacers = new System.Windows.Forms.TextBox();
			this.txtSession = new System.Windows.Forms.TextBox();
			this.txtPing = new System.Windows.Forms.TextBox();
			this.chkPassworded = new ChkBase();
			this.chkRacecast = new ChkBase();
			this.chkAidTractionControl = new ChkBase();
			this.chkAidAntiLockBraking = new ChkBase();
			this.chkAidStabilityControl = new ChkBase();
			this.chkAidAutoShift = new ChkBase();
			this.chkAidAutoClutch = new ChkBase();
			this.chkAidInvulnerability = new ChkBase();
			this.chkAidOppositeLock = new ChkBase();
			this.chkAidSteeringHelp = new ChkBase();
			this.chkAidBrakingHelp = new ChkBase();
			this.chkAidSpinRecovery = new ChkBase();
			this.chkAidAutoPitstop = new ChkBase();
			this.lnkJoinServer = new System.Windows.Forms.LinkLabel();
			this.lnkRefresh = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			// 
			// labels
			// 
			this.label1.Location = new System.Drawing.Point(8, 11);
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.Text = "Name:";
			this.label2.Location = new System.Drawing.Point(8, 35);
			this.label2.Size = new System.Drawing.Size(80, 16);
			this.label2.Text = "Address:";
			this.label3.Location = new System.Drawing.Point(8, 59);
			this.label3.Size = new System.Drawing.Size(80, 16);
			this.label3.Text = "Mod:";
			this.label4.Location = new System.Drawing.Point(8, 83);
			this.label4.Size = new System.Drawing.Size(80, 16);
			this.label4.Text = "Track:";
			this.label5.Location = new System.Drawing.Point(8, 107);
			this.label5.Size = new System.Drawing.Size(80, 16);
			this.label5.Text = "Car classes:";
			this.label6.Location = new System.Drawing.Point(8, 131);
			this.label6.Size = new System.Drawing.Size(80, 16);
			this.label6.Text = "Racers:";
			this.label7.Location = new System.Drawing.Point(8, 155);
			this.label7.Size = new System.Drawing.Size(80, 16);
			this.label7.Text = "Session:";
			this.label8.Location = new System.Drawing.Point(8, 179);
			this.label8.Size = new System.Drawing.Size(80, 16);
			this.label8.Text = "Ping:";
			this.label9.Location = new System.Drawing.Point(8, 228);
			this.label9.Size = new System.Drawing.Size(80, 16);
			this.label9.Text = "Aids:";
			// 
			// text boxes
			// 
			this.txtGameName.Location = new System.Drawing.Point(96, 8);
			this.txtGameName.ReadOnly = true;
			this.txtGameName.Size = new System.Drawing.Size(288, 20);
			this.txtAddress.Location = new System.Drawing.Point(96, 32);
			this.txtAddress.ReadOnly = true;
			this.txtAddress.Size = new System.Drawing.Size(288, 20);
			this.txtMod.Location = new System.Drawing.Point(96, 56);
			this.txtMod.ReadOnly = true;
			this.txtMod.Size = new System.Drawing.Size(288, 20);
			this.txtTrack.Location = new System.Drawing.Point(96, 80);
			this.txtTrack.ReadOnly = true;
			this.txtTrack.Size = new System.Drawing.Size(288, 20);
			this.txtCarClasses.Location = new System.Drawing.Point(96, 104);
			this.txtCarClasses.ReadOnly = true;
			this.txtCarClasses.Size = new System.Drawing.Size(288, 20);
			this.txtRacers.Location = new System.Drawing.Point(96, 128);
			this.txtRacers.ReadOnly = true;
			this.txtRacers.Size = new System.Drawing.Size(288, 20);
			this.txtSession.Location = new System.Drawing.Point(96, 152);
			this.txtSession.ReadOnly = true;
			this.txtSession.Size = new System.Drawing.Size(288, 20);
			this.txtPing.Location = new System.Drawing.Point(96, 176);
			this.txtPing.ReadOnly = true;
			this.txtPing.Size = new System.Drawing.Size(288, 20);
			// 
			// read-only check boxes
			// 
			this.chkPassworded.Location = new System.Drawing.Point(96, 204);
			this.chkPassworded.ReadOnly = true;
			this.chkPassworded.Size = new System.Drawing.Size(120, 16);
			this.chkPassworded.Text = "Password";
			this.chkRacecast.Location = new System.Drawing.Point(224, 204);
			this.chkRacecast.ReadOnly = true;
			this.chkRacecast.Size = new System.Drawing.Size(120, 16);
			this.chkRacecast.Text = "Racecast";
			this.chkAidTractionControl.Location = new System.Drawing.Point(8, 248);
			this.chkAidTractionControl.ReadOnly = true;
			this.chkAidTractionControl.Size = new System.Drawing.Size(124, 16);
			this.chkAidTractionControl.Text = "Traction control";
			this.chkAidAntiLockBraking.Location = new System.Drawing.Point(8, 264);
			this.chkAidAntiLockBraking.ReadOnly = true;
			this.chkAidAntiLockBraking.Size = new System.Drawing.Size(124, 16);
			this.chkAidAntiLockBraking.Text = "Anti lock braking";
			this.chkAidStabilityControl.Location = new System.Drawing.Point(8, 280);
			this.chkAidStabilityControl.ReadOnly = true;
			this.chkAidStabilityControl.Size = new System.Drawing.Size(124, 16);
			this.chkAidStabilityControl.Text = "Stability control";
			this.chkAidAutoShift.Location = new System.Drawing.Point(8, 296);
			this.chkAidAutoShift.ReadOnly = true;
			this.chkAidAutoShift.Size = new System.Drawing.Size(124, 16);
			this.chkAidAutoShift.Text = "Automatic shifting";
			this.chkAidAutoClutch.Location = new System.Drawing.Point(136, 248);
			this.chkAidAutoClutch.ReadOnly = true;
			this.chkAidAutoClutch.Size = new System.Drawing.Size(124, 16);
			this.chkAidAutoClutch.Text = "Automatic clutch";
			this.chkAidInvulnerability.Location = new System.Drawing.Point(136, 264);
			this.chkAidInvulnerability.ReadOnly = true;
			this.chkAidInvulnerability.Size = new System.Drawing.Size(124, 16);
			this.chkAidInvulnerability.Text = "Invulnerability";
			this.chkAidOppositeLock.Location = new System.Drawing.Point(136, 280);
			this.chkAidOppositeLock.ReadOnly = true;
			this.chkAidOppositeLock.Size = new System.Drawing.Size(124, 16);
			this.chkAidOppositeLock.Text = "Opposite lock";
			this.chkAidSteeringHelp.Location = new System.Drawing.Point(136, 296);
			this.chkAidSteeringHelp.ReadOnly = true;
			this.chkAidSteeringHelp.Size = new System.Drawing.Size(124, 16);
			this.chkAidSteeringHelp.Text = "Steering help";
			this.chkAidBrakingHelp.Location = new System.Drawing.Point(264, 248);
			this.chkAidBrakingHelp.ReadOnly = true;
			this.chkAidBrakingHelp.Size = new System.Drawing.Size(124, 16);
			this.chkAidBrakingHelp.Text = "Braking help";
			this.chkAidSpinRecovery.Location = new System.Drawing.Point(264, 264);
			this.chkAidSpinRecovery.ReadOnly = true;
			this.chkAidSpinRecovery.Size = new System.Drawing.Size(124, 16);
			this.chkAidSpinRecovery.Text = "Spin recovery";
			this.chkAidAutoPitstop.Location = new System.Drawing.Point(264, 280);
			this.chkAidAutoPitstop.ReadOnly = true;
			this.chkAidAutoPitstop.Size = new System.Drawing.Size(124, 16);
			this.chkAidAutoPitstop.Text = "Auto pitstop";
			// 
			// lnkJoinServer
			// 
			this.lnkJoinServer.Location = new System.Drawing.Point(8, 324);
			this.lnkJoinServer.Size = new System.Drawing.Size(64, 16);
			this.lnkJoinServer.Text = "Join server";
			this.lnkJoinServer.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkJoinServer_LinkClicked);
			// 
			// lnkRefresh
			// 
			this.lnkRefresh.Location = new System.Drawing.Point(320, 324);
			this.lnkRefresh.Size = new System.Drawing.Size(64, 16);
			this.lnkRefresh.Text = "Refresh";
			this.lnkRefresh.TextAlign = System.Drawing.ContentAlignment.TopRight;
			this.lnkRefresh.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkRefresh_LinkClicked);
			// 
			// FrmServer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(392, 348);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.label1, this.label2, this.label3, this.label4, this.label5, this.label6, this.label7, this.label8, this.label9,
				this.txtGameName, this.txtAddress, this.txtMod, this.txtTrack, this.txtCarClasses, this.txtRacers, this.txtSession, this.txtPing,
				this.chkPassworded, this.chkRacecast,
				this.chkAidTractionControl, this.chkAidAntiLockBraking, this.chkAidStabilityControl, this.chkAidAutoShift,
				this.chkAidAutoClutch, this.chkAidInvulnerability, this.chkAidOppositeLock, this.chkAidSteeringHelp,
				this.chkAidBrakingHelp, this.chkAidSpinRecovery, this.chkAidAutoPitstop,
				this.lnkJoinServer, this.lnkRefresh});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "FrmServer";
			this.Text = "Server";
			this.Closed += new System.EventHandler(this.FrmServer_Closed);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
