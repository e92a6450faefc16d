using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Calnerix.Application;
using syneRia.Framework.Interfaces;

namespace syneRia.Tests
{
	/// <summary>
	/// Starts the real host (Framework) on its own UI thread, as Framework.Main does, on the
	/// test folder, whose Modules/ holds the module DLLs copied from bin/.
	/// </summary>
	public sealed class Host : IDisposable
	{
		public static readonly string Folder = Path.GetDirectoryName(typeof(Host).Assembly.Location);

		static Host()
		{
			// Test code binds module types to the copies that the host loaded from Modules/.
			AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
			{
				string file = Path.Combine(Path.Combine(Folder, "Modules"), new AssemblyName(e.Name).Name + ".dll");
				return File.Exists(file) ? Assembly.LoadFrom(file) : null;
			};
		}

		public syneRia.Framework.Framework Framework;
		private readonly Thread _thread;

		public Host(params string[] args)
		{
			CmdArgsStore store = new CmdArgsStore();
			store.ParseArguments(args);
			ManualResetEvent loaded = new ManualResetEvent(false);
			_thread = new Thread(() =>
			{
				Framework = new syneRia.Framework.Framework(store);
				Framework.SystemModulesLoaded += (s, e) => loaded.Set();
				Application.Run(Framework);
			});
			_thread.SetApartmentState(ApartmentState.STA);
			_thread.IsBackground = true;
			_thread.Start();
			if (!loaded.WaitOne(30000))
				throw new TimeoutException("The host did not load its modules.");
		}

		public T Module<T>() where T : class
		{
			foreach (IModule module in Framework.GetAvailableModules())
				if (module is T)
					return (T) (object) module;
			return null;
		}

		/// <summary>Loads an available user module as the plug-in manager does, and returns it.</summary>
		public T Load<T>() where T : class
		{
			T module = Module<T>();
			Ui(() => Framework.LoadModule((IModule) module));
			return module;
		}

		/// <summary>Runs the call on the host's UI thread and returns its result.</summary>
		public T Ui<T>(Func<T> call)
		{
			return (T) Framework.Invoke(call);
		}

		public void Ui(Action call)
		{
			Framework.Invoke(call);
		}

		/// <summary>Waits until the condition holds, letting other threads work.</summary>
		public static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (!condition())
			{
				if (DateTime.Now > end)
					return false;
				Thread.Sleep(50);
			}
			return true;
		}

		public void Dispose()
		{
			if (_thread.IsAlive)
			{
				try { Framework.BeginInvoke((Action) Framework.ShutdownFramework); }
				catch (InvalidOperationException) { }
				_thread.Join(20000);
			}
		}
	}
}
