/*
 * Links this framework module to an RFactorUtil instance that tracks rFactor buddies and servers.
 * InitializeModule creates and starts that instance, subscribes to its buddy, start/stop and fetch
 * events, and then requests the popup, configuration, systray and hotkey modules, which arrive
 * later through IModuleLoaded. When the configuration module arrives, setSettings reads its
 * settings tree into buddies, refresh state, server filters, favorites and join-by-IP values;
 * settingsToSettingsTree writes live state back before each save and on unload. Buddy status
 * events drive notice popups and the systray icon text. The systray menu, hotkeys and popup clicks
 * lead into show...Form methods that keep at most one buddies, servers or favorites window open.
 */
using System;
using System.Collections;
using System.Net;
using System.Drawing;
using System.Windows.Forms;
using syneRia.Framework;
using syneRia.Framework.Bases;
using syneRia.Framework.Interfaces;

namespace syneRia.Modules.RFactorUtil
{
	/// <summary>
	/// Provides communication with rFactor.
	/// </summary>
	public class RFactorUtilModule : ModuleBase
	{
		/// <summary>
		/// Gets the icon for rFactor.
		/// </summary>
		public Icon IconRFactor { get { return _iconRFactor; } }

		/// <summary>
		/// Gets/sets whether or not to show notices when a buddy goes online.
		/// </summary>
		public bool ShowNoticeWhenBuddyOnline
		{
			// Read by the buddy status handler each time a status changes, so a new value takes
			// effect on the next event; it is saved under the online option of the buddy notice
			// setting.
			get { return _showNoticeWhenBuddyOnline; }
			set { _showNoticeWhenBuddyOnline = value; }
		}

		/// <summary>
		/// Gets/sets whether or not to show notices when a buddy goes offline.
		/// </summary>
		public bool ShowNoticeWhenBuddyOffline
		{
			// Read the same way as the online flag, for buddies that have just gone offline, and
			// saved under the offline option of the buddy notice setting.
			get { return _showNoticeWhenBuddyOffline; }
			set { _showNoticeWhenBuddyOffline = value; }
		}

		/// <summary>
		/// Set in InitializeModule; the hotkey handlers and the rFactor start/stop handlers
		/// dereference it, so they rely on initialisation having run first.
		/// </summary>
		private IFramework _framework = null;
		/// <summary>
		/// Each optional module field is filled by its set...Module method when the framework
		/// reports the module loaded, and set back to null on unload or module shutdown; code that
		/// uses one checks it for null first.
		/// </summary>
		private syneRia.Modules.NotifyPopup.Interfaces.INotifyPopup _notifyPopupModule = null;
		private syneRia.Modules.Configuration.Interfaces.IConfiguration _configurationModule = null;
		private syneRia.Modules.Systray.Interfaces.ISystray _systrayModule = null;
		private syneRia.Modules.HotKey.Interfaces.IHotKey _hotKeyModule = null;
		/// <summary>
		/// Tree owned by the configuration module: setSettings reads it once when the module
		/// arrives, and settingsToSettingsTree clears and rebuilds it before every save.
		/// </summary>
		private syneRia.Modules.Configuration.SettingsTree _settingsTree = null;
		/// <summary>
		/// Created once in the constructor so the same delegate is added to PreSave on attach and
		/// removed on detach.
		/// </summary>
		private EventHandler _configurationModulePreSaveEventHandler = null;
		/// <summary>
		/// Created in InitializeModule around the shared filter container; setSettings and
		/// settingsToSettingsTree both dereference it.
		/// </summary>
		private RFactorUtil _rFactorUtil = null;
		/// <summary>
		/// Created in the constructor so it exists before RFactorUtil is built around it and before
		/// any filters are loaded into it.
		/// </summary>
		private RFactorServerInfoFilters _rFactorServerInfoFilters = null;
		/// <summary>
		/// Created in InitializeModule before the other modules are requested, because setSettings
		/// adds the loaded favorites to it.
		/// </summary>
		private RFactorFavorites _rFactorFavorites = null;
		private bool _showNoticeWhenBuddyOnline = true;
		private bool _showNoticeWhenBuddyOffline = true;
		private bool _autoRefreshEnabled = true;
		/// <summary>
		/// Set only by the refresh hotkey and reset at the end of every fetch, so fetch errors are
		/// shown only for a hotkey refresh.
		/// </summary>
		private bool _refreshRequested = false;
		/// <summary>
		/// Each form field holds the single open window of its kind, or null; its Closed handler
		/// sets it back to null so the next request creates a new form.
		/// </summary>
		private Form _openServersForm = null;
		private Form _openBuddiesForm = null;
		private Form _openFavoritesForm = null;
		/// <summary>
		/// Passed with the custom systray icon, so clicking the icon opens the buddies form.
		/// </summary>
		private EventHandler _iconClickEventHandler = null;
		private Bitmap _bitmapRFactorTransSmall = null;
		private Bitmap _bitmapRFactorTrans = null;
		private Icon _iconRFactor = null;
		/// <summary>
		/// Last IP used to join by IP; null until a saved value is loaded or one is entered in the
		/// dialog, and only saved when it is not null.
		/// </summary>
		private System.Net.IPAddress _joinByIpIp = null;
		/// <summary>
		/// Default port, replaced by a saved port setting or by the port entered in the join-by-IP
		/// dialog.
		/// </summary>
		private int _joinByIpPort = 34297;

		/// <summary>
		/// Constructor
		/// </summary>
		public RFactorUtilModule() : base()
		{
			// Both handlers are created before any module arrives, so they are ready for the first
			// SetSystrayIcon call and the PreSave subscription.
			_iconClickEventHandler = new EventHandler(systrayIconClicked);
			_configurationModulePreSaveEventHandler = new EventHandler(_configurationModule_PreSave);
			// Load embedded images
			_bitmapRFactorTransSmall = new Bitmap(typeof(RFactorUtilModule), "rFactor_small.png");
			_bitmapRFactorTrans = new Bitmap(typeof(RFactorUtilModule), "rFactor.png");
			// Get icon from image.
			_iconRFactor = Icon.FromHandle(_bitmapRFactorTransSmall.GetHicon());
			// Create filter container
			_rFactorServerInfoFilters = new RFactorServerInfoFilters();
		}


		/// <summary>
		/// Runs for each online/offline change that RFactorUtil reports. The popup carries the
		/// buddy as its user object, so buddyStatusChangedPopup_click can open that buddy's server.
		/// For an online buddy with no known server the text says "&lt;unknown&gt;". Afterwards it
		/// recounts the online buddies to update the systray icon.
		/// </summary>
		private void _rFactorUtil_RFactorBuddyOnlineStatusChanged(object sender, RFactorBuddyInfoEventArgs e)
		{
			#region If a buddy goes online or offline, update the systray icon and show a notice popup.
			// Without a popup module there is no notice, but the systray update below still runs.
			if (_notifyPopupModule != null)
			{
				// If a buddy just went online or offline...
				if ((e.Buddy.IsOnline && _showNoticeWhenBuddyOnline) || (!e.Buddy.IsOnline && _showNoticeWhenBuddyOffline))
				{
					// Show popup.
					_notifyPopupModule.ShowNotifyPopup(_bitmapRFactorTrans,
						"rFactor buddies",
						"Your buddy \"" + e.Buddy.DisplayName + "\" " + (e.Buddy.IsOnline ? "is online at \"" + (e.Buddy.Server == null ? "<unknown>" : e.Buddy.Server.GameName) + "\"" : " has gone offline") + ".",
						10,
						new EventHandler(buddyStatusChangedPopup_click),
						e.Buddy,
						null,
						null);
				}
			}
			// get nr. of online buddies.
			int nrOnlineBuddies = 0;
			// Counts over the whole buddy list rather than keeping a running total, so the count
			// matches the list as it is after this change.
			foreach (RFactorBuddyInfo buddy in _rFactorUtil.GetBuddyInfos())
			{
				if (buddy.IsOnline)
				{
					nrOnlineBuddies++;
				}
			}
			// If there is at least one buddy online, change the systray icon to show this.
			if (nrOnlineBuddies > 0 && _systrayModule != null)
			{
				// The tooltip reads the count, e.g. 1 gives "1 buddy is online." and 3 give "3
				// buddies are online."; with none online the custom icon is removed instead.
				_systrayModule.SetSystrayIcon(this,
					_iconRFactor,
					nrOnlineBuddies.ToString() + (nrOnlineBuddies > 1 ? " buddies are online." : " buddy is online."),
					_iconClickEventHandler);
			}
			else if (_systrayModule != null)
			{
				// Remove custom systray icon.
				_systrayModule.SetSystrayIcon(this, null, null, null);
			}
			#endregion
		}

		/// <summary>
		/// Shows no popup for a removed buddy, only recounts the remaining online buddies and sets
		/// or removes the systray icon the same way as the status handler.
		/// </summary>
		private void _rFactorUtil_RFactorBuddyRemoved(object sender, RFactorBuddyInfoEventArgs e)
		{
			// Get nr. of online buddies.
			int nrOnlineBuddies = 0;
			foreach (RFactorBuddyInfo buddy in _rFactorUtil.GetBuddyInfos())
			{
				if (buddy.IsOnline)
				{
					nrOnlineBuddies++;
				}
			}
			// If there is at least one buddy online, change the systray icon to show this.
			if (nrOnlineBuddies > 0 && _systrayModule != null)
			{
				_systrayModule.SetSystrayIcon(this,
					_iconRFactor,
					nrOnlineBuddies.ToString() + (nrOnlineBuddies > 1 ? " buddies are online." : " buddy is online."),
					_iconClickEventHandler);
			}
			else if (_systrayModule != null)
			{
				// Remove custom systray icon.
				_systrayModule.SetSystrayIcon(this, null, null, null);
			}
		}

		/// <summary>
		/// Target of the custom systray icon that is shown while buddies are online.
		/// </summary>
		private void systrayIconClicked(object sender, EventArgs e)
		{
			showBuddiesForm();
		}



		/// <summary>
		/// Copies the settings tree into live state in this order: buddies, periodic refresh,
		/// filters, active filter, notice flags, favorites, join by IP. Sections catch their own
		/// parse failures: some skip just the bad item, others stop reading the rest of that
		/// section. Called from setConfigurationModule when the configuration module already holds
		/// a tree for this module.
		/// </summary>
		private void setSettings()
		{
			if (_settingsTree != null)
			{
				#region Buddies
				// Indexing the tree by key gives an enumerator over every Setting stored under
				// that key; null is checked for here.
				IEnumerator buddySettingsEnumerator = _settingsTree[Constants.SettingBuddy];
				if (buddySettingsEnumerator != null)
				{
					while (buddySettingsEnumerator.MoveNext())
					{
						Configuration.Setting buddySetting = (Configuration.Setting)buddySettingsEnumerator.Current;
						// Settings with a null or empty value are skipped and add no buddy.
						if (buddySetting.Value != null && buddySetting.Value.Length > 0)
						{
							// settingsToSettingsTree writes the registered name as Value and the
							// display name as Option; with no Option, the registered name serves
							// as both.
							_rFactorUtil.AddBuddy(new RFactorBuddyInfo(buddySetting.Value, ((buddySetting.Option != null && buddySetting.Option.Length > 0) ? buddySetting.Option : buddySetting.Value)));
						}
					}
				}
				#endregion

				#region Periodic data refresh enabled?
				// settingsToSettingsTree writes this setting with the running flag as Option and
				// the interval as Value.
				IEnumerator periodicDataRefreshSettingsEnumerator = _settingsTree[Constants.SettingPeriodicDataRefresh];
				if (periodicDataRefreshSettingsEnumerator != null)
				{
					while (periodicDataRefreshSettingsEnumerator.MoveNext())
					{
						Configuration.Setting enabledSetting = (Configuration.Setting)periodicDataRefreshSettingsEnumerator.Current;
						try
						{
							// The interval is parsed and assigned first, e.g. Value "60"; if it
							// fails to parse, the catch skips the flag too and the checker's state
							// is left as it was.
							_rFactorUtil.UpdateInterval = int.Parse(enabledSetting.Value);
							// InitializeModule has already called Start, so the saved flag is
							// compared with the current state and only a difference leads to Start
							// or Stop.
							bool enabled = bool.Parse(enabledSetting.Option);
							// Will update any changes.
							if (enabled != _rFactorUtil.PeriodicCheckRunning)
							{
								if (enabled)
								{
									_rFactorUtil.Start();
								}
								else
								{
									_rFactorUtil.Stop();
								}
								// Updated only when the saved flag differs from the running state.
								_autoRefreshEnabled = enabled;
							}
						}
						catch
						{
						}
					}
				}
				#endregion

				#region Filters
				// Enumerate the filters.
				IEnumerator serverListFilterEnumerator = _settingsTree.GetSettingsTrees(Constants.SettingServerListFilter);
				// Each saved filter is its own sub-tree under the filter key; all its properties
				// sit inside that sub-tree.
				while (serverListFilterEnumerator.MoveNext())
				{
					Configuration.SettingsTree serverListFilterTree = (Configuration.SettingsTree)serverListFilterEnumerator.Current;
					// Get the name of the filter.
					string name = null;
					IEnumerator serverListFilterNameEnumerator = serverListFilterTree[Constants.SettingServerListFilterName];
					// The first non-empty name wins; any later name settings in the same sub-tree
					// are ignored.
					while (name == null && serverListFilterNameEnumerator.MoveNext())
					{
						Configuration.Setting serverListFilterNameSetting = (Configuration.Setting)serverListFilterNameEnumerator.Current;
						if (serverListFilterNameSetting.Value != null && serverListFilterNameSetting.Value.Length > 0)
						{
							name = serverListFilterNameSetting.Value;
						}
					}
					// If there is no name, this isn't a valid filter (don't accept this filter).
					if (name == null)
					{
						// A sub-tree without a usable name is dropped entirely and never reaches
						// the filter container.
						continue;
					}
					// Items below set properties on this fresh filter, so a property with no saved
					// item keeps whatever value the new filter starts with.
					RFactorServerInfoFilter serverListFilter = new RFactorServerInfoFilter(name);
					// Loop through all the filter items.
					IEnumerator serverListFilterItemEnumerator = serverListFilterTree[Constants.SettingServerListFilterItem];
					// Without an item enumerator, the filter is added with only its name.
					if (serverListFilterItemEnumerator != null)
					{
						// BeginEdit and EndEdit wrap the whole batch, including the three list
						// setters called after the loop.
						serverListFilter.BeginEdit();
						// Do-filter and don't-filter entries for tracks, mods and car classes are
						// interleaved in the tree, so they are gathered into lists first and
						// passed to each Set...Filter call together.
						var tracksDoFilter = new ArrayList();
						var tracksDontFilter = new ArrayList();
						var modsDoFilter = new ArrayList();
						var modsDontFilter = new ArrayList();
						var carClassesDoFilter = new ArrayList();
						var carClassesDontFilter = new ArrayList();
						// Every item shares the same key; its Option says which property or list
						// it belongs to.
						while (serverListFilterItemEnumerator.MoveNext())
						{
							Configuration.Setting serverListFilterItemSetting = (Configuration.Setting)serverListFilterItemEnumerator.Current;
							// A value that fails to parse throws into the empty catch, which skips
							// only that item and leaves the property unchanged.
							try
							{
								#region Game name
								// The game name is copied as a plain string and cannot fail to
								// parse.
								if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterGameName)
								{
									serverListFilter.GameName = serverListFilterItemSetting.Value;
								}
									#endregion
									#region Track
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterFilterTracks)
								{
									// bool.Parse ignores case, so it reads back the "True"/"False"
									// text that bool.ToString writes on save.
									serverListFilter.TracksFilterEnabled = bool.Parse(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterFilterTrackByDefault)
								{
									serverListFilter.NewTracksDefaultFiltered = bool.Parse(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterDoFilterTrack)
								{
									tracksDoFilter.Add(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterDontFilterTrack)
								{
									tracksDontFilter.Add(serverListFilterItemSetting.Value);
								}
									#endregion
									#region Mods
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterFilterMods)
								{
									serverListFilter.ModsFilterEnabled = bool.Parse(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterFilterModsByDefault)
								{
									serverListFilter.NewModsDefaultFiltered = bool.Parse(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterDoFilterMod)
								{
									modsDoFilter.Add(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterDontFilterMod)
								{
									modsDontFilter.Add(serverListFilterItemSetting.Value);
								}
									#endregion
									#region Car class
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterFilterCarClass)
								{
									serverListFilter.CarClassesFilterEnabled = bool.Parse(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterFilterCarClassByDefault)
								{
									serverListFilter.NewCarClassesDefaultFiltered = bool.Parse(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterDoFilterCarClass)
								{
									carClassesDoFilter.Add(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterDontFilterCarClass)
								{
									carClassesDontFilter.Add(serverListFilterItemSetting.Value);
								}
									#endregion
									#region Players
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterMinimumAmountOfPlayers)
								{
									// A player-count value that is not a valid int is skipped, so
									// the filter keeps its starting value for it.
									serverListFilter.MinimumAmountOfPlayers = int.Parse(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterMinimumMaximumAmountOfPlayers)
								{
									serverListFilter.MinimumMaximumAmountOfPlayers = int.Parse(serverListFilterItemSetting.Value);
								}
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterFilterFullServers)
								{
									serverListFilter.FilterFullServers = bool.Parse(serverListFilterItemSetting.Value);
								}
									#endregion
									#region Passworded?
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterPrivate)
								{
									// Enum.Parse with ignoreCase true reads back the member name
									// that ThreeState.ToString writes on save; an unknown name
									// throws and the item is skipped. The driver-aid items below
									// work the same way.
									serverListFilter.Passworded = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Racecast only?
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterRacecast)
								{
									serverListFilter.Racecast = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Anti lock braking
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterAntiLockBraking)
								{
									serverListFilter.AidAntiLockBraking = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Automatic clutch
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterAutoClutch)
								{
									serverListFilter.AidAutoClutch = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Auto pitstop
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterAutoPitstop)
								{
									serverListFilter.AidAutoPitstop = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Automatic shifting
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterAutoShift)
								{
									serverListFilter.AidAutoShift = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Braking assistance
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterBrakingHelp)
								{
									serverListFilter.AidBrakingHelp = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Invulnerability
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterInvulnerability)
								{
									serverListFilter.AidInvulnerability = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Opposite lock
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterOppositeLock)
								{
									serverListFilter.AidOppositeLock = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Spin recovery
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterSpinRecovery)
								{
									serverListFilter.AidSpinRecovery = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Stability control
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterStabilityControl)
								{
									serverListFilter.AidStabilityControl = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Steering assistance
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterSteeringHelp)
								{
									serverListFilter.AidSteeringHelp = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
									#region Traction control
								else if (serverListFilterItemSetting.Option == Constants.SettingOptionServerListFilterTractionControl)
								{
									serverListFilter.AidTractionControl = (RFactorServerInfoFilter.ThreeState)Enum.Parse(typeof(RFactorServerInfoFilter.ThreeState), serverListFilterItemSetting.Value, true);
								}
									#endregion
							}
							catch
							{
							}
						}
						// ToArray(typeof(string)) returns a string[]; a category with no saved
						// entries passes empty arrays.
						serverListFilter.SetTracksFilter((string[])tracksDoFilter.ToArray(typeof(string)), (string[])tracksDontFilter.ToArray(typeof(string)));
						serverListFilter.SetModsFilter((string[])modsDoFilter.ToArray(typeof(string)), (string[])modsDontFilter.ToArray(typeof(string)));
						serverListFilter.SetCarClassesFilter((string[])carClassesDoFilter.ToArray(typeof(string)), (string[])carClassesDontFilter.ToArray(typeof(string)));
						// Closes the edit started before the loop, after all three list setters
						// have run.
						serverListFilter.EndEdit();
					}
					// Add it.
					_rFactorServerInfoFilters.AddFilter(serverListFilter);
				}
				// Find current filter.
				IEnumerator activeFilterEnumerator = _settingsTree[Constants.SettingServerListFilterActive];
				// Runs after all filters are rebuilt, so the saved name can be matched by
				// GetFilter. If several active-filter settings exist, the last one that names a
				// known filter wins.
				while (activeFilterEnumerator.MoveNext())
				{
					Configuration.Setting activeFilterSetting = (Configuration.Setting)activeFilterEnumerator.Current;
					// An empty value, or a name that matches no filter, leaves ActiveFilter
					// unchanged.
					if (activeFilterSetting.Value != null && activeFilterSetting.Value.Length > 0)
					{
						RFactorServerInfoFilter filter = _rFactorServerInfoFilters.GetFilter(activeFilterSetting.Value);
						// Set the active filter.
						if (filter != null)
						{
							_rFactorServerInfoFilters.ActiveFilter = filter;
						}
					}
				}
				#endregion


				// Show notices when a buddy goes online / offline.
				IEnumerator settingsShowBuddyNoticeEnumerator = _settingsTree[Constants.SettingShowBuddyNotice];
				// The two notice flags share one key and are told apart by Option.
				if (settingsShowBuddyNoticeEnumerator != null)
				{
					try
					{
						// One try wraps the whole loop: a bad value stops reading the remaining
						// notice settings, but flags already read stay set.
						while (settingsShowBuddyNoticeEnumerator.MoveNext())
						{
							syneRia.Modules.Configuration.Setting setting = (syneRia.Modules.Configuration.Setting)settingsShowBuddyNoticeEnumerator.Current;
							// Options other than the two notice constants are ignored.
							if (setting.Option == Constants.SettingShowBuddyNoticeOnline)
							{
								_showNoticeWhenBuddyOnline = bool.Parse(setting.Value);
							}
							else if (setting.Option == Constants.SettingShowBuddyNoticeOffline)
							{
								_showNoticeWhenBuddyOffline = bool.Parse(setting.Value);
							}
						}
					}
					catch
					{
					}
				}

				// Favorites
				IEnumerator favoritesEnumerator = _settingsTree[Constants.SettingFavorite];
				// Each favorite is stored as its own setting holding only the server name in
				// Value.
				if (favoritesEnumerator != null)
				{
					try
					{
						// The try wraps the loop, so an exception ends reading the remaining
						// favorites.
						while (favoritesEnumerator.MoveNext())
						{
							syneRia.Modules.Configuration.Setting setting = (syneRia.Modules.Configuration.Setting)favoritesEnumerator.Current;
							if (setting.Value != null && setting.Value.Length > 0)
							{
								// Favorites go into the same container that the servers and
								// favorites forms are given.
								_rFactorFavorites.AddFavorite(new RFactorFavorite(setting.Value));
							}
						}
					}
					catch
					{
					}
				}

				// Join by IP
				IEnumerator joinByIpIpEnumerator = _settingsTree[Constants.SettingJoinByIpIp];
				// If several IP settings exist, the last one that parses wins.
				if (joinByIpIpEnumerator != null)
				{
					try
					{
						while (joinByIpIpEnumerator.MoveNext())
						{
							syneRia.Modules.Configuration.Setting setting = (syneRia.Modules.Configuration.Setting)joinByIpIpEnumerator.Current;
							if (setting.Value != null && setting.Value.Length > 0)
							{
								// IPAddress.Parse throws on malformed text; the catch then leaves
								// _joinByIpIp null or at the last good value.
								_joinByIpIp = System.Net.IPAddress.Parse(setting.Value);
							}
						}
					}
					catch
					{
					}
				}
				// The port is read the same way: the last value that parses wins, otherwise 34297
				// stays in place.
				IEnumerator joinByIpPortEnumerator = _settingsTree[Constants.SettingJoinByIpPort];
				if (joinByIpPortEnumerator != null)
				{
					try
					{
						while (joinByIpPortEnumerator.MoveNext())
						{
							syneRia.Modules.Configuration.Setting setting = (syneRia.Modules.Configuration.Setting)joinByIpPortEnumerator.Current;
							if (setting.Value != null && setting.Value.Length > 0)
							{
								// The parsed number is used as the port as it is.
								_joinByIpPort = int.Parse(setting.Value);
							}
						}
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Runs just before the configuration module saves, so the tree is rebuilt from live state,
		/// including changes made through the forms and the join-by-IP dialog.
		/// </summary>
		private void _configurationModule_PreSave(object sender, EventArgs e)
		{
			settingsToSettingsTree();
		}



		/// <summary>
		/// Shows the options window.
		/// </summary>
		/// <returns>True if the window is shown.</returns>
		public bool ShowConfigurationPanel()
		{
			// Returns false when no configuration module is attached; otherwise it returns that
			// module's own result.
			if (_configurationModule != null)
			{
				return _configurationModule.ShowConfigurationPanel(this);
			}
			return false;
		}


		/// <summary>
		/// Rebuilds the whole tree from live state, using the same key, Option and Value layout
		/// that setSettings reads back. The periodic refresh entry is written with
		/// PeriodicCheckRunning as Option and UpdateInterval as Value. Called from PreSave and once
		/// more when the configuration module is detached.
		/// </summary>
		private void settingsToSettingsTree()
		{
			// Both settings and sub-trees are cleared first, so anything in this tree that is not
			// written below is gone after every save.
			if (_settingsTree != null)
			{
				// Clear the settings
				_settingsTree.ClearSettings();
				_settingsTree.ClearSettingsTrees();

				#region Buddies
				// Put the buddies back.
				Configuration.Setting buddySetting;
				// One setting per buddy, in the order GetBuddyInfos returns them.
				foreach (RFactorBuddyInfo buddyInfo in _rFactorUtil.GetBuddyInfos())
				{
					// The display name goes into Option and the registered name into Value,
					// matching the way setSettings builds RFactorBuddyInfo.
					buddySetting = new Configuration.Setting(Constants.SettingBuddy, buddyInfo.DisplayName, buddyInfo.RegisteredName);
					_settingsTree.AddSetting(buddySetting);
				}
				#endregion

				// Automatic refreshing enabled and its interval.
				_settingsTree.AddSetting(new Configuration.Setting(Constants.SettingPeriodicDataRefresh, _rFactorUtil.PeriodicCheckRunning.ToString(), _rFactorUtil.UpdateInterval.ToString()));

				#region Filters
				// Set current filter.
				if (_rFactorServerInfoFilters.ActiveFilter != null)
				{
					// Only the name of the active filter is stored; setSettings looks it up again
					// after rebuilding all filters. With no active filter, nothing is written.
					_settingsTree.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterActive, null, _rFactorServerInfoFilters.ActiveFilter.Name));
				}
				// Each filter becomes one sub-tree: a name setting, then items told apart by their
				// option constant, which is the shape setSettings expects.
				foreach (RFactorServerInfoFilter filter in _rFactorServerInfoFilters.GetFilters())
				{
					// One settings tree for every filter.
					Configuration.SettingsTree serverListFilter = new Configuration.SettingsTree(Constants.SettingServerListFilter);
					// Store the name.
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterName, null, filter.Name));
					// Store the game name
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterGameName, filter.GameName));
					#region Track
					// Bools are written with ToString as "True"/"False", which bool.Parse reads
					// back.
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterFilterTracks, filter.TracksFilterEnabled.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterFilterTrackByDefault, filter.NewTracksDefaultFiltered.ToString()));
					// Store tracks.
					foreach (string track in filter.GetTracksDoFilter())
					{
						// One item per track; the option marks whether it belongs to the do-filter
						// list or the don't-filter list.
						serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterDoFilterTrack, track));
					}
					foreach (string track in filter.GetTracksDontFilter())
					{
						serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterDontFilterTrack, track));
					}
					#endregion
					#region Mods
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterFilterMods, filter.ModsFilterEnabled.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterFilterModsByDefault, filter.NewModsDefaultFiltered.ToString()));
					// Store mods.
					foreach (string mod in filter.GetModsDoFilter())
					{
						serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterDoFilterMod, mod));
					}
					foreach (string mod in filter.GetModsDontFilter())
					{
						serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterDontFilterMod, mod));
					}
					#endregion
					#region Car classes
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterFilterCarClass, filter.CarClassesFilterEnabled.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterFilterCarClassByDefault, filter.NewCarClassesDefaultFiltered.ToString()));
					// Store car classes.
					foreach (string carClass in filter.GetCarClassesDoFilter())
					{
						serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterDoFilterCarClass, carClass));
					}
					foreach (string carClass in filter.GetCarClassesDontFilter())
					{
						serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterDontFilterCarClass, carClass));
					}
					#endregion
					#region Players
					// Player counts are written as int text and read back with int.Parse.
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterMinimumAmountOfPlayers, filter.MinimumAmountOfPlayers.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterMinimumMaximumAmountOfPlayers, filter.MinimumMaximumAmountOfPlayers.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterFilterFullServers, filter.FilterFullServers.ToString()));
					#endregion
					#region Passworded
					// ThreeState values are written by member name and read back with Enum.Parse,
					// ignoring case.
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterPrivate, filter.Passworded.ToString()));
					#endregion
					#region Racecast?
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterRacecast, filter.Racecast.ToString()));
					#endregion
					#region Driver aids
					// Each driver aid gets its own item, matching one branch of the option chain
					// in setSettings.
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterAntiLockBraking, filter.AidAntiLockBraking.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterAutoClutch, filter.AidAutoClutch.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterAutoPitstop, filter.AidAutoPitstop.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterAutoShift, filter.AidAutoShift.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterBrakingHelp, filter.AidBrakingHelp.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterInvulnerability, filter.AidInvulnerability.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterOppositeLock, filter.AidOppositeLock.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterSpinRecovery, filter.AidSpinRecovery.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterStabilityControl, filter.AidStabilityControl.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterSteeringHelp, filter.AidSteeringHelp.ToString()));
					serverListFilter.AddSetting(new Configuration.Setting(Constants.SettingServerListFilterItem, Constants.SettingOptionServerListFilterTractionControl, filter.AidTractionControl.ToString()));
					#endregion
					// The filter sub-tree is attached only after all its items are added.
					_settingsTree.AddSettingsTree(serverListFilter);
				}
				#endregion


				#region Notices when buddies go online/offline.
				// Both flags are always written, under one key with different options.
				_settingsTree.AddSetting(new Configuration.Setting(Constants.SettingShowBuddyNotice, Constants.SettingShowBuddyNoticeOnline, _showNoticeWhenBuddyOnline.ToString()));
				_settingsTree.AddSetting(new Configuration.Setting(Constants.SettingShowBuddyNotice, Constants.SettingShowBuddyNoticeOffline, _showNoticeWhenBuddyOffline.ToString()));
				#endregion


				#region Favorites
				// Put the favorites back.
				foreach (RFactorFavorite favorite in _rFactorFavorites.GetFavorites())
				{
					// Only the server name is kept per favorite, which is all setSettings needs to
					// recreate it.
					_settingsTree.AddSetting(new Configuration.Setting(Constants.SettingFavorite, null, favorite.ServerName));
				}
				#endregion

				#region Join by IP
				// A null IP is not written, so after a reload it stays null; the port is always
				// written.
				if (_joinByIpIp != null)
				{
					_settingsTree.AddSetting(new Configuration.Setting(Constants.SettingJoinByIpIp, null, _joinByIpIp.ToString()));
				}
				_settingsTree.AddSetting(new Configuration.Setting(Constants.SettingJoinByIpPort, null, _joinByIpPort.ToString()));
				#endregion
			}
		}



		/// <summary>
		/// Builds seven menu items: buddies, servers, favorites, a separator, join by IP, a
		/// separator and refresh. It hands them to the systray module in that order, with this
		/// module as owner. A MenuItem whose text is "-" shows as a separator. Called when the
		/// systray module is attached.
		/// </summary>
		private void refreshSystrayMenu()
		{
			// Buddies
			System.Windows.Forms.MenuItem buddiesMenuItem = new System.Windows.Forms.MenuItem("Buddies...");
			// Each item's Click handler is wired before the items are handed over.
			buddiesMenuItem.Click += new EventHandler(buddiesMenuItem_Click);
			// Servers
			System.Windows.Forms.MenuItem serversMenuItem = new System.Windows.Forms.MenuItem("Servers...");
			serversMenuItem.Click += new EventHandler(serversMenuItem_Click);
			// Favorites
			System.Windows.Forms.MenuItem favoritesMenuItem = new System.Windows.Forms.MenuItem("Favorites...");
			// Join by IP
			System.Windows.Forms.MenuItem joinByIpSeparatorMenuItem = new System.Windows.Forms.MenuItem("-");
			// Wired here, after the separator is created; it opens the favorites form.
			favoritesMenuItem.Click += new EventHandler(favoritesMenuItem_Click);
			System.Windows.Forms.MenuItem joinByIpMenuItem = new System.Windows.Forms.MenuItem("Join by IP...");
			joinByIpMenuItem.Click += new EventHandler(joinByIpMenuItem_Click);
			// The second separator keeps Refresh apart from the form items above it.
			System.Windows.Forms.MenuItem separatorMenuItem = new System.Windows.Forms.MenuItem("-");
			// Refresh
			System.Windows.Forms.MenuItem refreshMenuItem = new System.Windows.Forms.MenuItem("Refresh");
			refreshMenuItem.Click += new EventHandler(manualRefreshMenuItem_Click);
			if (_systrayModule != null)
			{
				// Nothing is shown if no systray module is attached, though the items are still
				// created.
				_systrayModule.SetSystrayMenu(this, new System.Windows.Forms.MenuItem[] { buddiesMenuItem, serversMenuItem, favoritesMenuItem, joinByIpSeparatorMenuItem, joinByIpMenuItem, separatorMenuItem, refreshMenuItem });
			}
		}


		private void buddiesMenuItem_Click(object sender, EventArgs e)
		{
			showBuddiesForm();
		}



		/// <summary>
		/// Keeps a single buddies window. The field is set before Initialise and Show, so a call
		/// made while the form is opening brings that form to the front instead of creating a
		/// second one.
		/// </summary>
		private void showBuddiesForm()
		{
			if (_openBuddiesForm == null)
			{
				Gui.FrmBuddies frm = new Gui.FrmBuddies();
				_openBuddiesForm = frm;
				// The Closed handler clears the field so the next call creates a new form.
				frm.Closed += new EventHandler(_openBuddiesForm_Closed);
				// The form gets this module and the shared RFactorUtil, so it works on the same
				// buddy list that is saved to settings.
				frm.Initialise(this, _rFactorUtil);
				frm.Show();
				frm.BringToFront();
			}
			else
			{
				_openBuddiesForm.BringToFront();
			}
		}

		/// <summary>
		/// Not tracked in a field, so each call opens another server window.
		/// </summary>
		private void showServerForm(RFactorServerInfo server)
		{
			Gui.FrmServer frm = new Gui.FrmServer();
			frm.Initialise(this, server, _rFactorUtil);
			frm.Show();
		}

		private void showFavoritesForm()
		{
			// Single instance, cleared again in _openFavoritesForm_Closed.
			if (_openFavoritesForm == null)
			{
				Gui.FrmFavorites frm = new Gui.FrmFavorites();
				_openFavoritesForm = frm;
				frm.Closed += new EventHandler(_openFavoritesForm_Closed);
				// The favorites form receives the same favorites container that setSettings fills
				// and settingsToSettingsTree saves.
				frm.Initialise(this, _rFactorUtil, _rFactorFavorites);
				frm.Show();
			}
			else
			{
				_openFavoritesForm.BringToFront();
			}
		}
		

		/// <summary>
		/// Single instance in the same way as the buddies form. It shares the filter container and
		/// the favorites, so changes made in the form are the ones saved.
		/// </summary>
		private void showServersForm()
		{
			if (_openServersForm == null)
			{
				Gui.FrmServers frm = new Gui.FrmServers();
				_openServersForm = frm;
				frm.Closed += new EventHandler(_openServersForm_Closed);
				// Filters and favorites are passed as the live objects, not as copies made here.
				frm.Initialise(this, _rFactorUtil, _rFactorServerInfoFilters, _rFactorFavorites);
				frm.Show();
			}
			else
			{
				_openServersForm.BringToFront();
			}
		}

		/// <summary>
		/// Refresh from the menu: an exception from Refresh is shown in a message box.
		/// _refreshRequested is not set here, so RaceListFetchEnded does not report fetch errors
		/// for this refresh.
		/// </summary>
		private void manualRefreshMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (_rFactorUtil != null)
				{
					_rFactorUtil.Refresh();
				}
			}
			catch (Exception x)
			{
				// Only the exception message is shown.
				MessageBox.Show("An error occured when trying to refresh. Error message: " + x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		/// <summary>
		/// Registers five actions with ids from Constants, each with a name, a description and a
		/// handler, and this module as owner, so UnregisterActions(this) can remove them together
		/// on detach.
		/// </summary>
		private void configureHotKeyModule()
		{
			if (_hotKeyModule != null)
			{
				// Show buddies form
				_hotKeyModule.RegisterAction(this,
					new syneRia.Modules.HotKey.HotKeyAction(
					Constants.HotKeyActionIdShowBuddiesForm, "Show buddies", "Shows the list with buddies and their status.", new syneRia.Modules.HotKey.Action(_hotKeyModule_showBuddiesForm), null, this));
				// Show servers form
				_hotKeyModule.RegisterAction(this,
					new syneRia.Modules.HotKey.HotKeyAction(
					Constants.HotKeyActionIdShowServersForm, "Show servers", "Shows the list of servers.", new syneRia.Modules.HotKey.Action(_hotKeyModule_showServersForm), null, this));
				// Show favorites form
				_hotKeyModule.RegisterAction(this,
					new syneRia.Modules.HotKey.HotKeyAction(
					Constants.HotKeyActionIdShowFavoritesForm, "Show favorites", "Shows the list of favorite servers.", new syneRia.Modules.HotKey.Action(_hotKeyModule_showFavoritesForm), null, this));
				// Join by IP
				_hotKeyModule.RegisterAction(this,
					new syneRia.Modules.HotKey.HotKeyAction(
					Constants.HotKeyActionIdJoinByIp, "Join by IP", "Join a server by entering its IP and port.", new syneRia.Modules.HotKey.Action(_hotKeyModule_joinByIp), null, this));
				// Refresh
				_hotKeyModule.RegisterAction(this,
					new syneRia.Modules.HotKey.HotKeyAction(
					Constants.HotKeyActionIdRefresh, "Refresh", "Refresh the racelist and buddies.", new syneRia.Modules.HotKey.Action(_hotKeyModule_refresh), null, this));
			}
		}


		/// <summary>
		/// Forms are shown through InvokeOnBaseThread with an empty argument array, because each
		/// show method takes no parameters and forms are opened on the base thread.
		/// </summary>
		private void _hotKeyModule_showBuddiesForm(syneRia.Modules.HotKey.HotKeyAction action)
		{
			_framework.InvokeOnBaseThread(new delShowForm(showBuddiesForm), new object[0]);
		}

		private void _hotKeyModule_showServersForm(syneRia.Modules.HotKey.HotKeyAction action)
		{
			_framework.InvokeOnBaseThread(new delShowForm(showServersForm), new object[0]);
		}

		private void _hotKeyModule_showFavoritesForm(syneRia.Modules.HotKey.HotKeyAction action)
		{
			_framework.InvokeOnBaseThread(new delShowForm(showFavoritesForm), new object[0]);
		}

		private void _hotKeyModule_joinByIp(syneRia.Modules.HotKey.HotKeyAction action)
		{
			// joinByIp also takes no parameters, so it reuses the form delegate to open its modal
			// dialog on the base thread.
			_framework.InvokeOnBaseThread(new delShowForm(joinByIp), new object[0]);
		}

		/// <summary>
		/// The refresh hotkey sets the flag before calling Refresh, so RaceListFetchEnded for this
		/// fetch shows any errors. Refresh is called directly, not through InvokeOnBaseThread.
		/// </summary>
		private void _hotKeyModule_refresh(syneRia.Modules.HotKey.HotKeyAction action)
		{
			_refreshRequested = true;
			_rFactorUtil.Refresh();
		}


		#region IModule Members

		/// <summary>
		/// Gets the Id of this module.
		/// </summary>
		/// <returns>Id of this module.</returns>
		public override string GetModuleId()
		{
			// Also used as the root key when setConfigurationModule creates an empty settings
			// tree.
			return Constants.ModuleId;
		}

		/// <summary>
		/// Gets the name of this module.
		/// </summary>
		/// <returns>Name of this module.</returns>
		public override string GetModuleName()
		{
			return Constants.ModuleName;
		}


		/// <summary>
		/// Initializes this module.
		/// </summary>
		/// <param name="framework">Reference to framework.</param>
		public override void InitializeModule(IFramework framework)
		{
			// Order matters: the framework is stored first, RFactorUtil is created and its
			// handlers attached before Start, favorites are created, and only then are the other
			// modules requested, since their arrival leads to setSettings, which uses both
			// objects.
			_framework = framework;

			string[] matchUrl;
			// Only the first value of the match-URL startup argument is used; with no argument,
			// Constants.MatchUrl is left as it is.
			if ((matchUrl = ((IFrameworkEnvironment)_framework).GetStartupArgument(Constants.CmdArgMatchUrl)) != null && matchUrl.Length > 0)
			{
				Constants.MatchUrl = matchUrl[0];
			}

			// Start RFactorUtil.
			_rFactorUtil = new RFactorUtil(_rFactorServerInfoFilters);
			// Handlers are attached before Start, so events from the first check reach this
			// module.
			_rFactorUtil.RFactorBuddyInfoOnlineStatusChanged += new RFactorBuddyInfoEventHandler(_rFactorUtil_RFactorBuddyOnlineStatusChanged);
			_rFactorUtil.RFactorBuddyInfoRemoved += new RFactorBuddyInfoEventHandler(_rFactorUtil_RFactorBuddyRemoved);
			_rFactorUtil.RFactorStarted += new EventHandler(_rFactorUtil_RFactorStarted);
			_rFactorUtil.RFactorStopped += new EventHandler(_rFactorUtil_RFactorStopped);
			_rFactorUtil.RaceListFetchEnded += new RaceListFetchEndedEventHandler(_rFactorUtil_RaceListFetchEnded);
			// Starts the periodic checking before any saved settings are applied; setSettings may
			// stop it later.
			_rFactorUtil.Start();

			// Must exist before the configuration module arrives, because setSettings adds
			// favorites to it.
			_rFactorFavorites = new RFactorFavorites();

			// Listen for broadcast messages.
			framework.BroadcastMessageReceived += new BroadcastMessageEventHandler(framework_BroadcastMessageReceived);

			// Load other modules
			framework.RequestImplementingModule(this, "INotifyPopup");
			// Each request is answered through IModuleLoaded with the same interface name.
			framework.RequestImplementingModule(this, "IConfiguration");
			framework.RequestImplementingModule(this, "ISystray");
			framework.RequestImplementingModule(this, "IHotKey");
		}



		/// <summary>
		/// Called when a module that this module depends on is loaded.
		/// </summary>
		/// <param name="requestedInterface">The interface that was requested.</param>
		/// <param name="module">The module that was loaded.</param>
		public override void IModuleLoaded(string requestedInterface, IModule module)
		{
			// Dispatches on the requested interface name; names not listed here are ignored.
			if (requestedInterface == "INotifyPopup")
			{
				setNotifyPopupModule((syneRia.Modules.NotifyPopup.Interfaces.INotifyPopup)module);
			}
			else if (requestedInterface == "IConfiguration")
			{
				setConfigurationModule((syneRia.Modules.Configuration.Interfaces.IConfiguration)module);
			}
			else if (requestedInterface == "ISystray")
			{
				setSystrayModule((syneRia.Modules.Systray.Interfaces.ISystray)module);
			}
			else if (requestedInterface == "IHotKey")
			{
				setHotKeyModule((syneRia.Modules.HotKey.Interfaces.IHotKey)module);
			}
		}

		/// <summary>
		/// Called when a module that this module depends on is unloading or is manually unloaded.
		/// </summary>
		/// <param name="requestedInterface">The interface that was requested.</param>
		/// <param name="module">The module that is unloading.</param>
		/// <remarks>
		/// It is highly probable that the dependency is removed during the time this method is called.
		/// Therefore, it is likely that the parameter module may be null.
		/// </remarks>
		public override void IModuleUnloaded(string requestedInterface, IModule module)
		{
			// The module argument is not used, since it may already be null; each setter receives
			// null, which detaches the module held in its field.
			if (requestedInterface == "INotifyPopup")
			{
				setNotifyPopupModule(null);
			}
			else if (requestedInterface == "IConfiguration")
			{
				setConfigurationModule(null);
			}
			else if (requestedInterface == "ISystray")
			{
				setSystrayModule(null);
			}
			else if (requestedInterface == "IHotKey")
			{
				setHotKeyModule(null);
			}
		}



		/// <summary>
		/// Shuts down this module.
		/// </summary>
		/// <param name="frameworkShutdown">If true, the framework is shutting down. If false, the module is unloading.</param>
		public override void ShutdownModule(bool frameworkShutdown)
		{
			// On module unload, dependencies are detached and the broadcast handler removed. On
			// framework shutdown this step is skipped and only the checker is stopped.
			if (frameworkShutdown == false)
			{
				// As the framework is not shutting down, we set the modules that we're depending on back to null to make sure nothing gets messed up.
				setNotifyPopupModule(null);
				setConfigurationModule(null);
				setSystrayModule(null);
				setHotKeyModule(null);
				// Delegates compare equal by target and method, so removing a new instance with
				// the same method unsubscribes the original handler.
				_framework.BroadcastMessageReceived -= new BroadcastMessageEventHandler(framework_BroadcastMessageReceived);
			}

			// Stops periodic checking in both cases.
			_rFactorUtil.Stop();
		}

		#endregion



		#region Set certain modules
		/// <summary>
		/// Every setter acts only on a change between null and a module: a second module while one
		/// is set is ignored, and null while none is set does nothing.
		/// </summary>
		private void setNotifyPopupModule(syneRia.Modules.NotifyPopup.Interfaces.INotifyPopup module)
		{
			if (module != null && _notifyPopupModule == null)
			{
				_notifyPopupModule = module;
			}
			else if (module == null && _notifyPopupModule != null)
			{
				_notifyPopupModule = null;
			}
		}

		/// <summary>
		/// Attaching loads or creates this module's settings tree, subscribes to PreSave and
		/// installs the configuration panel. Detaching unsubscribes, writes live state into the
		/// tree one final time, removes the panel, and only then clears the field.
		/// </summary>
		private void setConfigurationModule(syneRia.Modules.Configuration.Interfaces.IConfiguration module)
		{
			if (module != null && _configurationModule == null)
			{
				_configurationModule = module;
				// The configuration module may have already settings for this module. Load them.
				Configuration.SettingsTree settingsTree = _configurationModule.GetSettings(this);
				if (settingsTree != null)
				{
					_settingsTree = settingsTree;
					// _settingsTree is assigned first because setSettings reads the field, not a
					// parameter.
					setSettings();
				}
				else
				{
					// There are no settings for this module yet. Provide the configuration module with a new empty settings-collection for this module to use.
					_settingsTree = new Configuration.SettingsTree(this.GetModuleId());
					_configurationModule.SetSettings(this, this._settingsTree);
				}
				// From now on every save first runs settingsToSettingsTree.
				_configurationModule.PreSave += _configurationModulePreSaveEventHandler;

				Gui.CtrlConfiguration panel = new Gui.CtrlConfiguration();
				// The panel gets the shared RFactorUtil and this module, so it works on the same
				// objects that are saved.
				panel.Initialise(_rFactorUtil, this);

				// Add this panel to the configuration module.
				_configurationModule.SetConfigurationPanel(this, panel);
			}
			else if (_configurationModule != null && module == null)
			{
				// Unsubscribed before the final write, so that write runs only once from here and
				// not again from a save.
				_configurationModule.PreSave -= _configurationModulePreSaveEventHandler;
				// Captures current state into the tree before the module reference is dropped.
				settingsToSettingsTree();

				// Remove the panel from the configuration module.
				_configurationModule.SetConfigurationPanel(this, null);

				// Cleared last, because the calls above still use it.
				_configurationModule = null;
			}
		}

		/// <summary>
		/// Attaching installs the menu; detaching removes both the menu and any custom icon this
		/// module set.
		/// </summary>
		private void setSystrayModule(syneRia.Modules.Systray.Interfaces.ISystray module)
		{
			if (module != null && _systrayModule == null)
			{
				_systrayModule = module;
				refreshSystrayMenu();
			}
			else if (module == null && _systrayModule != null)
			{
				// The menu and icon are removed while the module reference is still valid.
				_systrayModule.RemoveSystrayMenu(this);
				_systrayModule.RemoveSystrayIcon(this);
				_systrayModule = null;
			}
		}

		/// <summary>
		/// Attaching registers all hotkey actions; detaching unregisters every action owned by this
		/// module.
		/// </summary>
		private void setHotKeyModule(syneRia.Modules.HotKey.Interfaces.IHotKey module)
		{
			if (module != null && _hotKeyModule == null)
			{
				// Set module.
				_hotKeyModule = module;

				// Configure hotkey module.
				configureHotKeyModule();
			}
			else if (_hotKeyModule != null && module == null)
			{
				// Unregistered before the field is cleared.
				_hotKeyModule.UnregisterActions(this);
				_hotKeyModule = null;
			}
		}
		#endregion


		/// <summary>
		/// Handles a click on a buddy notice. Only UserObjectEventArgs carry the buddy passed to
		/// ShowNotifyPopup; other args are ignored.
		/// </summary>
		private void buddyStatusChangedPopup_click(object sender, EventArgs args)
		{
			if (args is syneRia.Modules.NotifyPopup.Interfaces.UserObjectEventArgs)
			{
				syneRia.Modules.NotifyPopup.Interfaces.UserObjectEventArgs e = (syneRia.Modules.NotifyPopup.Interfaces.UserObjectEventArgs)args;
				RFactorBuddyInfo buddy = (RFactorBuddyInfo)e.UserObject;
				if (buddy != null)
				{
					// Server is read at click time, so the form opens the buddy's current server;
					// a buddy who has since gone offline with no server opens nothing.
					if (buddy.Server != null)
					{
						showServerForm(buddy.Server);
					}
				}
			}
		}

		private void serversMenuItem_Click(object sender, EventArgs e)
		{
			showServersForm();
		}


		/// <summary>
		/// Gets called when a broadcast message is sent through the framework - in this case the framework itself.
		/// </summary>
		/// <param name="sender">Reference to the object who sent the broadcast.</param>
		/// <param name="e">Broadcast event details.</param>
		private void framework_BroadcastMessageReceived(object sender, BroadcastMessageEventArgs e)
		{
			// Manage workload.
			if (e.MessageId == MessageConstants.SetUtilisationLevel)
			{
				// Starts as normal, so a value that cannot be cast leaves updates running.
				Framework.Enums.UtilisationLevels level = Framework.Enums.UtilisationLevels.normal;
				try
				{
					// Unboxing to the enum throws if the boxed value is of another type; the empty
					// catch keeps normal.
					level = (Framework.Enums.UtilisationLevels)e.Value;
				}
				catch
				{
				}
				// Every level other than normal, e.g. minimum, suspends updates; normal resumes
				// them.
				if (level != Framework.Enums.UtilisationLevels.normal)
				{ // Suspend updates.
					_rFactorUtil.SuspendUpdates = true;
				}
				else
				{
					_rFactorUtil.SuspendUpdates = false;
				}
			}
		}


		/// <summary>
		/// Asks for minimum utilisation while rFactor runs. Updates are suspended only when a
		/// SetUtilisationLevel broadcast reaches the handler above.
		/// </summary>
		private void _rFactorUtil_RFactorStarted(object sender, EventArgs e)
		{
			// Ask the framework for a low utilisation level when rFactor has started.
			_framework.RequestUtilisationLevel(this, Framework.Enums.UtilisationLevels.minimum);
		}

		/// <summary>
		/// Asks for normal utilisation once rFactor stops, which lets a later broadcast resume
		/// updates.
		/// </summary>
		private void _rFactorUtil_RFactorStopped(object sender, EventArgs e)
		{
			// Ask the framework for a normal utilisation level when rFactor has stopped.
			_framework.RequestUtilisationLevel(this, Framework.Enums.UtilisationLevels.normal);
		}

		
		/// <summary>
		/// Reports fetch failures only after a hotkey refresh. Both lists failing is checked first
		/// and shows one combined box; otherwise a single failure shows its own box, e.g. server
		/// list failed with buddies fine gives the server-list message.
		/// </summary>
		private void _rFactorUtil_RaceListFetchEnded(object sender, RaceListFetchEndedEventArgs e)
		{
			if (_refreshRequested == true && e.ServersListUpdateSuccesfull == false
                && e.BuddiesListUpdateSuccesfull == false)
			{ // Display error message.
				MessageBox.Show("An error occured when trying to refresh the server list and the buddy list. Error messages: "
					+ Environment.NewLine + "Server list:" + Environment.NewLine + e.ServersListUpdateException.Message
					+ Environment.NewLine + "Buddy list:" + Environment.NewLine + e.BuddiesListUpdateException.Message,
					"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (_refreshRequested == true && e.ServersListUpdateSuccesfull == false)
			{ // Display error message.
				MessageBox.Show("An error occured when trying to refresh the server list. Error message: "
					+ e.ServersListUpdateException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else if (_refreshRequested == true  && e.BuddiesListUpdateSuccesfull == false)
			{ // Display error message.
				MessageBox.Show("An error occured when trying to refresh the buddy list. Error message: "
					+ e.BuddiesListUpdateException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// Reset after every fetch, so failures of later automatic fetches show no message box.
			_refreshRequested = false;
		}

		/// <summary>
		/// Clearing the reference lets showFavoritesForm create a new form next time; the buddies
		/// and servers handlers below do the same for their fields.
		/// </summary>
		private void _openFavoritesForm_Closed(object sender, EventArgs e)
		{
			_openFavoritesForm = null;
		}

		private void _openServersForm_Closed(object sender, EventArgs e)
		{
			_openServersForm = null;
		}

		private void favoritesMenuItem_Click(object sender, EventArgs e)
		{
			showFavoritesForm();
		}



		private void _openBuddiesForm_Closed(object sender, EventArgs e)
		{
			_openBuddiesForm = null;
		}

		private void joinByIpMenuItem_Click(object sender, EventArgs e)
		{
			joinByIp();
		}



		/// <summary>
		/// Opens a modal dialog filled in with the last IP and port. On OK it keeps the entered
		/// values, which the next settings write saves, and joins that server; cancelling changes
		/// nothing.
		/// </summary>
		private void joinByIp()
		{
			// Show form. Ask for ip and port.
			Gui.FrmNewIpServer frm = new Gui.FrmNewIpServer();
			// The IP may be null before any value was loaded or entered.
			frm.IP = this._joinByIpIp;
			frm.Port = _joinByIpPort;
			frm.Icon = IconRFactor;
			// ShowDialog blocks until the dialog closes; only DialogResult.OK continues.
			if (frm.ShowDialog() == DialogResult.OK)
			{
				_joinByIpIp = frm.IP;
				_joinByIpPort = frm.Port;
				// Joins with the values read back from the dialog, the same ones just stored.
				_rFactorUtil.JoinServer(frm.IP, frm.Port);
			}
		}



		// Delegate used to show forms on the base thread when hotkeys are pressed.
		private delegate void delShowForm();
	}
}
