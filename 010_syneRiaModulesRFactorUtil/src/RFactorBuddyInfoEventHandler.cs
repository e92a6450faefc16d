/*
 * Declares the handler signature for events that carry RFactorBuddyInfoEventArgs.
 */
using System.Windows.Forms;

using syneRia.Modules.RFactorUtil.Networking;


namespace syneRia.Modules.RFactorUtil
{
    public delegate void RFactorBuddyInfoEventHandler(object sender, RFactorBuddyInfoEventArgs e);
}
