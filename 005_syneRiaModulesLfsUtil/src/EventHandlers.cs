/*
 * Event delegates in the usual sender-plus-args shape for server info, buddy info and race list
 * fetch completion.
 */
namespace syneRia.Modules.LfsUtil
{
	public delegate void LfsServerInfoEventHandler(object sender, LfsServerInfoEventArgs e);
	public delegate void LfsBuddyInfoEventHandler(object sender, LfsBuddyInfoEventArgs e);

	public delegate void RaceListFetchEndedEventHandler(object sender, RaceListFetchEndedEventArgs e);


}
