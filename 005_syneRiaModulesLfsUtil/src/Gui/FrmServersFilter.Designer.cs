namespace syneRia.Modules.LfsUtil.Gui
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Windows.Forms;
	using syneRia.Modules.LfsUtil.Gui.Controls;

	public partial class FrmServersFilter : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtServerName;
		private System.Windows.Forms.ComboBox cboTrack;
		private System.Windows.Forms.ComboBox cboTrackConfiguration;
		private System.Windows.Forms.ComboBox cboTrackDirection;
		private System.Windows.Forms.NumericUpDown numMinAmountJoined;
		private System.Windows.Forms.NumericUpDown numMinAmountAllowed;
		private System.Windows.Forms.CheckBox chkFilterFullServers;
		private System.Windows.Forms.NumericUpDown numMinQualifyLength;
		private System.Windows.Forms.NumericUpDown numMinRaceLengthLaps;
		private System.Windows.Forms.NumericUpDown numMinRaceLengthHours;
		private System.Windows.Forms.Button btnSet;
		/// <summary>
		/// Server types, rules and cars; each box's Tag holds the name of its filter property.
		/// </summary>
		private ChkBase[] _threeStateBoxes;

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.txtServerName = new System.Windows.Forms.TextBox();
			this.cboTrack = new System.Windows.Forms.ComboBox();
			this.cboTrackConfiguration = new System.Windows.Forms.ComboBox();
			this.cboTrackDirection = new System.Windows.Forms.ComboBox();
			this.numMinAmountJoined = new System.Windows.Forms.NumericUpDown();
			this.numMinAmountAllowed = new System.Windows.Forms.NumericUpDown();
			this.chkFilterFullServers = new System.Windows.Forms.CheckBox();
			this.numMinQualifyLength = new System.Windows.Forms.NumericUpDown();
			this.numMinRaceLengthLaps = new System.Windows.Forms.NumericUpDown();
			this.numMinRaceLengthHours = new System.Windows.Forms.NumericUpDown();
			this.btnSet = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtServerName
			// 
			this.txtServerName.Location = new System.Drawing.Point(132, 8);
			this.txtServerName.Size = new System.Drawing.Size(276, 20);
			this.txtServerName.TextChanged += new System.EventHandler(this.filterControl_Changed);
			// 
			// cboTrack, cboTrackConfiguration, cboTrackDirection
			// 
			this.cboTrack.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboTrack.Location = new System.Drawing.Point(132, 36);
			this.cboTrack.Size = new System.Drawing.Size(88, 21);
			this.cboTrack.Items.Add("Any");
			for(int i = 0; i <= 6; i++)
				this.cboTrack.Items.Add(EnumUtil.TrackToString((LfsTrack)i));
			this.cboTrack.SelectedIndexChanged += new System.EventHandler(this.cboTrack_SelectedIndexChanged);
			this.cboTrackConfiguration.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboTrackConfiguration.Location = new System.Drawing.Point(224, 36);
			this.cboTrackConfiguration.Size = new System.Drawing.Size(104, 21);
			this.cboTrackConfiguration.SelectedIndexChanged += new System.EventHandler(this.filterControl_Changed);
			this.cboTrackDirection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboTrackDirection.Location = new System.Drawing.Point(328, 36);
			this.cboTrackDirection.Size = new System.Drawing.Size(80, 21);
			this.cboTrackDirection.Items.AddRange(new object[] { "Any", EnumUtil.TrackDirectionToString(LfsTrackDirection.Normal), EnumUtil.TrackDirectionToString(LfsTrackDirection.Reversed) });
			this.cboTrackDirection.SelectedIndexChanged += new System.EventHandler(this.filterControl_Changed);
			// 
			// numbers and chkFilterFullServers
			// 
			NumericUpDown[] numbers = { numMinAmountJoined, numMinAmountAllowed, numMinQualifyLength, numMinRaceLengthLaps, numMinRaceLengthHours };
			string[] numberTexts = { "Min. racers:", "Min. server size:", "Min. qualify minutes:", "Min. race laps:", "Min. race hours:" };
			for(int i = 0; i < numbers.Length; i++)
			{
				Point location = new System.Drawing.Point(i % 2 == 0 ? 8 : 216, 68 + (i / 2) * 24);
				this.Controls.Add(newLabel(numberTexts[i], location));
				numbers[i].Location = new System.Drawing.Point(location.X + 128, location.Y - 2);
				numbers[i].Maximum = 1000;
				numbers[i].Size = new System.Drawing.Size(56, 20);
				numbers[i].ValueChanged += new System.EventHandler(this.filterControl_Changed);
				this.Controls.Add(numbers[i]);
			}
			this.chkFilterFullServers.Location = new System.Drawing.Point(216, 116);
			this.chkFilterFullServers.Size = new System.Drawing.Size(192, 16);
			this.chkFilterFullServers.Text = "Hide full servers";
			this.chkFilterFullServers.CheckedChanged += new System.EventHandler(this.filterControl_Changed);
			// 
			// three-state boxes: server types, rules, cars
			// 
			ArrayList boxes = new ArrayList();
			addThreeStateBoxes(boxes, "Server types:", 144, "ServerType", new string[] { "S1Old", "S1New", "S2" },
				new string[] { EnumUtil.ServerTypeToString(LfsServerType.OldS1), EnumUtil.ServerTypeToString(LfsServerType.NewS1), EnumUtil.ServerTypeToString(LfsServerType.S2) });
			string[] rules = Enum.GetNames(typeof(LfsRules)), ruleTexts = new string[rules.Length];
			for(int i = 0; i < rules.Length; i++)
				ruleTexts[i] = EnumUtil.RulesToString((LfsRules)Enum.Parse(typeof(LfsRules), rules[i]))[0];
			addThreeStateBoxes(boxes, "Rules:", 184, "Rule", rules, ruleTexts);
			string[] cars = Enum.GetNames(typeof(LfsCars)), carTexts = new string[cars.Length];
			for(int i = 0; i < cars.Length; i++)
				carTexts[i] = EnumUtil.CarsToStrings((LfsCars)Enum.Parse(typeof(LfsCars), cars[i]))[0];
			addThreeStateBoxes(boxes, "Cars:", 260, "Car", cars, carTexts);
			_threeStateBoxes = (ChkBase[])boxes.ToArray(typeof(ChkBase));
			// 
			// btnSet
			// 
			this.btnSet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSet.Location = new System.Drawing.Point(336, 400);
			this.btnSet.Name = "btnSet";
			this.btnSet.Text = "Set";
			this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
			// 
			// FrmServersFilter
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(420, 432);
			this.Controls.Add(newLabel("Server name (regex):", new System.Drawing.Point(8, 10)));
			this.Controls.Add(newLabel("Track:", new System.Drawing.Point(8, 38)));
			this.Controls.AddRange(new Control[] { this.txtServerName, this.cboTrack, this.cboTrackConfiguration, this.cboTrackDirection, this.chkFilterFullServers, this.btnSet });
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FrmServersFilter";
			this.ShowInTaskbar = false;
			this.Text = "Servers filter";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion

		private Label newLabel(string text, Point location)
		{
			Label label = new Label();
			label.Location = location;
			label.Size = new System.Drawing.Size(120, 16);
			label.Text = text;
			return label;
		}

		/// <summary>
		/// A caption, then the boxes three to a row.
		/// </summary>
		private void addThreeStateBoxes(ArrayList boxes, string caption, int top, string prefix, string[] properties, string[] texts)
		{
			this.Controls.Add(newLabel(caption, new System.Drawing.Point(8, top)));
			for(int i = 0; i < properties.Length; i++)
			{
				ChkBase chk = new ChkBase();
				chk.Location = new System.Drawing.Point(8 + (i % 3) * 136, top + 18 + (i / 3) * 18);
				chk.Size = new System.Drawing.Size(132, 16);
				chk.Tag = prefix + properties[i];
				chk.Text = texts[i];
				chk.ThreeState = true;
				chk.CheckStateChanged += new System.EventHandler(this.filterControl_Changed);
				this.Controls.Add(chk);
				boxes.Add(chk);
			}
		}

		/// <summary>
		/// The configurations follow the track: "Any", then the chosen track's layouts in order.
		/// </summary>
		private void cboTrack_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			LfsTrack track = (cboTrack.SelectedIndex == 0 ? LfsTrack.Unknown : (LfsTrack)(cboTrack.SelectedIndex - 1));
			cboTrackConfiguration.Items.Clear();
			cboTrackConfiguration.Items.Add("Any");
			foreach(object configuration in Enum.GetValues(EnumUtil.GetTrackConfigurationEnum(track)))
			{
				if(Convert.ToInt32(configuration) != (int)LfsTrackConfiguration.Unknown)
					cboTrackConfiguration.Items.Add(EnumUtil.TrackConfigurationToString(track, Convert.ToInt32(configuration)));
			}
			cboTrackConfiguration.SelectedIndex = 0;
			filterControl_Changed(sender, e);
		}

		private void filterControl_Changed(object sender, System.EventArgs e)
		{
			if(_localFilterChange == false)
				btnSet.Enabled = true;
		}

		private void btnSet_Click(object sender, System.EventArgs e)
		{
			if(uiToData())
				btnSet.Enabled = false;
		}
	}
}
