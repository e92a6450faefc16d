/*
 * Checkbox that can be locked: while Locked is true, any change to Checked is reverted in the
 * CheckedChanged handler to the last value recorded while unlocked.
 */
using System.Windows.Forms;

namespace syneRia.Modules.LfsUtil.Gui.Controls
{
    public class ChkBase : CheckBox
    {
        private bool locked;
        private bool currentValue;

        public bool Locked
        {
            get
            {
                return this.locked;
            }
            set
            {
                this.locked = value;
            }
        }

        public ChkBase()
        {
            this.locked = false;
            this.currentValue = Checked;
            this.CheckedChanged += new System.EventHandler(ChkBase_CheckedChanged);
        }

        /// <summary>
        /// Setting Checked back to currentValue raises CheckedChanged again, but on that second
        /// pass Checked already equals currentValue, so the reassignment makes no change and the
        /// cycle stops.
        /// </summary>
        private void ChkBase_CheckedChanged(object sender, System.EventArgs e)
        {
            if (locked)
            {
                Checked = currentValue;
            }
            else
            {
                currentValue = Checked;
            }
        }
    }
}
