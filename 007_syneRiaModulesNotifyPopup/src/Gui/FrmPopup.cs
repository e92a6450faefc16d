/*
 * A borderless 152 by 152 popup window that stays out of the taskbar and is placed by its caller.
 * It hosts one CtrlContainer covering the client area and passes content to it through the
 * Initialise overloads. A right-click on the content closes the window, clicks and double-clicks
 * are re-raised as the form's own events, and closing fades the window out.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using syneRia.Modules.NotifyPopup.Gui.Controls;

namespace syneRia.Modules.NotifyPopup.Gui
{
	/// <summary>
	/// Summary description for FrmPopup.
	/// </summary>
	public class FrmPopup : Form
	{
		private System.ComponentModel.Container components = null;

		private CtrlContainer _container;

		#region constructors and destructors

		public FrmPopup()
		{
			InitializeComponent();
			// The form takes no input focus (ShowWithoutActivation); clicks are passed on through
			// the container's events.
			initControls();
		}

        #endregion

		#region properties

		public CtrlContainer CtrlContainer
		{
			get
			{
				return _container;
			}
		}

		#endregion

        #region methods

		public void Initialise(string text)
		{
			Initialise(null, text);
		}

		public void Initialise(string title, string text)
		{
			Initialise(null, title, text);
		}

		public void Initialise(Bitmap icon, string title, string text)
		{
			_container.Initialise(icon, title, text);
		}
		
        #region private methods

		/// <summary>
		/// Sized once from the form after InitializeComponent has set 152 by 152. It has no Dock or
		/// Anchor, so a later form resize does not resize it.
		/// </summary>
		private void initControls()
		{
			_container = new CtrlContainer();
			_container.Left = 0;
			_container.Top = 0;
			_container.Width = Width;
			_container.Height = Height;
			_container.MouseUp += _container_MouseUp;
			_container.Click += _container_Click;
			_container.DoubleClick += _container_DoubleClick;
			Controls.Add(_container);
		}

        #endregion

        #region protected methods
		
		protected override bool ShowWithoutActivation
		{
			get
			{
				return true;
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);

			// Fade out
			for (double i = Opacity; i > 0; i = i - 0.2)
			{
				// The fade blocks the UI thread. Each step sleeps 50 ms and pumps messages with
				// DoEvents so the new opacity shows, and the opacity drops by 0.2 per step, so
				// from 1.0 it lasts a few hundred milliseconds.
				Thread.Sleep(50);
				Application.DoEvents();
				Opacity = i;
				Invalidate();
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
		
        #endregion

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScale = false;
			this.ClientSize = new System.Drawing.Size(152, 152);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FrmPopup";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "FrmPopup";
		}

        #endregion

		/// <summary>
		/// Only the right button closes the popup; left clicks go on through Click.
		/// </summary>
		private void _container_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				Close();
			}
		}

		/// <summary>
		/// Re-raised as the form's Click and DoubleClick, so callers can subscribe on the form
		/// instead of the container.
		/// </summary>
		private void _container_Click(object sender, System.EventArgs e)
		{
			this.OnClick(e);
		}

		private void _container_DoubleClick(object sender, System.EventArgs e)
		{
			this.OnDoubleClick(e);
		}
	}
}
