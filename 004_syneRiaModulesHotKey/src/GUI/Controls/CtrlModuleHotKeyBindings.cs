using syneRia.Framework.Interfaces;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace syneRia.Modules.HotKey.GUI.Controls
{
	/// <summary>
	/// Summary description for CtrlModuleHotKeyBindings.
	/// </summary>
	public class CtrlModuleHotKeyBindings : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.GroupBox gbModuleLimit;
		private IModule _module;
		private HotKeyBinding[] _hotKeyBindings;
		private Hashtable _ctrlToBinding;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CtrlModuleHotKeyBindings()
		{
			InitializeComponent();

			_ctrlToBinding = new Hashtable();
			_module = null;
			_hotKeyBindings = null;
		}

		public void Initialise(IModule module, HotKeyBinding[] hotKeyBindings)
		{
			_module = module;
			_hotKeyBindings = hotKeyBindings;

			setModuleInfo();
			buildHotKeyBindingControls();
		}

		public void Save()
		{
			guiToHotKeyBindings();
		}

		private void setModuleInfo()
		{
			gbModuleLimit.Text = _module.GetModuleName();
		}

		private void buildHotKeyBindingControls()
		{
			int controlTop = 16; // top of first hotkey action control within groupbox
			foreach (HotKeyBinding hotKeyBinding in _hotKeyBindings)
			{
				CtrlHotKeyBinding ctrlHotKeyBinding = new CtrlHotKeyBinding();
				ctrlHotKeyBinding.HotKeyChanged += new EventHandler(ctrl_HotKeyChanged);
				ctrlHotKeyBinding.Top = controlTop;
				ctrlHotKeyBinding.Left = 8;
				// The row fills the client width, with 8 px left at each side.
				ctrlHotKeyBinding.Width = gbModuleLimit.ClientSize.Width - 16;
				gbModuleLimit.Controls.Add(ctrlHotKeyBinding);
				ctrlHotKeyBinding.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				// This runs after the row is added and its HotKeyChanged handler attached. The
				// initial selections raise no event, because the row attaches its own handlers
				// last.
				ctrlHotKeyBinding.Initialise(hotKeyBinding.HotKeyAction, hotKeyBinding.HotKey);
				_ctrlToBinding.Add(ctrlHotKeyBinding, hotKeyBinding);
				// Each row advances by its own height plus an 8 px gap. With 20 px rows the tops
				// are 16, 44 and 72.
				controlTop = controlTop + 8 + ctrlHotKeyBinding.Height;
			}

			// adjust the height of this control according to how many controls were added
			int heightLost = (gbModuleLimit.ClientSize.Height - controlTop);
			// This shrinks the control so the group box, anchored to the bottom, ends just after
			// the last row. With no bindings, only the first top offset of 16 remains.
			this.Height -= heightLost;
		}

		private void guiToHotKeyBindings()
		{
			// Hashtable order is unspecified, but each row writes only its own binding. A row with
			// no letter chosen stores null.
			foreach (CtrlHotKeyBinding ctrl in _ctrlToBinding.Keys)
			{
				((HotKeyBinding) _ctrlToBinding[ctrl]).HotKey = ctrl.HotKey;
			}
			
		}

		// event used to store any changes a user has made to the hotkeys
		// there is already a changed event for the textboxes and comboboxes however this gets set when
        // the initial values are put into the controls, which makes it difficult to detect valid changes

		public event EventHandler HotKeyChanged;
		public void OnHotKeyChanged()
		{
			if (HotKeyChanged != null)
				HotKeyChanged(this, new EventArgs());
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

		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.gbModuleLimit = new System.Windows.Forms.GroupBox();
			this.SuspendLayout();
			// 
			// gbModuleLimit
			// 
			this.gbModuleLimit.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.gbModuleLimit.Location = new System.Drawing.Point(0, 0);
			this.gbModuleLimit.Name = "gbModuleLimit";
			this.gbModuleLimit.Size = new System.Drawing.Size(392, 320);
			this.gbModuleLimit.TabIndex = 0;
			this.gbModuleLimit.TabStop = false;
			// 
			// CtrlModuleHotKeyBindings
			// 
			this.Controls.Add(this.gbModuleLimit);
			this.Name = "CtrlModuleHotKeyBindings";
			this.Size = new System.Drawing.Size(392, 320);
			this.ResumeLayout(false);

		}
		#endregion

		private void ctrl_HotKeyChanged(object sender, EventArgs e)
		{
			OnHotKeyChanged();
		}
	}
}
