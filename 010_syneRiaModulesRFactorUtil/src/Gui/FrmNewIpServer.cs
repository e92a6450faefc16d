/*
 * Collects an address and port for joining a server. The caller may preset both through the
 * properties, which also fill the text boxes, then shows the dialog and reads IP and Port back
 * after OK. A Join click stores them only when both inputs are valid.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace syneRia.Modules.RFactorUtil.Gui
{
	/// <summary>
	/// Asks for the address and port of a server to join.
	/// </summary>
	public class FrmNewIpServer : System.Windows.Forms.Form
	{
		/// <summary>
		/// Hold the preset or last accepted values; they change only through the setters or a Join
		/// click whose checks pass.
		/// </summary>
		private IPAddress _ip;
		private int _port;

		/// <summary>
		/// May be null. The setters fill the text boxes.
		/// </summary>
		public IPAddress IP
		{
			get { return _ip; }
			set
			{
				_ip = value;
				txtIp.Text = _ip == null ? "" : _ip.ToString();
			}
		}

		public int Port
		{
			get { return _port; }
			set
			{
				_port = value;
				txtPort.Text = _port.ToString();
			}
		}

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtIp;
		private System.Windows.Forms.TextBox txtPort;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.ComponentModel.Container components = null;

		public FrmNewIpServer()
		{
			InitializeComponent();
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
			this.txtIp = new System.Windows.Forms.TextBox();
			this.txtPort = new System.Windows.Forms.TextBox();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 20);
			this.label1.Size = new System.Drawing.Size(48, 16);
			this.label1.Text = "IP:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 44);
			this.label2.Size = new System.Drawing.Size(48, 16);
			this.label2.Text = "Port:";
			// 
			// txtIp
			// 
			this.txtIp.Location = new System.Drawing.Point(64, 16);
			this.txtIp.Name = "txtIp";
			this.txtIp.Size = new System.Drawing.Size(192, 20);
			// 
			// txtPort
			// 
			this.txtPort.Location = new System.Drawing.Point(64, 40);
			this.txtPort.MaxLength = 5;
			this.txtPort.Name = "txtPort";
			this.txtPort.Size = new System.Drawing.Size(64, 20);
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(192, 88);
			this.btnOk.Name = "btnOk";
			this.btnOk.Text = "Join";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(116, 88);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			// 
			// groupBox1
			// 
			this.groupBox1.Location = new System.Drawing.Point(0, 72);
			this.groupBox1.Size = new System.Drawing.Size(280, 8);
			this.groupBox1.TabStop = false;
			// 
			// errorProvider
			// 
			this.errorProvider.ContainerControl = this;
			// 
			// FrmNewIpServer
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(274, 120);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.groupBox1, this.btnCancel, this.btnOk, this.txtPort, this.txtIp, this.label2, this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmNewIpServer";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Join by IP";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Keeps the dialog open until the address parses and the port lies in 1..65535; only then
		/// are IP and Port taken over and the dialog closes with OK.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			IPAddress ip;
			int port;
			// Both checks run before the early return, so a bad address and a bad port are flagged
			// together, and an empty message clears a field's icon. For example, port text "70000"
			// parses as an int but is above IPEndPoint.MaxPort (65535), so it gets the error.
			errorProvider.SetError(txtIp, IPAddress.TryParse(txtIp.Text, out ip) ? "" : "This is not a valid IP address.");
			errorProvider.SetError(txtPort, int.TryParse(txtPort.Text, out port) && port >= 1 && port <= IPEndPoint.MaxPort ? "" : "The port must lie between 1 and 65535.");
			if (errorProvider.GetError(txtIp).Length > 0 || errorProvider.GetError(txtPort).Length > 0)
			{
				return;
			}
			// The fields are written directly rather than through the setters, so the text boxes
			// keep exactly what was typed.
			_ip = ip;
			_port = port;
			// Setting DialogResult closes the modal dialog with OK.
			DialogResult = DialogResult.OK;
		}
	}
}
