using System;

namespace syneRia.Modules.Configuration
{
	/// <summary>
	/// Represent a single setting
	/// </summary>
	public class Setting
	{
		private string _id;
		private string _option;
		private string _value;

		/// <summary>
		/// While false, changes are recorded in _settingChangedWaiting instead of raising
		/// SettingChanged.
		/// </summary>
		private bool _throwSettingChangedEvent;
		private bool _settingChangedWaiting;


		/// <summary>
		/// Settings was changed
		/// </summary>
		public event EventHandler SettingChanged;


		/// <summary>
		/// Returns the Id for this setting,
		/// this Id can be used to identify a specific setting from other setting with the same option and value
		/// </summary>
		public string Id
		{
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// Gets/Sets the current option for this setting,
		/// notice setting the value will throw a settingchanged event if the new value is different from the old
		/// </summary>
		public string Option
		{
			get
			{
				return _option;
			}
			set
			{
				// Throws when the current option is null, because Equals is called on the old
				// value; assigning an equal string raises no event.
				if (!_option.Equals(value))
				{
					_option = value;
					OnSettingChanged();
				}
			}
		}

		/// <summary>
		/// Gets/Sets the current value for this setting,
		/// notice setting the value will throw a settingchanged event if the new value is different from the old
		/// </summary>
		public string Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Throws when the current value is null; assigning an equal string raises no
				// event.
				if (!_value.Equals(value))
				{
					_value = value;
					OnSettingChanged();
				}
			}
		}


		/// <summary>
		/// Creates a new setting instance
		/// </summary>
		/// <param name="id">Id to identify the setting</param>
		/// <param name="option">Value/name of the option/key</param>
		/// <param name="value">Value of the setting</param>
		public Setting(string id, string option, string value)
		{
			_id = id;
			_option = option;
			_value = value;
			_throwSettingChangedEvent = true;
			_settingChangedWaiting = false;
		}


		/// <summary>
		/// Either raises the event now or marks it as pending; several changes while suspended
		/// collapse into one pending event.
		/// </summary>
		private void OnSettingChanged()
		{
			if (_throwSettingChangedEvent)
			{
				_settingChangedWaiting = false;
				if (SettingChanged != null)
					SettingChanged(this, new EventArgs());
			}
			else
				_settingChangedWaiting = true;
		}

		/// <summary>
		/// Suspends the SettingChanged event,
		/// don't forget to resume this event eventually by using
		/// the ActivateSettingChangedEvent method
		/// </summary>
		public void SuspendSettingChangedEvent()
		{
			_throwSettingChangedEvent = false;
		}

		/// <summary>
		/// Activates the SettingChanged event if it has been suspended
		/// </summary>
		/// <param name="fireWaitingEvent">If true (default) and the event has been suspended and there has been throw a changed event while so the event is fired before the method returns.</param>
		/// <returns>returns true if the event was suspended an a changed event was fired while so</returns>
		public bool ActivateSettingChangedEvent(bool fireWaitingEvent)
		{
			// The return value reports whether a change was pending, even when the caller chooses
			// to discard it.
			bool eventFired = _settingChangedWaiting;
			_throwSettingChangedEvent = true;
			// With true, a pending change fires once now; with false, the pending flag is cleared
			// without firing, so the caller can raise one combined event itself.
			if (_settingChangedWaiting && fireWaitingEvent == true)
				OnSettingChanged();
			else if (!fireWaitingEvent)
				_settingChangedWaiting = false;
			return eventFired;
		}

		/// <summary>
		/// Returns true if the SettingChanged event will be fired if needed
		/// </summary>
		/// <returns></returns>
		public bool IsSettingChangedEventActivated()
		{
			return _throwSettingChangedEvent;
		}
	}
}
