/*
 * Declares the handler signature for the end of a race list fetch, which receives
 * RaceListFetchEndedEventArgs.
 */
using System.Windows.Forms;

using syneRia.Modules.RFactorUtil.Networking;

namespace syneRia.Modules.RFactorUtil
{
    public delegate void RaceListFetchEndedEventHandler(object sender, RaceListFetchEndedEventArgs e);
}
