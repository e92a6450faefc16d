/*
 * Defines ping states and the handler signatures for the start and end of a ping, both passing
 * NewPingEventArgs.
 */
namespace syneRia.Modules.RFactorUtil.Networking
{
    public enum PingStatus {
        NotPinged,
        Pinging,
        TimeOut,
        OK
    }

    public delegate void StartPingEventHandler(object sender, NewPingEventArgs args);
    public delegate void EndPingEventHandler(object sender, NewPingEventArgs args);
}
