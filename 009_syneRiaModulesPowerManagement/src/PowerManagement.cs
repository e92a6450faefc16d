/*
 * Wraps the Windows power-profile functions from PowrProf.dll to list, look up and activate power
 * schemes. The first read of PowerSchemes enumerates the schemes through a native callback into a
 * cached list of PowerScheme objects. Every lookup walks that cache. Once enumeration succeeds the
 * cache is never rebuilt, so the same PowerScheme instances are handed out for the life of the
 * object.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace syneRia.Modules.PowerManagement
{
	public class PowerManagement
	{
		public enum POWER_ACTION
		{
			PowerActionNone = 0,
			PowerActionReserved = 1,
			PowerActionSleep = 2,
			PowerActionHibernate = 3,
			PowerActionShutdown = 4,
			PowerActionShutdownReset = 5,
			PowerActionShutdownOff = 6,
			PowerActionWarmEject = 7
		}

		public enum SYSTEM_POWER_STATE 
		{
			PowerSystemUnspecified = 0, 
			PowerSystemWorking = 1,
			PowerSystemSleeping1 = 2,
			PowerSystemSleeping2 = 3,
			PowerSystemSleeping3 = 4,
			PowerSystemHibernate = 5,
			PowerSystemShutdown  = 6,
			PowerSystemMaximum   = 7
		}

		/// <summary>
		/// This struct and the three after it mirror native policy layouts only so the callback's
		/// ref POWER_POLICY parameter can be marshaled; their fields are private and nothing here
		/// reads them.
		/// </summary>
		public struct POWER_ACTION_POLICY 
		{
			private POWER_ACTION Action;
			private uint Flags;
			private uint EventCode;
		}

		public struct MACHINE_POWER_POLICY 
		{
			private uint Revision;
			private SYSTEM_POWER_STATE MinSleepAc;
			private SYSTEM_POWER_STATE MinSleepDc;
			private SYSTEM_POWER_STATE ReducedLatencySleepAc;
			private SYSTEM_POWER_STATE ReducedLatencySleepDc;
			private uint DozeTimeoutAc;
			private uint DozeTimeoutDc;
			private uint DozeS4TimeoutAc;
			private uint DozeS4TimeoutDc;
			private char MinThrottleAc;
			private char MinThrottleDc;
			private char pad1_a;
			private char pad1_b;
			private POWER_ACTION_POLICY OverThrottledAc;
			private POWER_ACTION_POLICY OverThrottledDc;
		}

		public struct USER_POWER_POLICY
		{
			private uint Revision;
			private POWER_ACTION_POLICY IdleAc;
			private POWER_ACTION_POLICY IdleDc;
			private uint IdleTimeoutAc; 
			private uint IdleTimeoutDc;
			private char IdleSensitivityAc;
			private char IdleSensitivityDc;
			private char ThrottlePolicyAc;
			private char ThrottlePolicyDc;
			private SYSTEM_POWER_STATE MaxSleepAc;
			private SYSTEM_POWER_STATE MaxSleepDc;
			private uint Reserved_a;
			private uint Reserved_b;
			private uint VideoTimeoutAc;
			private uint VideoTimeoutDc;
			private uint SpindownTimeoutAc;
			private uint SpindownTimeoutDc;
			private bool OptimizeForPowerAc;
			private bool OptimizeForPowerDc;
			private char FanThrottleToleranceAc;
			private char FanThrottleToleranceDc;
			private char ForcedThrottleAc;
			private char ForcedThrottleDc;
		}

		public struct POWER_POLICY
		{
			private USER_POWER_POLICY user;
			private MACHINE_POWER_POLICY mach;
		}

		/// <summary>
		/// The native functions report success as a bool; each wrapper turns a false result into
		/// null or false.
		/// </summary>
		[DllImport("PowrProf.dll")]
		private static extern unsafe bool SetActivePwrScheme(uint index, void* globalPowerPolicy, void* powerPolicy);
		[DllImport("PowrProf.dll")]
		private static extern bool GetActivePwrScheme(ref uint index);
		[DllImport("PowrProf.dll")]
		private static extern bool EnumPwrSchemes(delEnumPwrSchemesCallback callback, IntPtr userObj);
		private delegate bool delEnumPwrSchemesCallback(uint id, uint nameSize, [MarshalAs(UnmanagedType.LPWStr)]String name, uint descrSize, [MarshalAs(UnmanagedType.LPWStr)]String descr, ref POWER_POLICY powerPolicy, IntPtr custom);

		/// <summary>
		/// Set only after EnumPwrSchemes returns true; while false, every read of PowerSchemes
		/// tries the enumeration again.
		/// </summary>
		private bool _powerSchemesRetrieved;
		private ArrayList _powerSchemes;

		/// <summary>
		/// Enumerates the cache, filling it on first access; returns null when enumeration failed,
		/// and the next access tries again.
		/// </summary>
		public IEnumerator PowerSchemes
		{
			get
			{
				if(!_powerSchemesRetrieved)
					retrievePowerSchemes();
				if(_powerSchemesRetrieved)
					return _powerSchemes.GetEnumerator();
				else
					return null;
			}
		}

		public PowerManagement()
		{
			_powerSchemesRetrieved = false;
			_powerSchemes = new ArrayList();
		}

		/// <summary>
		/// Maps the native active index onto the cached list, so a scheme that is not among the
		/// enumerated ones yields null. A failed native call or a failed enumeration also yields
		/// null.
		/// </summary>
		public PowerScheme GetActivePowerScheme()
		{
			uint activeIndex = 0;
			if(GetActivePwrScheme(ref activeIndex))
			{
				IEnumerator powerSchemes = PowerSchemes;
				if(powerSchemes != null)
				{
					while(powerSchemes.MoveNext())
					{
						PowerScheme scheme = (PowerScheme)(powerSchemes.Current);
						if(scheme.Index == activeIndex)
							return scheme;
					}
				}
				else
					return null;
			}
			return null;
		}

		public PowerScheme GetPowerSchemeByIndex(uint index)
		{
			// If enumeration failed, PowerSchemes is null and no scheme is found.
			IEnumerator powerSchemes = PowerSchemes;
			while(powerSchemes != null && powerSchemes.MoveNext())
			{
				PowerScheme scheme = (PowerScheme)(powerSchemes.Current);
				if(scheme.Index == index)
					return scheme;
			}
			return null;
		}

		/// <summary>
		/// Compares case-insensitively and returns the first match in enumeration order, so two
		/// schemes named alike differing only in case resolve to the earlier one.
		/// </summary>
		public PowerScheme GetPowerSchemeByName(String name)
		{
			IEnumerator powerSchemes = PowerSchemes;
			while(powerSchemes != null && powerSchemes.MoveNext())
			{
				PowerScheme scheme = (PowerScheme)(powerSchemes.Current);
				if(scheme.Name.ToLower() == name.ToLower())
					return scheme;
			}
			return null;
		}

		/// <summary>
		/// Passes null for both policy pointers, so only the scheme index is handed to the native
		/// call; a null scheme returns false without calling it.
		/// </summary>
		public unsafe bool SetActivePowerScheme(PowerScheme powerScheme)
		{
			if(powerScheme != null)
			{
				if(SetActivePwrScheme(powerScheme.Index, null, null))
					return true;
				else
					return false;
			}
			else
				return false;
		}

		/// <summary>
		/// Clearing first keeps a retry from appending to entries that a failed earlier run left
		/// behind.
		/// </summary>
		private void retrievePowerSchemes()
		{
			try
			{
				_powerSchemes.Clear();
				if(EnumPwrSchemes(new delEnumPwrSchemesCallback(enumPwrSchemesCallback), new IntPtr()))
					_powerSchemesRetrieved = true;
			}
			catch
			{
				// An exception during enumeration discards the partial list and leaves the flag
				// false, so the next read of PowerSchemes starts over.
				_powerSchemes.Clear();
				_powerSchemesRetrieved = false;
			}
		}

		private bool enumPwrSchemesCallback(uint id, uint nameSize, [MarshalAs(UnmanagedType.LPWStr)]String name, uint descrSize, [MarshalAs(UnmanagedType.LPWStr)]String descr, ref POWER_POLICY powerPolicy, IntPtr custom)
		{
			// Returning true asks the native enumeration to continue with the next scheme.
			_powerSchemes.Add(new PowerScheme(id, name, descr));
			return true;
		}
	}
}
