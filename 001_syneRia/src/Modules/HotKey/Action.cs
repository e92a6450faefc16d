namespace syneRia.Modules.HotKey
{
	/// <summary>
	/// Method executed when the hotkey of the given action is pressed
	/// </summary>
	public delegate void Action(HotKeyAction action);
}
