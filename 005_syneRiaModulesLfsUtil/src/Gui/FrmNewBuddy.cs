/*
 * Dialog that collects a buddy's registered name and an optional display name. It rejects an empty
 * name and a name already in the caller's list. A name that passes those checks is looked up with
 * LfsUtil.IsBuddyNameExistant; if it is not found or the lookup throws, the user decides whether
 * to keep it. Only on acceptance are both names stored and DialogResult set to OK. The properties
 * return those stored values, and their setters also fill the text boxes so a caller can prefill
 * them.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;

namespace syneRia.Modules.LfsUtil.Gui
{
	/// <summary>
	/// Summary description for FrmNewBuddy.
	/// </summary>
	public class FrmNewBuddy : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtRegisteredName;
		private System.Windows.Forms.TextBox txtDisplayName;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox groupBox1;

		private string _registeredName;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private string _displayName;
		/// <summary>
		/// Registered names already in use, supplied by the caller. It may be null, which skips the
		/// duplicate check. ArrayList.Contains compares with Equals, so string matches are exact
		/// and case-sensitive.
		/// </summary>
		private ArrayList _usedRegisteredNames;
		/// <summary>
		/// Setting writes both the field and the text box. Reading returns the field, which
		/// btnOk_Click overwrites from the text boxes only when the entry is accepted.
		/// </summary>
		public string RegisteredName
		{
			get { return _registeredName; }
			set
			{
				_registeredName = value;
				txtRegisteredName.Text = _registeredName;
			}
		}

		public string DisplayName
		{
			get { return _displayName; }
			set
			{
				_displayName = value;
				txtDisplayName.Text = _displayName;
			}
		}
		
		private System.ComponentModel.Container components = null;

		public FrmNewBuddy(ArrayList usedRegisteredNames)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			_usedRegisteredNames = usedRegisteredNames;
		}

		#region Dispose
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
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtRegisteredName = new System.Windows.Forms.TextBox();
			this.txtDisplayName = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Registered name:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(152, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "Display name (not required):";
			// 
			// txtRegisteredName
			// 
			this.txtRegisteredName.Location = new System.Drawing.Point(160, 16);
			this.txtRegisteredName.MaxLength = 24;
			this.txtRegisteredName.Name = "txtRegisteredName";
			this.txtRegisteredName.TabIndex = 2;
			this.txtRegisteredName.Text = "";
			this.txtRegisteredName.TextChanged += new System.EventHandler(this.txtRegisteredName_TextChanged);
			// 
			// txtDisplayName
			// 
			this.txtDisplayName.Location = new System.Drawing.Point(160, 40);
			this.txtDisplayName.Name = "txtDisplayName";
			this.txtDisplayName.TabIndex = 3;
			this.txtDisplayName.Text = "";
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(192, 88);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 4;
			this.btnOk.Text = "Ok";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(116, 88);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(0, 72);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(280, 8);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// FrmNewBuddy
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(274, 117);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.txtRegisteredName);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.txtDisplayName);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmNewBuddy";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "New buddy";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// btnOk has no DialogResult of its own, so the form stays open after every failed check
		/// until this handler sets DialogResult.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			if(txtRegisteredName.Text.Length == 0)
			{
				// No registered name entered, show error.
				errorProvider.SetError(txtRegisteredName, "This field is required.");
			}

			else if(_usedRegisteredNames!=null && _usedRegisteredNames.Contains(txtRegisteredName.Text))
			{
				// Buddy already added
				errorProvider.SetError(txtRegisteredName, "This name is already added.");
			}

			else
			{
				bool accepted = false;

				// check name
				try
				{
					accepted = LfsUtil.IsBuddyNameExistant(txtRegisteredName.Text);
					if(!accepted)
					{
						DialogResult res = MessageBox.Show(
							this, 
							"This doesn't appear to be an existing name. " + 
							"Do you want to continue creating a buddy with this name?",
							"Question",
							MessageBoxButtons.YesNo,
							MessageBoxIcon.Question);
						if(res == DialogResult.Yes)
						{
							accepted = true;
						}
					}
				}
				catch(WebException)
				{
					// Every WebException is reported as a timeout; this clause must come before
					// the general Exception clause because WebException derives from it.
					DialogResult res = MessageBox.Show(
						this, 
						"A timeout has occured while trying to contact lfsworld to check the name. " +
						"Do you want to continue creating a buddy with this name?",
						"Error",
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Error);
					if(res == DialogResult.Yes)
					{
						accepted = true;
					}
				}
				catch(Exception)
				{
					DialogResult res = MessageBox.Show(
						this, 
						"An error has occured while trying to contact lfsworld to check the name. " +
						"Do you want to continue creating a buddy with this name?",
						"Error",
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Error);
					if(res == DialogResult.Yes)
					{
						accepted = true;
					}
				}

				// The display name is copied as typed, even when empty; setting DialogResult to OK
				// closes the form when it is shown modally.
				if(accepted)
				{
					_registeredName = txtRegisteredName.Text;
					_displayName = txtDisplayName.Text;
					DialogResult = DialogResult.OK;
				}
			}
		}

		/// <summary>
		/// Clears the error as soon as any text is present, which also clears a duplicate-name
		/// error on the next non-empty edit.
		/// </summary>
		private void txtRegisteredName_TextChanged(object sender, EventArgs e)
		{
			if(txtRegisteredName.Text.Length != 0)
			{
				errorProvider.SetError(txtRegisteredName, "");
			}
		}


	}
}
