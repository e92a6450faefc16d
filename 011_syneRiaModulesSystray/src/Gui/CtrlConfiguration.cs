/*
 * Lets the user reorder the module entries of the tray menu. Initialise stores a list owned by the
 * caller. LoadSettings copies that list's items into the list box, and the Up and Down buttons
 * move the selected item within the list box. SaveSettings then rewrites the caller's list in
 * place in the list-box order, numbers the positions, and raises SettingsSaved.
 */
using syneRia.Framework.Interfaces;
using syneRia.Modules.Configuration;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace syneRia.Modules.Systray.Gui
{
	/// <summary>
	/// The "Systray" tab: the order of the module entries in the tray menu.
	/// </summary>
	public class CtrlConfiguration : PanelBase
	{
		private System.Windows.Forms.ListBox lstModules;
		private System.Windows.Forms.Button btnUp;
		private System.Windows.Forms.Button btnDown;

		/// <summary>
		/// The module supplies the panel name.
		/// </summary>
		private IModule _module;
		/// <summary>
		/// The caller's list, which SaveSettings changes in place. The caller's list object itself
		/// is never replaced.
		/// </summary>
		private ArrayList _moduleMenuItemsOrder;

		public event EventHandler SettingsSaved;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CtrlConfiguration()
		{
			InitializeComponent();
		}

		/// <summary>
		/// This only stores references; SaveSettings writes the new order back into the list.
		/// </summary>
		public void Initialise(IModule module, ArrayList moduleMenuItemsOrder)
		{
			_module = module;
			_moduleMenuItemsOrder = moduleMenuItemsOrder;
		}

		/// <summary>
		/// Uses _module, so Initialise must run first.
		/// </summary>
		public override string GetPanelName()
		{
			return _module.GetModuleName();
		}

		public override void LoadSettings()
		{
			lstModules.Items.Clear();
			foreach (ModuleMenuItemOrder moduleMenuItemOrder in _moduleMenuItemsOrder)
			{
				lstModules.Items.Add(moduleMenuItemOrder);
			}
		}

		public override void SaveSettings()
		{
			// The list box is the source here, so LoadSettings must have filled it first. The same
			// item objects are put back in the new order.
			_moduleMenuItemsOrder.Clear();
			for (int index = 0; index < lstModules.Items.Count; index++)
			{
				ModuleMenuItemOrder moduleMenuItemOrder = (ModuleMenuItemOrder) lstModules.Items[index];
				// Positions follow the list-box order from 0; for example, the third entry gets 2.
				moduleMenuItemOrder.Position = index;
				_moduleMenuItemsOrder.Add(moduleMenuItemOrder);
			}

			OnSettingsSaved();
		}

		private void OnSettingsSaved()
		{
			if (SettingsSaved != null)
				SettingsSaved(this, new EventArgs());
		}

		/// <summary>
		/// Moves the selected entry by the offset, if there is room.
		/// </summary>
		private void moveSelected(int offset)
		{
			int index = lstModules.SelectedIndex;
			// With items A, B and C, selecting C and moving by +1 fails the bounds check, so
			// nothing happens. Selecting B and moving by -1 gives B, A, C. A SelectedIndex of -1,
			// meaning nothing is selected, is also rejected.
			if (index >= 0 && index + offset >= 0 && index + offset < lstModules.Items.Count)
			{
				object item = lstModules.Items[index];
				lstModules.Items.RemoveAt(index);
				lstModules.Items.Insert(index + offset, item);
				// The moved item is selected again, so repeated clicks keep moving the same item.
				lstModules.SelectedIndex = index + offset;
				OnConfigurationChanged();
			}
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
			this.lstModules = new System.Windows.Forms.ListBox();
			this.btnUp = new System.Windows.Forms.Button();
			this.btnDown = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lstModules
			// 
			this.lstModules.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.lstModules.DisplayMember = "Module";
			this.lstModules.Location = new System.Drawing.Point(0, 32);
			this.lstModules.Name = "lstModules";
			this.lstModules.Size = new System.Drawing.Size(352, 320);
			this.lstModules.TabIndex = 0;
			// 
			// btnUp
			// 
			this.btnUp.Location = new System.Drawing.Point(0, 0);
			this.btnUp.Name = "btnUp";
			this.btnUp.TabIndex = 1;
			this.btnUp.Text = "Up";
			this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
			// 
			// btnDown
			// 
			this.btnDown.Location = new System.Drawing.Point(80, 0);
			this.btnDown.Name = "btnDown";
			this.btnDown.TabIndex = 2;
			this.btnDown.Text = "Down";
			this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
			// 
			// CtrlConfiguration
			// 
			this.Controls.Add(this.btnDown);
			this.Controls.Add(this.btnUp);
			this.Controls.Add(this.lstModules);
			this.Name = "CtrlConfiguration";
			this.Size = new System.Drawing.Size(352, 352);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnUp_Click(object sender, System.EventArgs e)
		{
			moveSelected(-1);
		}

		private void btnDown_Click(object sender, System.EventArgs e)
		{
			moveSelected(1);
		}
	}
}
