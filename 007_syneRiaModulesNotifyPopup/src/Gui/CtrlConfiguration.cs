/*
 * Settings panel for the popup module: a list of attached screens picks where notifications
 * appear, and four radio buttons choose when they are suppressed. Initialise must supply the
 * module and settings tree before GetPanelName or LoadSettings is called. LoadSettings fills the
 * controls from the tree and only then attaches the change handlers, which EndSettings detaches
 * again. SaveSettings replaces the tree's contents with two values: the screen as a list index and
 * the suppression choice as an enum name.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;


using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration;

namespace syneRia.Modules.NotifyPopup.Gui
{
	/// <summary>
	/// Summary description for CtrlConfiguration.
	/// </summary>
	public class CtrlConfiguration : PanelBase
	{
		private System.Windows.Forms.GroupBox gbScreenSelect;
		private System.Windows.Forms.ListBox lstScreens;

		private IModule _module;
		private SettingsTree _settingsTree;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton rbSurpressNotificationsNever;
		private System.Windows.Forms.RadioButton rbSurpressNotificationsSameScreen;
		private System.Windows.Forms.RadioButton rbSurpressNotificationsAnyScreen;
		private System.Windows.Forms.RadioButton rbSurpressNotificationsAlways;
		/// <summary>
		/// Kept in fields so the same delegate instances are attached in LoadSettings and detached
		/// in EndSettings.
		/// </summary>
		private EventHandler _lstScreensSelectedIndexChanged;
		private EventHandler _rbSurpressNotificationsCheckedChanged;

		private class ScreenEx
		{
			private Screen _screen;

			public Screen Screen
			{
				get
				{
					return _screen;
				}
			}

			private int _index = -1;

			public ScreenEx(Screen screen)
			{
				_screen = screen;
			}

			/// <summary>
			/// The label uses the screen's zero-based position in Screen.AllScreens, looked up on
			/// first use and then kept, e.g. "Screen  0 (primary)". If the screen is not found, the
			/// index stays -1 and the lookup runs again on the next call.
			/// </summary>
			public override string ToString()
			{
				if (_index == -1)
				{
					retrieveIndex();
				}
				return "Screen  " + _index + ((_screen.Primary) ? " (primary)" : "");
			}

			private void retrieveIndex()
			{
				IEnumerator screenEnumerator = Screen.AllScreens.GetEnumerator();
				int index = 0;
				while (screenEnumerator.MoveNext())
				{
					Screen screen = (Screen)screenEnumerator.Current;
					if (screen.Equals(_screen))
					{
						_index = index;
					}
					index++;
				}
			}

			/// <summary>
			/// Equality and hash code are handed to the wrapped Screen, with the argument passed on
			/// as given.
			/// </summary>
			public override bool Equals(object obj)
			{
				return (_screen.Equals(obj));
			}

			public override int GetHashCode()
			{
				return _screen.GetHashCode();
			}
		}

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CtrlConfiguration()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			_lstScreensSelectedIndexChanged = new EventHandler(lstScreens_SelectedIndexChanged);
			_rbSurpressNotificationsCheckedChanged = new EventHandler(rbSurpressNotifications_CheckedChanged);
		}

		public void Initialise(IModule module, SettingsTree settingsTree)
		{
			_module = module;
			_settingsTree = settingsTree;
		}

		#region ICustomPanel Member

		public override string GetPanelName()
		{
			return _module.GetModuleName();
		}

		public override void LoadSettings()
		{
			refreshScreensList();

			// Set selected screen from setting
			IEnumerator settingChild = _settingsTree[Constants.SettingScreenSelection];
			if (settingChild != null)
			{
				while (settingChild.MoveNext())
				{
					Setting setting = (Setting)settingChild.Current;
					try
					{
						// A value that is not a number throws and is skipped by the empty catch. A
						// number outside the screen count is ignored, leaving the selection
						// unchanged.
						int selectedScreen = int.Parse(setting.Value);
						if ((selectedScreen >= 0) && (selectedScreen < Screen.AllScreens.Length))
						{
							lstScreens.SelectedIndex = selectedScreen;
						}
					}
					catch {}
				}
			}

			settingChild = _settingsTree[Constants.SettingSurpressPopups];
			if (settingChild != null)
			{
				while (settingChild.MoveNext())
				{
					Setting setting = (Setting)settingChild.Current;
					try
					{
						// Names match regardless of case. An unknown name throws and is skipped,
						// keeping the current choice, which by the designer's default is the
						// same-screen option.
						switch((SurpressNotificationsSetting)Enum.Parse(typeof(SurpressNotificationsSetting), setting.Value, true))
						{
							case SurpressNotificationsSetting.noSurpress:
								rbSurpressNotificationsNever.Checked = true;
								break;
							case SurpressNotificationsSetting.surpressWhenSameScreenFullscreenApp:
								rbSurpressNotificationsSameScreen.Checked = true;
								break;
							case SurpressNotificationsSetting.surpressWhenFullScreenApp:
								rbSurpressNotificationsAnyScreen.Checked = true;
								break;
							case SurpressNotificationsSetting.alwaysSurpress:
								rbSurpressNotificationsAlways.Checked = true;
								break;
						}
						
					}
					catch {}
				}
			}

			// Assign changed event
			lstScreens.SelectedIndexChanged += _lstScreensSelectedIndexChanged;
			// Handlers are attached only after the stored values are applied, so filling the
			// controls raises no configuration change.
			rbSurpressNotificationsNever.CheckedChanged += _rbSurpressNotificationsCheckedChanged;
			rbSurpressNotificationsSameScreen.CheckedChanged += _rbSurpressNotificationsCheckedChanged;
			rbSurpressNotificationsAnyScreen.CheckedChanged += _rbSurpressNotificationsCheckedChanged;
			rbSurpressNotificationsAlways.CheckedChanged += _rbSurpressNotificationsCheckedChanged;
		}

		public override void SaveSettings()
		{
			// The change event stays suspended while the tree is cleared and refilled, and is
			// reactivated after both values are written. With no screen selected, "0" is written
			// as the screen index.
			_settingsTree.SuspendSettingsTreeChangedEvent();
			_settingsTree.ClearSettings();
			_settingsTree.ClearSettingsTrees();

			// Write selected screen to setting
			_settingsTree.AddSetting(new Setting(Constants.SettingScreenSelection, null, (lstScreens.SelectedIndex) == -1 ? "0" : lstScreens.SelectedIndex.ToString()));

			// Write surpress popups setting
			SurpressNotificationsSetting setting;
			// Never and Always are tested before AnyScreen. When none of those three is checked,
			// the same-screen option is saved, which is also the designer's default.
			if (rbSurpressNotificationsNever.Checked)
			{
				setting = SurpressNotificationsSetting.noSurpress;
			}
			else if (rbSurpressNotificationsAlways.Checked)
			{
				setting = SurpressNotificationsSetting.alwaysSurpress;
			}
			else if (rbSurpressNotificationsAnyScreen.Checked)
			{
				setting = SurpressNotificationsSetting.surpressWhenFullScreenApp;
			}
			else
			{
				setting = SurpressNotificationsSetting.surpressWhenSameScreenFullscreenApp;
			}
			
			// Stored as the enum member name, which LoadSettings parses back case-insensitively.
			_settingsTree.AddSetting(new Setting(Constants.SettingSurpressPopups, null, setting.ToString()));

			// Activate settings tree changed event
			_settingsTree.ActivateSettingsTreeChangedEvent(true);
		}

		public override void EndSettings()
		{
			// Release changed event
			lstScreens.SelectedIndexChanged -= _lstScreensSelectedIndexChanged;
			rbSurpressNotificationsNever.CheckedChanged -= _rbSurpressNotificationsCheckedChanged;
			rbSurpressNotificationsSameScreen.CheckedChanged -= _rbSurpressNotificationsCheckedChanged;
			rbSurpressNotificationsAnyScreen.CheckedChanged -= _rbSurpressNotificationsCheckedChanged;
			rbSurpressNotificationsAlways.CheckedChanged -= _rbSurpressNotificationsCheckedChanged;
		}

		#endregion

		/// <summary>
		/// Items are added in Screen.AllScreens order, so a list index equals the screen's index
		/// there, and that number is what the setting stores.
		/// </summary>
		private void refreshScreensList()
		{
			lstScreens.Items.Clear();
			foreach (Screen screen in Screen.AllScreens)
			{
				lstScreens.Items.Add(new ScreenEx(screen));
			}
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.gbScreenSelect = new System.Windows.Forms.GroupBox();
			this.lstScreens = new System.Windows.Forms.ListBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.rbSurpressNotificationsNever = new System.Windows.Forms.RadioButton();
			this.rbSurpressNotificationsSameScreen = new System.Windows.Forms.RadioButton();
			this.rbSurpressNotificationsAnyScreen = new System.Windows.Forms.RadioButton();
			this.rbSurpressNotificationsAlways = new System.Windows.Forms.RadioButton();
			this.gbScreenSelect.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// gbScreenSelect
			// 
			this.gbScreenSelect.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gbScreenSelect.Controls.Add(this.lstScreens);
			this.gbScreenSelect.Location = new System.Drawing.Point(0, 0);
			this.gbScreenSelect.Name = "gbScreenSelect";
			this.gbScreenSelect.Size = new System.Drawing.Size(304, 216);
			this.gbScreenSelect.TabIndex = 0;
			this.gbScreenSelect.TabStop = false;
			this.gbScreenSelect.Text = "Select screen for notifications";
			// 
			// lstScreens
			// 
			this.lstScreens.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstScreens.Location = new System.Drawing.Point(3, 16);
			this.lstScreens.Name = "lstScreens";
			this.lstScreens.Size = new System.Drawing.Size(298, 186);
			this.lstScreens.TabIndex = 0;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.rbSurpressNotificationsAlways);
			this.groupBox1.Controls.Add(this.rbSurpressNotificationsAnyScreen);
			this.groupBox1.Controls.Add(this.rbSurpressNotificationsSameScreen);
			this.groupBox1.Controls.Add(this.rbSurpressNotificationsNever);
			this.groupBox1.Location = new System.Drawing.Point(0, 224);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(304, 160);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Surpress notifications";
			// 
			// rbSurpressNotificationsNever
			// 
			this.rbSurpressNotificationsNever.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.rbSurpressNotificationsNever.Location = new System.Drawing.Point(8, 24);
			this.rbSurpressNotificationsNever.Name = "rbSurpressNotificationsNever";
			this.rbSurpressNotificationsNever.Size = new System.Drawing.Size(280, 32);
			this.rbSurpressNotificationsNever.TabIndex = 1;
			this.rbSurpressNotificationsNever.Text = "Never surpress notifications";
			// 
			// rbSurpressNotificationsSameScreen
			// 
			this.rbSurpressNotificationsSameScreen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.rbSurpressNotificationsSameScreen.Checked = true;
			this.rbSurpressNotificationsSameScreen.Location = new System.Drawing.Point(8, 56);
			this.rbSurpressNotificationsSameScreen.Name = "rbSurpressNotificationsSameScreen";
			this.rbSurpressNotificationsSameScreen.Size = new System.Drawing.Size(280, 32);
			this.rbSurpressNotificationsSameScreen.TabIndex = 2;
			this.rbSurpressNotificationsSameScreen.TabStop = true;
			this.rbSurpressNotificationsSameScreen.Text = "Surpress notification when a fullscreen application (e.g. game) is running on the" +
				" same screen";
			// 
			// rbSurpressNotificationsAnyScreen
			// 
			this.rbSurpressNotificationsAnyScreen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.rbSurpressNotificationsAnyScreen.Location = new System.Drawing.Point(8, 88);
			this.rbSurpressNotificationsAnyScreen.Name = "rbSurpressNotificationsAnyScreen";
			this.rbSurpressNotificationsAnyScreen.Size = new System.Drawing.Size(280, 32);
			this.rbSurpressNotificationsAnyScreen.TabIndex = 3;
			this.rbSurpressNotificationsAnyScreen.Text = "Surpress notification when a fullscreen application (e.g. game) is running on any" +
				" screen";
			// 
			// rbSurpressNotificationsAlways
			// 
			this.rbSurpressNotificationsAlways.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.rbSurpressNotificationsAlways.Location = new System.Drawing.Point(8, 120);
			this.rbSurpressNotificationsAlways.Name = "rbSurpressNotificationsAlways";
			this.rbSurpressNotificationsAlways.Size = new System.Drawing.Size(280, 32);
			this.rbSurpressNotificationsAlways.TabIndex = 4;
			this.rbSurpressNotificationsAlways.Text = "Always surpress notifications";
			// 
			// CtrlConfiguration
			// 
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.gbScreenSelect);
			this.Name = "CtrlConfiguration";
			this.Size = new System.Drawing.Size(304, 384);
			this.gbScreenSelect.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void lstScreens_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			OnConfigurationChanged();
		}

		/// <summary>
		/// Radio buttons raise CheckedChanged both for the one being unchecked and the one being
		/// checked, so one user choice reports two configuration changes.
		/// </summary>
		private void rbSurpressNotifications_CheckedChanged(object sender, System.EventArgs e)
		{
			OnConfigurationChanged();
		}
	}
}
