/*
 * Dialog that asks for a filter name: OK accepts only non-empty text absent from the list of names
 * passed in, otherwise it shows an error beside the box and keeps the dialog open. The caller
 * reads FilterName after DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace syneRia.Modules.RFactorUtil.Gui
{
	/// <summary>
	/// Asks for the name of a filter.
	/// </summary>
	public class FrmFilterName : System.Windows.Forms.Form
	{
		private string _name;

		ArrayList _usedNames;

		/// <summary>
		/// The setter also fills the text box, so setting it before showing pre-fills the dialog;
		/// the getter returns the last accepted text, not the box's live contents.
		/// </summary>
		public string FilterName
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				txtName.Text = _name;
			}
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ErrorProvider errorProvider;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmFilterName( ArrayList usedNames )
		{
			InitializeComponent();

			_usedNames = usedNames;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Name:";
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(64, 16);
			this.txtName.MaxLength = 24;
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(192, 20);
			this.txtName.TabIndex = 2;
			this.txtName.Text = "";
			this.txtName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(192, 64);
			this.btnOk.Name = "btnOk";
			this.btnOk.TabIndex = 4;
			this.btnOk.Text = "Ok";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(116, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(0, 48);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(280, 8);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// FrmFilterName
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(274, 96);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.txtName);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmFilterName";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Filter";
			this.ResumeLayout(false);

		}
		#endregion

		private void btnOk_Click(object sender, EventArgs e)
		{
			if( txtName.Text.Length == 0 )
			{
				errorProvider.SetError( txtName, "This field is required." );
				return;
			}

			// A null list skips the duplicate check; Contains compares with Equals, so "Fast" and
			// "fast" count as different.
			if( _usedNames != null && _usedNames.Contains( txtName.Text ) )
			{
				errorProvider.SetError( txtName, "This name already exists." );
				return;
			}
		
			_name = txtName.Text;
			DialogResult = DialogResult.OK;
		}

		private void txtName_TextChanged(object sender, EventArgs e)
		{
			// Any non-empty edit clears the error, whether it was the empty-field or the
			// duplicate-name one.
			if( txtName.Text.Length != 0 )
			{
				errorProvider.SetError( txtName, "" );
			}
		}
	}
}
