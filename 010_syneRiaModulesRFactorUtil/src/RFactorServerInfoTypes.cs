/*
 * Declares the driving-aid bit flags, the session kinds and the handler signature for server info
 * events.
 */
using System;
using System.Windows.Forms;

using syneRia.Modules.RFactorUtil.Networking;

namespace syneRia.Modules.RFactorUtil
{
    /// <summary>
    /// Each aid owns one bit, so sets combine with bitwise OR: AutoClutch | AutoShift gives 0x006,
    /// and None is 0.
    /// </summary>
    [System.FlagsAttribute]
    public enum RFactorAids
    {
        None = 0,
        Invulnerability = 0x001,
        AutoClutch = 0x002,
        AutoShift = 0x004,
        StabilityControl = 0x008,
        AntiLockBraking = 0x010,
        TractionControl = 0x020,
        SteeringHelp = 0x040,
        OppositeLock = 0x080,
        BrakingHelp = 0x100,
        SpinRecovery = 0x200,
        AutoPitstop = 0x400
    }

    /// <summary>
    /// Practice through Race take the values 0 to 3, and Unknown is 4.
    /// </summary>
    public enum RFactorSession
    {
        Practice = 0,
        Qualify = 1,
        Warmup = 2,
        Race = 3,
        Unknown = 4
    }

    public delegate void RFactorServerInfoEventHandler(object sender, RFactorServerInfoEventArgs e);
}
