using System;
using System.Drawing;
using System.Windows.Forms;

namespace syneRia.Modules.Systray.Gui
{
	/// <summary>
	/// A tray icon over the WinForms NotifyIcon whose Click is raised for the left button only;
	/// the right button opens the ContextMenu.
	/// </summary>
	public class NotifyIconEx : IDisposable
	{
		private NotifyIcon _notifyIcon;

		public event EventHandler Click;

		public Icon Icon
		{
			set
			{
				_notifyIcon.Icon = value;
			}
		}

		public string Text
		{
			set
			{
				_notifyIcon.Text = value;
			}
		}

		public bool Visible
		{
			get
			{
				return _notifyIcon.Visible;
			}
			set
			{
				_notifyIcon.Visible = value;
			}
		}

		public ContextMenu ContextMenu
		{
			set
			{
				_notifyIcon.ContextMenu = value;
			}
		}

		public NotifyIconEx()
		{
			_notifyIcon = new NotifyIcon();
			_notifyIcon.MouseUp += new MouseEventHandler(_notifyIcon_MouseUp);
		}

		public void Dispose()
		{
			_notifyIcon.Dispose();
		}

		private void _notifyIcon_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && Click != null)
				Click(this, e);
		}
	}
}
