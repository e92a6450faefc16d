using System;
using System.Drawing;

namespace syneRia.Modules.NotifyPopup.Interfaces
{
	/// <summary>
	/// Methods for the NotifyPopup module
	/// 
	/// NOTICE: there may be more regulations in the future concerning the use of this module,
	/// such as denying of showing popups for a specific module or disable the ShowNotifyPopup
	/// </summary>
	public interface INotifyPopup
	{
		/// <summary>
		/// Show a NotifyPopup with the given parameters
		/// </summary>
		/// <param name="icon">An 8bit 16x16 Bitmap containing an icon</param>
		/// <param name="title">Title of popup</param>
		/// <param name="text">Description of popup</param>
		/// <param name="timeout">Number of seconds before the popup fades out, if 0 then until clicked</param>
		void ShowNotifyPopup(Bitmap icon, string title, string text, int timeout);

		/// <summary>
		/// Show a NotifyPopup with the given parameters with settings changing the regular appearance of the popup
		/// </summary>
		/// <param name="icon">An 8bit 16x16 Bitmap containing an icon</param>
		/// <param name="title">Title of popup</param>
		/// <param name="text">Description of popup</param>
		/// <param name="timeout">Number of seconds before the popup fades out, if 0 then until clicked</param>
		/// <param name="settings">Settings changing standard appearance of popup</param>
		void ShowNotifyPopup(Bitmap icon, string title, string text, int timeout, PopupGraphicSettings settings);


		/// <summary>
		/// Show a NotifyPopup with the given parameters with events assigned when the popup is clicked
		/// </summary>
		/// <param name="icon">An 8bit 16x16 Bitmap containing an icon</param>
		/// <param name="title">Title of popup</param>
		/// <param name="text">Description of popup</param>
		/// <param name="timeout">Number of seconds before the popup fades out, if 0 then until clicked</param>
		/// <param name="click">Event that is raised when popup is clicked</param>
		/// <param name="clickUserObject">Object sent with the click event para. UserObjectEventArgs</param>
		/// <param name="doubleClick">Event that is raised when popup is double clicked</param>
		/// <param name="doubleClickUserObject">Object sent with the double click event para. UserObjectEventArgs</param>
		void ShowNotifyPopup(Bitmap icon, string title, string text, int timeout, EventHandler click, object clickUserObject, EventHandler doubleClick, object doubleClickUserObject);


		/// <summary>
		/// Show a NotifyPopup with the given parameters with events assigned when the popup is clicked
		/// </summary>
		/// <param name="icon">An 8bit 16x16 Bitmap containing an icon</param>
		/// <param name="title">Title of popup</param>
		/// <param name="text">Description of popup</param>
		/// <param name="timeout">Number of seconds before the popup fades out, if 0 then until clicked</param>
		/// <param name="settings">Settings changing standard appearance of popup</param>
		/// <param name="click">Event that is raised when popup is clicked</param>
		/// <param name="clickUserObject">Object sent with the click event para. UserObjectEventArgs</param>
		/// <param name="doubleClick">Event that is raised when popup is double clicked</param>
		/// <param name="doubleClickUserObject">Object sent with the double click event para. UserObjectEventArgs</param>
		void ShowNotifyPopup(Bitmap icon, string title, string text, int timeout, PopupGraphicSettings settings, EventHandler click, object clickUserObject, EventHandler doubleClick, object doubleClickUserObject);

	}
}
