/*
 * Builds a fixed-size About dialog. The constructor runs the designer layout first, so the
 * controls exist. It then puts the given icon in both the window and the picture box, and puts the
 * entry assembly's version in the label. OK, or Enter, closes the dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace syneRia.Modules.Systray.Gui
{
	/// <summary>
	/// About box: the program's icon, name and version.
	/// </summary>
	public class FrmAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox picIcon;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Button btnOk;
		private System.ComponentModel.Container components = null;

		public FrmAbout(Icon icon)
		{
			InitializeComponent();
			this.Icon = icon;
			picIcon.Image = icon.ToBitmap();
			lblName.Text = "syneRia " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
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
			this.picIcon = new System.Windows.Forms.PictureBox();
			this.lblName = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// picIcon
			// 
			this.picIcon.Location = new System.Drawing.Point(16, 16);
			this.picIcon.Name = "picIcon";
			this.picIcon.Size = new System.Drawing.Size(32, 32);
			this.picIcon.TabIndex = 0;
			this.picIcon.TabStop = false;
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(64, 24);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(184, 16);
			this.lblName.TabIndex = 1;
			// 
			// btnOk
			// 
			this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOk.Location = new System.Drawing.Point(96, 64);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 2;
			this.btnOk.Text = "OK";
			// 
			// FrmAbout
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(264, 101);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.picIcon);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmAbout";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "About syneRia";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
