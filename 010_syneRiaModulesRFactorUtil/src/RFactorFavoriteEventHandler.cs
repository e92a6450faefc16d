/*
 * Declares the handler signature for events that carry RFactorFavoriteEventArgs.
 */
using System.Windows.Forms;

using syneRia.Modules.RFactorUtil.Networking;

namespace syneRia.Modules.RFactorUtil
{
    public delegate void RFactorFavoriteEventHandler(object sender, RFactorFavoriteEventArgs e);
}
