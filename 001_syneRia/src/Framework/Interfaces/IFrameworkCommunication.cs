namespace syneRia.Framework.Interfaces
{
	/// <summary>
	/// Represents a part of the normal access to the framework by a IModule implementing class that isn't of class system,
	/// these methods and events are all used for broadcast messages and communication regarding the
	/// framework. the methods and events that are defined all concerns this.
	/// See the interface IModule for historic descriptions of how this works.
	/// </summary>
	public interface IFrameworkCommunication
	{
		/// <summary>
		/// This event is fired when a BroadcastMessage is send by another module,
		/// BroadcastMessageEventHandler are defined below
		/// </summary>
		event BroadcastMessageEventHandler BroadcastMessageReceived;
	}

	/// <summary>
	/// Handles a broadcast message send by a module
	/// </summary>
	public delegate void BroadcastMessageEventHandler(object sender, BroadcastMessageEventArgs e);
}
