/*
 * Edits one hotkey assignment through a read-only action name and three drop-down lists: a first
 * modifier, an optional second modifier and a letter key from A to Z. Initialise loads the lists,
 * shows the action's name and description, and copies any existing hotkey into the lists. Only
 * after that does it attach the selection handlers, so filling the lists raises no HotKeyChanged.
 * Later selection changes are passed on through HotKeyChanged, and reading HotKey turns the
 * current selections back into a hotkey object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace syneRia.Modules.HotKey.GUI.Controls
{
	/// <summary>
	/// Summary description for CtrlHotKeyBinding.
	/// </summary>
	public class CtrlHotKeyBinding : UserControl
	{
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.ComboBox cboModifier1;
		private System.Windows.Forms.ComboBox cboModifier2;
		private System.Windows.Forms.ComboBox cboKey;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private HotKeyAction _hotKeyAction;
		private System.Windows.Forms.ToolTip toolTip;
		/// <summary>
		/// Null when no key is bound. When a hotkey was passed in, GuiToHotKey edits that same
		/// object in place rather than replacing it.
		/// </summary>
		private HotKey _hotKey;

		/// <summary>
		/// Each read rebuilds the value from the current selections, so Initialise must have run
		/// first; before that cboKey.SelectedItem is null.
		/// </summary>
		public HotKey HotKey
		{
			get
			{
				GuiToHotKey();
				return _hotKey;
			}
		}

		public CtrlHotKeyBinding()
		{
			InitializeComponent();
		}

		public void Initialise(HotKeyAction hotKeyAction, HotKey hotKey)
		{
			_hotKeyAction = hotKeyAction;
			_hotKey = hotKey;

			fillComboBoxes();
			setHotKeyActionInfo();
			hotKeyToGui();

			setEventHandlers();
		}

		private void fillComboBoxes()
		{
			cboModifier1.Items.AddRange(new object[] {
													 HotKey.Modifiers.Control,
													 HotKey.Modifiers.Alt,
													 HotKey.Modifiers.Shift,
													 HotKey.Modifiers.Win
													 });
			// cboModifier1 has no "-" entry, so it always holds a modifier. Only cboModifier2 and
			// cboKey offer the "-" string, which means none.
			cboModifier1.SelectedIndex = 0;

			cboModifier2.Items.AddRange(new object[] {
														 "-",
														 HotKey.Modifiers.Control,
														 HotKey.Modifiers.Alt,
														 HotKey.Modifiers.Shift,
														 HotKey.Modifiers.Win
													 });
			cboModifier2.SelectedIndex = 0;

			cboKey.Items.Add("-");
			for (Keys key = Keys.A; key <= Keys.Z; key++)
			{
				cboKey.Items.Add(key);
			}
			cboKey.SelectedIndex = 0;
		}

		private void setEventHandlers()
		{
			this.cboModifier1.SelectedIndexChanged += new EventHandler(cboModifier1_SelectedIndexChanged);
			this.cboModifier2.SelectedIndexChanged += new EventHandler(cboModifier2_SelectedIndexChanged);
			this.cboKey.SelectedIndexChanged += new EventHandler(cboKey_SelectedIndexChanged);
		}

		private void setHotKeyActionInfo()
		{
			txtName.Text = _hotKeyAction.Name;
			toolTip.SetToolTip(txtName, _hotKeyAction.Description);
		}

		private void hotKeyToGui()
		{
			if (_hotKey != null)
			{
				ComboBox cboModifer = cboModifier1;

				// Flags are checked in the order Control, Alt, Shift, Win. The first set flag
				// fills cboModifier1 and the second fills cboModifier2, after which cboModifer
				// becomes null and any further flags are dropped. For example, Alt|Shift|Win shows
				// Alt and Shift.
				if ((_hotKey.ModifierKeys & HotKey.Modifiers.Control) > 0) // ctrl is pressed
				{
					cboModifer.SelectedItem = HotKey.Modifiers.Control;
					cboModifer = cboModifier2;
				}
				if ((_hotKey.ModifierKeys & HotKey.Modifiers.Alt) > 0) // alt is pressed
				{
					cboModifer.SelectedItem = HotKey.Modifiers.Alt;
					cboModifer = (cboModifer == cboModifier2 ? null : cboModifier2);
				}
				if (cboModifer != null && (_hotKey.ModifierKeys & HotKey.Modifiers.Shift) > 0) // shift is pressed
				{
					cboModifer.SelectedItem = HotKey.Modifiers.Shift;
					cboModifer = (cboModifer == cboModifier2 ? null : cboModifier2);
				}
				if (cboModifer != null && (_hotKey.ModifierKeys & HotKey.Modifiers.Win) > 0) // win key is pressed
				{
					cboModifer.SelectedItem = HotKey.Modifiers.Win;
					cboModifer = (cboModifer == cboModifier2 ? null : cboModifier2);
				}

				// A key outside A to Z has no entry, so cboKey stays on "-" and the next read of
				// HotKey yields null.
				if (_hotKey.Key >= Keys.A && _hotKey.Key <= Keys.Z)
				{
					cboKey.SelectedItem = _hotKey.Key;
				}
			}
		}

		private void GuiToHotKey()
		{
			// The "-" placeholder is a string, while real entries are Keys or Modifiers values, so
			// the item's type separates a choice from none. For example, Control, "-" and Q give
			// Modifiers.Control with Keys.Q, and picking the same modifier twice ORs to one flag.
			if (!cboKey.SelectedItem.GetType().Equals(typeof(string)))
			{
				HotKey.Modifiers modifierKeys = (HotKey.Modifiers) cboModifier1.SelectedItem;
				if (!cboModifier2.SelectedItem.GetType().Equals(typeof(string)))
				{
					modifierKeys |= (HotKey.Modifiers) cboModifier2.SelectedItem;
				}

				if (_hotKey == null) // there is no hotkey and the user has entered a new one
				{
					_hotKey = new HotKey((Keys) cboKey.SelectedItem, modifierKeys);
				}
				else // an existing hotkey is being updated
				{
					_hotKey.Key = (Keys) cboKey.SelectedItem;
					_hotKey.ModifierKeys = modifierKeys;
				}
			}
			else // no hotkey has been entered by the user (or an existing hotkey is being cleared)
			{
				_hotKey = null;
			}
		}

		// event used to store any changes a user has made to the hotkeys
		// there is already a changed event for the textboxes and comboboxes however this gets set when
        // the initial values are put into the controls, which makes it difficult to detect valid changes

		public event EventHandler HotKeyChanged;
		/// <summary>
		/// Raises HotKeyChanged when it has subscribers. The three combo box handlers below call it
		/// for each selection change made after Initialise.
		/// </summary>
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
			// components owns the tool tip, so disposing it releases that as well.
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
			this.components = new System.ComponentModel.Container();
			this.txtName = new System.Windows.Forms.TextBox();
			this.cboModifier1 = new System.Windows.Forms.ComboBox();
			this.cboModifier2 = new System.Windows.Forms.ComboBox();
			this.cboKey = new System.Windows.Forms.ComboBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// txtName
			// 
			this.txtName.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtName.Location = new System.Drawing.Point(0, 0);
			this.txtName.Name = "txtName";
			this.txtName.ReadOnly = true;
			this.txtName.Size = new System.Drawing.Size(152, 20);
			this.txtName.TabIndex = 0;
			this.txtName.Text = "";
			// 
			// cboModifier1
			// 
			this.cboModifier1.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cboModifier1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboModifier1.Location = new System.Drawing.Point(152, 0);
			this.cboModifier1.Name = "cboModifier1";
			this.cboModifier1.Size = new System.Drawing.Size(80, 21);
			this.cboModifier1.TabIndex = 1;
			this.cboModifier1.Text = "comboBox1";
			// 
			// cboModifier2
			// 
			this.cboModifier2.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cboModifier2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboModifier2.Location = new System.Drawing.Point(232, 0);
			this.cboModifier2.Name = "cboModifier2";
			this.cboModifier2.Size = new System.Drawing.Size(80, 21);
			this.cboModifier2.TabIndex = 2;
			this.cboModifier2.Text = "comboBox2";
			// 
			// cboKey
			// 
			this.cboKey.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cboKey.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboKey.Location = new System.Drawing.Point(312, 0);
			this.cboKey.Name = "cboKey";
			this.cboKey.Size = new System.Drawing.Size(48, 21);
			this.cboKey.TabIndex = 3;
			this.cboKey.Text = "comboBox3";
			// 
			// CtrlHotKeyBinding
			// 
			this.Controls.Add(this.cboKey);
			this.Controls.Add(this.cboModifier2);
			this.Controls.Add(this.cboModifier1);
			this.Controls.Add(this.txtName);
			this.Name = "CtrlHotKeyBinding";
			this.Size = new System.Drawing.Size(360, 20);
			this.ResumeLayout(false);

		}
		#endregion

		private void cboModifier1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			OnHotKeyChanged();
		}

		private void cboModifier2_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			OnHotKeyChanged();
		}

		private void cboKey_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			OnHotKeyChanged();
		}
	}
}
