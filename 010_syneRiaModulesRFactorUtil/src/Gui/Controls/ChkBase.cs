using System.ComponentModel;

namespace syneRia.Modules.RFactorUtil.Gui.Controls
{
	/// <summary>
	/// A checkbox which can be made read only (ignore user's actions).
	/// </summary>
	public class ChkBase : System.Windows.Forms.CheckBox
	{
		/// <summary>
		/// While locked, any user toggle is reverted to currentValue, the last value accepted while
		/// unlocked.
		/// </summary>
		private bool locked = false;
		private bool currentValue = false;
		
		[DescriptionAttribute("The value indicating whether this control is read only.")]
		[CategoryAttribute("Calnerix")]
		public bool ReadOnly
		{
			get { return locked; }
			set { locked = value; }
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ChkBase()
		{
			locked = false;
			currentValue = base.Checked;
			this.CheckedChanged += new System.EventHandler(ChkBase_CheckedChanged);
		}

		/// <summary>
		/// Sets the check value.
		/// </summary>
		/// <param name="value">The new value.</param>
		/// <param name="ignoreLocked">Boolean indicating whether locked property should be ignored, if yes,
		///  when value is changed in a locked control, change will still be reflected</param>
		public void SetChecked(bool value, bool ignoreLocked)
		{
			if(base.Checked != value)
				if(ignoreLocked || !locked)
				{
					// Unlock briefly so the CheckedChanged handler accepts the new value into
					// currentValue instead of reverting it; the old lock state is then restored.
					bool tempLock = locked;
					locked = false;
					base.Checked = value;
					locked = tempLock;
				}
		}

		private void ChkBase_CheckedChanged(object sender, System.EventArgs e)
		{
			if(locked)
				this.Checked =  currentValue;
			else
				currentValue = this.Checked;
		}
	}
}
