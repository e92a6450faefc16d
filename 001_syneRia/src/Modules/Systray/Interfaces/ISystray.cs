using System;
using System.Windows.Forms;
using System.Drawing;
using syneRia.Framework.Interfaces;

namespace syneRia.Modules.Systray.Interfaces
{
	/// <summary>
	/// Represents the methods of ISystray
	/// This interface is designed to allow sharing of the systray with more than one module,
	/// Each module is allowed to set an menu(tray icon right-click menu), when the user clicks right
	/// on the icon the ISystray will determine which modules to show entries for
	/// If only for one module the frameworks will draw the menuitems of that module right in the menu with no main menu divider
	/// If more than one module then the frameworks will insert a main menu item for each module with the name of the module,
	/// when the user moves the mouse over the menu entry the frameworks draw the correct submenu entry.
	/// Furthermore each module is allowed to be assigned one common context menu entry without
	/// needing to assign a complete menu, but instead the frameworks will add that menu item
	/// under the module name together with the separator and the submenu descripted above.
	/// Furthermore each module is also allowed to take responsibility of the icon in the systray
	/// that also requires a tooltip text that should be show then the icon are moved over,
	/// and if the user double-clicks this icon, which normally is the left button,
	/// then an eventhandler assigned by the module will be invoked.
	/// The icon is only shown in the systray if the module has the right idea, and only one module
	/// can have that idea at a time, 
	/// </summary>
	public interface ISystray
	{
		/// <summary>
		/// Event raised when the user right clicks the systray icon and a submenu is about to popup,
		/// this event is used to update the menu visually, such as checkmarks or using enabled/disabled
		/// depending on current settings
		/// </summary>
		event EventHandler SystrayMenuPopup;


		/// <summary>
		/// Set the menu that should be invoked when the user right-clicks the systray icon
		/// The menu only consists of menuItems and nothing else, this is due the design of this interface
		/// </summary>
		/// <param name="module"></param>
		/// <param name="items"></param>
		void SetSystrayMenu(IModule module, MenuItem[] items);

		/// <summary>
		/// Sets a special main menu item that overrides the automaticly produced main item with the module name in it,
		/// this is normally used to change the state on a special setting, such as configuration,
		/// the module can also decide on which menuitem, in the menu, to be called, if any rather then standard one,
		/// which is assigned right in the parameters
		/// </summary>
		/// <param name="module"></param>
		/// <param name="mainMenuEntryName">The name of the main menu entry</param>
		/// <param name="enabled">Whether or not the menu should be enabled</param>
		/// <param name="mainModuleMenuItemClick">The method handling this click, if null then the default menuitem click is performed</param>
		void SetSystrayMainMenuItem(IModule module, string mainMenuEntryName, bool enabled, EventHandler mainModuleMenuItemClick);


		/// <summary>
		/// Removes the systray menu from the ISystray, if the module has this menu no more
		/// this method should also be called before removing the systray icon, although if it isn't,
		/// the ISystray will call this method by its own, furthermore if an Exception is to occure on
		/// on the module's part, the ISystray will automaticly remove the systray menu for that module.
		/// Since the systray icon will only be available for one module at a time, the systraymenu
		/// is no use to declare if the module isn't able to present an systray icon.
		/// </summary>
		/// <param name="module"></param>
		void RemoveSystrayMenu(IModule module);


		/// <summary>
		/// Sets the icon to be used as the systaryicon, there can only be one
		/// systrayicon set at any one time so this overrides any previous settings
		/// the tooltip is the description that will be shown in a balloon or in the regular tooltip
		/// below the icon when the mouse has been moved above it for a while 
		/// </summary>
		/// <param name="module"></param>
		/// <param name="icon"></param>
		/// <param name="tooltip"></param>
		void SetSystrayIcon(IModule module, Icon icon, string tooltip, EventHandler iconClickEventHandler);

		/// <summary>
		/// Removes the systrayicon completly, may be replaced later by another module.
		/// Notice that the iconClickEventHandler or the systraymenu won't be used anymore
		/// </summary>
		/// <param name="module"></param>
		void RemoveSystrayIcon(IModule module);
	}
}
