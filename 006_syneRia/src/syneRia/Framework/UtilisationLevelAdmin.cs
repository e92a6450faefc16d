using System;
using System.Collections;
using syneRia.Framework.Interfaces;
using syneRia.Framework.Enums;

namespace syneRia.Framework
{
	/// <summary>
	/// Um partir do ponto que o módulo precise de uma determinada funcionalidade do framework, o módulo baixa o nível de utilização
	/// 
	/// Ao requisitar o baixar, o módulo controlador identifica o nível de utilização do módulo e avisa a todos os demais sobre a mudança
	/// 
	/// </summary>
	public class UtilisationLevelAdmin
	{
		private Hashtable _requestedLevels;
		private UtilisationLevels _currentMinimumUtilisationLevel = UtilisationLevels.normal;

		public UtilisationLevelAdmin()
		{
			_requestedLevels = new Hashtable();
		}

		public UtilisationLevels MinimumUtilisationLevel
		{
			get { return _currentMinimumUtilisationLevel; }
		}
		
		#region Overridable Methods
		public void RequestUtilisationLevel(IModule module, UtilisationLevels level)
		{
			// One entry per module, and a repeat request replaces the earlier level.
			if (! _requestedLevels.ContainsKey(module))
			{
				_requestedLevels.Add(module, level);
			}
			else
			{
				_requestedLevels[module] = level;
			}

			updateCurrentMinimumUtilisationLevel(level);
		}
		#endregion

		#region Internal Methods
		private void updateCurrentMinimumUtilisationLevel(UtilisationLevels newLevel)
		{
			// A higher level raises the current one at once. Otherwise all entries are rescanned
			// so that a lowered request can bring it down.
			if (compareUtilisationLevels(_currentMinimumUtilisationLevel, newLevel) < 0)
			{
				_currentMinimumUtilisationLevel = newLevel;
				onMinimumUtilisationLevelChanged(new System.EventArgs());
			}
			else
			{
				// Scan starts at normal, so with no higher requests the level falls back to
				// normal.
				UtilisationLevels minimumUtilisationLevel = UtilisationLevels.normal;
				foreach (UtilisationLevels level in _requestedLevels.Values)
				{
					if (compareUtilisationLevels(minimumUtilisationLevel,level) < 0)
					{
						minimumUtilisationLevel = level;
					}
				}
				// The event fires only on a real change.
				if (_currentMinimumUtilisationLevel != minimumUtilisationLevel)
				{
					_currentMinimumUtilisationLevel = minimumUtilisationLevel;
					onMinimumUtilisationLevelChanged(new System.EventArgs());
				}
			}
		}

		private int compareUtilisationLevels(UtilisationLevels level1, UtilisationLevels level2)
		{
			int intLevel1 = (int) level1;
			int intLevel2 = (int) level2;

			// Compares the enum's underlying integers, so the numeric order of UtilisationLevels
			// defines "higher".
			return (intLevel1.CompareTo(intLevel2));
		}
		#endregion

		#region OnEvent Methods
		protected void onMinimumUtilisationLevelChanged(System.EventArgs e)
		{
			if (this.MinimumUtilisationLevelChanged != null)
			{
				this.MinimumUtilisationLevelChanged(this, e);
			}
		}
		#endregion
		public System.EventHandler MinimumUtilisationLevelChanged;
	}
}
