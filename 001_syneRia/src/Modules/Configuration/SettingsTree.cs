using System;
using System.Collections;

namespace syneRia.Modules.Configuration
{
	/// <summary>
	/// Represents a "tree" of settings,
	/// this tree can contain settings and subtrees
	/// </summary>
	public class SettingsTree
	{
		private string _target;
		private ArrayList _settings;
		private ArrayList _settingsTrees;

		/// <summary>
		/// Kept as fields so that the same delegate instances can be detached again in the remove
		/// and clear methods.
		/// </summary>
		private EventHandler _settingChanged;
		private EventHandler _settingsTreeChanged;

		private bool _throwSettingsTreeChangedEvent;
		private bool _settingsTreeChangedWaiting;
		
		
		/// <summary>
		/// This event is thrown when eithie a setting, settingsTree or
		/// anything else assigned to this settingstree is changed
		/// </summary>
		public event EventHandler SettingsTreeChanged;


		/// <summary>
		/// Returns the target of this settingstree
		/// </summary>
		public string Target
		{
			get
			{
				return _target;
			}
		}

		/// <summary>
		/// Returns an enumerator that contains all settings contained in this settingstree
		/// </summary>
		public IEnumerator Settings
		{
			get
			{
				return _settings.GetEnumerator();
			}
		}
		
		/// <summary>
		/// Returns an enumerator that contains all settingstrees contained in this settingstree
		/// </summary>
		public IEnumerator SettingsTrees
		{
			get
			{
				return _settingsTrees.GetEnumerator();
			}
		}


		/// <summary>
		/// Creates a new SettingsTree
		/// </summary>
		/// <param name="target">The target for this setting tree</param>
		public SettingsTree(string target)
		{
			_target = target;
			_settings = new ArrayList();
			_settingsTrees = new ArrayList();

			_settingChanged = new EventHandler(setting_SettingChanged);
			_settingsTreeChanged = new EventHandler(settingsTree_SettingsTreeChanged);

			_throwSettingsTreeChangedEvent = true;
			_settingsTreeChangedWaiting = false;
		}


		/// <summary>
		/// Returns an enumerator containing all settings with the given settingId
		/// </summary>
		/// <param name="settingId"></param>
		/// <returns></returns>
		public IEnumerator this[string settingId]
		{
			get
			{
				// A new list is built on every call, so the returned enumerator is not disturbed
				// by later adds or removes; no match gives an empty enumerator.
				ArrayList settings = new ArrayList();
				foreach (Setting setting in _settings)
				{
					if (setting.Id == settingId)
						settings.Add(setting);
				}
				return settings.GetEnumerator();
			}
		}


		/// <summary>
		/// Returns an enumerator containing all settingstrees with the given settingsTreeTarget
		/// </summary>
		/// <param name="settingsTreeTarget"></param>
		/// <returns></returns>
		public IEnumerator GetSettingsTrees(string settingsTreeTarget)
		{
			ArrayList settingsTrees = new ArrayList();
			foreach (SettingsTree settingsTree in _settingsTrees)
			{
				if (settingsTree.Target == settingsTreeTarget)
					settingsTrees.Add(settingsTree);
			}
			return settingsTrees.GetEnumerator();
		}
		/// <summary>
		/// A null setting is ignored and raises no event. Adding the same setting twice stores it
		/// twice and subscribes twice, so each change would then be reported twice.
		/// </summary>
		public void AddSetting(Setting setting)
		{
			if (setting != null)
			{
				_settings.Add(setting);
				setting.SettingChanged += _settingChanged;
				// Brings the setting into the tree's suspended or active state so that a suspended
				// tree does not get events from a newly added child.
				if (IsSettingsTreeChangedEventActivated() != setting.IsSettingChangedEventActivated())
				{
					if (setting.IsSettingChangedEventActivated())
						setting.SuspendSettingChangedEvent();
					else
						setting.ActivateSettingChangedEvent(true);
				}
				// The add itself counts as a change and is held as pending while the tree is
				// suspended.
				OnSettingsTreeChanged();
			}
		}


		/// <summary>
		/// Removes the setting from this settingstree,
		/// if the setting isn't there, then nothin is changed,
		/// and a changed event isn't thrown
		/// </summary>
		/// <param name="setting"></param>
		public void RemoveSetting(Setting setting)
		{
			if (_settings.Contains(setting))
			{
				_settings.Remove(setting);
				setting.SettingChanged -= _settingChanged;
				OnSettingsTreeChanged();
			}
		}
		

		/// <summary>
		/// Clears all settings from this settingstree,
		/// if there isn't any settings, then nothin is changed,
		/// and a changed event isn't thrown
		/// </summary>
		public void ClearSettings()
		{
			// Taken before Clear, since afterwards the count is always zero.
			bool clearedSettings = _settings.Count > 0;
			foreach (Setting setting in _settings)
				setting.SettingChanged -= _settingChanged;
			_settings.Clear();
			if (clearedSettings)
				OnSettingsTreeChanged();
		}


		/// <summary>
		/// Adds a settingstree to this settingstree
		/// </summary>
		/// <param name="tree"></param>
		public void AddSettingsTree(SettingsTree tree)
		{
			if (tree != null)
			{
				// A null subtree is ignored. No cycle check is made, so adding a tree under itself
				// would loop on suspend, activate and change events.
				_settingsTrees.Add(tree);
				tree.SettingsTreeChanged += _settingsTreeChanged;
				//check if the changed event is suspended for this settingstree,
				//then check if the activation of returned settingsTree changedevent,
				//has to be changed
				if (IsSettingsTreeChangedEventActivated() != tree.IsSettingsTreeChangedEventActivated())
				{
					if (tree.IsSettingsTreeChangedEventActivated())
						tree.SuspendSettingsTreeChangedEvent();
					else
						tree.ActivateSettingsTreeChangedEvent(true);
				}
				OnSettingsTreeChanged();
			}
		}


		/// <summary>
		///  Removes the settingstree from this settingstree,
		///  if the settingstree isn't there, then nothin is changed,
		///  and a changed event isn't thrown
		/// </summary>
		/// <param name="tree"></param>
		public void RemoveSettingsTree(SettingsTree tree)
		{
			if (_settingsTrees.Contains(tree))
			{
				_settingsTrees.Remove(tree);
				tree.SettingsTreeChanged -= _settingsTreeChanged;
				OnSettingsTreeChanged();
			}
		}
		

		/// <summary>
		/// Clears all settingstrees from this settingstree,
		/// if there isn't any settingstrees, then nothin is changed,
		/// and a changed event isn't thrown
		/// </summary>
		public void ClearSettingsTrees()
		{
			bool clearedSettingsTrees = _settingsTrees.Count > 0;
			foreach (SettingsTree settingsTree in _settingsTrees)
				settingsTree.SettingsTreeChanged -= _settingsTreeChanged;
			_settingsTrees.Clear();
			if (clearedSettingsTrees)
				OnSettingsTreeChanged();
		}


		/// <summary>
		/// Suspends the SettingsTreeChanged event,
		/// don't forget to resume this event eventually by using
		/// the ActivateSettingsTreeChangedEvent method
		/// </summary>
		public void SuspendSettingsTreeChangedEvent()
		{
			// Suspension spreads downwards so that no child fires its own event while the whole
			// tree is suspended.
			_throwSettingsTreeChangedEvent = false;
			//make sure any effected settings and settingstrees is also suspended
			foreach (Setting setting in _settings)
			{
				setting.SuspendSettingChangedEvent();
			}
			foreach (SettingsTree settingsTree in _settingsTrees)
			{
				settingsTree.SuspendSettingsTreeChangedEvent();
			}
		}


		/// <summary>
		/// Activates the SettingsTreeChanged event if it has been suspended
		/// </summary>
		/// <param name="fireWaitingEvent">If true (default) and the event has been suspended and there has been throw a changed event while so the event is fired before the method returns.</param>
		/// <returns>returns true if the event was suspended an a changed event was fired while so</returns>
		public bool ActivateSettingsTreeChangedEvent(bool fireWaitingEvent)
		{
			//restore all settings and settingsTrees first
			//_settingsTreeChangedWaiting will be true if
			//one or more setting/settingsTrees has activated a suspended event
			//while suspended
			foreach (Setting setting in _settings)
			{
				// Children are reactivated with false, so their pending changes roll up into this
				// tree as a single event instead of one per child.
				if (setting.ActivateSettingChangedEvent(false))
					_settingsTreeChangedWaiting = true;
			}
			foreach (SettingsTree settingsTree in _settingsTrees)
			{
				if (settingsTree.ActivateSettingsTreeChangedEvent(false))
						_settingsTreeChangedWaiting = true;
			}

			bool eventFired = _settingsTreeChangedWaiting;
			_throwSettingsTreeChangedEvent = true;
			// At most one SettingsTreeChanged is raised here however many children changed, for
			// example three setting edits during a suspension give one event.
			if (_settingsTreeChangedWaiting && fireWaitingEvent == true)
				OnSettingsTreeChanged();
			else if (!fireWaitingEvent)
				_settingsTreeChangedWaiting = false;
			return eventFired;
		}

		/// <summary>
		/// Returns true if the SettingsTreeChanged event will be fired if needed
		/// </summary>
		/// <returns></returns>
		public bool IsSettingsTreeChangedEventActivated()
		{
			return _throwSettingsTreeChangedEvent;
		}


		/// <summary>
		/// Subtree events reach this handler too, so a change deep in the tree bubbles up through
		/// every active parent.
		/// </summary>
		private void OnSettingsTreeChanged()
		{
			if (_throwSettingsTreeChangedEvent)
			{
				_settingsTreeChangedWaiting = false;
				if (SettingsTreeChanged != null)
					SettingsTreeChanged(this, new EventArgs());
			}
			else
				_settingsTreeChangedWaiting = true;
		}


		private void setting_SettingChanged(object sender, EventArgs e)
		{
			OnSettingsTreeChanged();
		}
		private void settingsTree_SettingsTreeChanged(object sender, EventArgs e)
		{
			OnSettingsTreeChanged();
		}
	}
}
