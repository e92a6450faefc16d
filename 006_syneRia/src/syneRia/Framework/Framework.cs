/*
 * Hosts plug-in modules from a hidden, borderless window that runs the application loop. Main
 * parses the arguments and runs the form, and the constructor may open a trace file. On Load, the
 * form scans the Modules folder, creates one module class per DLL and initializes the system-class
 * ones. Modules ask for each other by interface name through RequestImplementingModule. Those
 * requests stay in _moduleRequests, so requesters hear whenever a matching module is loaded or
 * unloaded. Closing the form raises ShuttingDownFramework and then shuts down every loaded module.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.IO;
using System.Diagnostics;

using syneRia.Framework.Interfaces;
using syneRia.Framework.Enums;

using Calnerix.Application;

namespace syneRia.Framework
{
	public class Framework : System.Windows.Forms.Form, IFramework, IFrameworkEnvironment, IFrameworkCommunication, IFrameworkManagement
	{
		private System.EventHandler _shuttingDownFramework;

		private ApplicationContext	_applicationContext;
		/// <summary>
		/// Maps each requesting module to an ArrayList of interface names, which are compared with
		/// the simple Type.Name of a module's interfaces.
		/// </summary>
		private Hashtable			_moduleRequests;
		/// <summary>
		/// Every module instance created during the scan, whether loaded or not.
		/// </summary>
		private ArrayList			_availableModules;
		/// <summary>
		/// Initialized modules not yet unloaded; loadModule checks Contains, so an instance appears
		/// at most once.
		/// </summary>
		private ArrayList			_loadedModules;
		
		/// <summary>
		/// Static so Main can close it after Application.Run returns; it stays null unless tracing
		/// was requested.
		/// </summary>
		public static TextWriterTraceListener	TraceTextWriter			= null;
		
		/// <summary>
		/// Extended-style index and flags used in Framework_Load to make the window a tool window
		/// with no taskbar button.
		/// </summary>
		private const int GWL_EXSTYLE = -20;
		private const int WS_EX_TOOLWINDOW = 0x00000080;
		private const int WS_EX_APPWINDOW = 0x00040000;

		[DllImport("user32", EntryPoint="GetWindowLong", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private static extern int GetWindowLong(System.IntPtr hWnd, int nIndex);

		[DllImport("user32", EntryPoint="SetWindowLong", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		private static extern int SetWindowLong(System.IntPtr hWnd, int nIndex, int dwNewLong);
		
		public event System.EventHandler ShuttingDownFramework
		{ 
			// Synchronized accessors lock the instance while handlers are added or removed.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _shuttingDownFramework += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _shuttingDownFramework -= value; }
		}

		private BroadcastMessageEventHandler	_broadcastMessageReceived;
		private UtilisationLevelAdmin			_utilisationLevelAdmin;

		public event BroadcastMessageEventHandler BroadcastMessageReceived 
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _broadcastMessageReceived += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _broadcastMessageReceived -= value; }
		}
		private BroadcastMessageEventHandler	_broadcastMessage;
		
		public event BroadcastMessageEventHandler BroadcastMessage
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _broadcastMessage += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _broadcastMessage -= value; }
		}
		
		private EventHandler					_systemModulesLoaded;
		public event EventHandler SystemModulesLoaded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _systemModulesLoaded += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _systemModulesLoaded -= value; }
		}
		
		public CmdArgsStore _cmdArgsStore;

		public Framework(Calnerix.Application.CmdArgsStore cmdArgsStore)
		{
			// Store the Command-Line arguments so we can access them later
			_cmdArgsStore = cmdArgsStore;
			// Runs before InitializeComponent so tracing covers everything after it; it relies on
			// _cmdArgsStore being assigned just above.
			cmdArgsStoreSet();

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Each change of the minimum level is rebroadcast as a SetUtilisationLevel message to
			// BroadcastMessageReceived subscribers.
			_utilisationLevelAdmin = new UtilisationLevelAdmin();
			_utilisationLevelAdmin.MinimumUtilisationLevelChanged += new EventHandler(_utilisationLevelAdmin_MinimumUtilisationLevelChanged);

			_moduleRequests = new Hashtable();
			_loadedModules = new ArrayList();
			_availableModules = new ArrayList();
		}
		
		public ApplicationContext ApplicationContext
		{
			get { return _applicationContext; }
			set
			{
				// A null assignment is ignored and the previous context is kept.
				if (value != null)
					_applicationContext = value;
			}
		}
		
		public void RequestUtilisationLevel(IModule module, UtilisationLevels level)
		{
			_utilisationLevelAdmin.RequestUtilisationLevel(module, level);
		}

		/// <summary>
		/// Only the key's presence matters. "-framework_traceEnabled" creates trace.txt in the
		/// current directory, overwriting any existing one.
		/// </summary>
		private void cmdArgsStoreSet()
		{
			if (_cmdArgsStore != null)
			{
				if (_cmdArgsStore.ArgumentExists(Constants.CmdArgTrace))
				{
					Stream traceFile = File.Create(Constants.TraceFileName);
					TraceTextWriter = new TextWriterTraceListener(traceFile);

					Trace.Listeners.Add(TraceTextWriter);
					Trace.WriteLine("Trace to file enabled.", "Framework::cmdArgsStoreSet");
				}
			}
		}

		#region Events
		protected void onBroadcastMessageReceived(BroadcastMessageEventArgs e)
		{
			if (this._broadcastMessageReceived != null)
				this._broadcastMessageReceived(this, e);
		}
		#endregion
		
		private void _utilisationLevelAdmin_MinimumUtilisationLevelChanged(object sender, EventArgs e)
		{
			onBroadcastMessageReceived(new BroadcastMessageEventArgs(MessageConstants.SetUtilisationLevel, _utilisationLevelAdmin.MinimumUtilisationLevel));
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			//
			// Framework
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Framework";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Framework_Closing);
			this.Load += new System.EventHandler(this.Framework_Load);
			this.Closed += new System.EventHandler(this.Framework_Closed);

		}
		#endregion
		
		#region Module Handling
		private void loadModules()
		{
			// Searches only a direct subfolder named Modules under the startup path. DLLs that
			// fail to load are traced and skipped.
			DirectoryInfo appDir = new DirectoryInfo(Application.StartupPath);
			ArrayList assemblies = new ArrayList();
			
			if (appDir.Exists)
			{
				DirectoryInfo[] dirs = appDir.GetDirectories("Modules");
				
				foreach (DirectoryInfo dir in dirs)
				{
					FileInfo[] files = dir.GetFiles("*.dll");
					
					foreach (FileInfo file in files)
					{
						try
						{
							Assembly assembly = Assembly.LoadFrom(file.FullName);
							assemblies.Add(assembly);
						}
						catch (Exception ex)
						{
							Trace.WriteLine(file.FullName + ": " + ex.Message, "Framework::loadModules()");
						}
					}
				}
			}

			// An exception from GetTypes or CreateInstance abandons the rest of that assembly, is
			// traced, and the loop moves on.
			foreach (Assembly assembly in assemblies)
			{
				try
				{
					Type[] types = assembly.GetTypes();

					foreach (Type type in types)
					{
						// Both branches below break, so only the first concrete IModule class in
						// each assembly is used. Non-system modules are only listed as available,
						// and system modules are loaded as well.
						if ((typeof(IModule).IsAssignableFrom(type)) && (type.IsClass) && (!type.IsAbstract))
						{
							IModule module = (IModule) assembly.CreateInstance(type.FullName);

							_availableModules.Add(module);

							if (module.GetModuleClass() != ModuleClass.System)
								break;
							
							loadModule(module);

							break;
						}
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine(assembly.GetName().Name + " exception while loading types: " + ex.Message, "Framework::loadModules()");
				}
			}

			// Raised once after the scan, even if no module was found.
			onSystemModulesLoaded(new EventArgs());
		}

		/// <summary>
		/// Returns false for an already loaded module. After Initialize, each requester whose
		/// stored names match one of the module's interfaces gets IModuleLoaded once per matching
		/// name.
		/// </summary>
		private bool loadModule(IModule module)
		{
			if (! _loadedModules.Contains(module))
			{
				_loadedModules.Add(module);

				module.Initialize(this);

				Trace.WriteLine("Module loaded: " + module.GetModuleName(), "Framework::loadModule(IModule module)");

				Type[] interfaces = module.GetType().GetInterfaces();
				foreach (Type type in interfaces)
				{
					foreach (IModule requestingModule in _moduleRequests.Keys)
					{
						foreach (String requestedType in (ArrayList)_moduleRequests[requestingModule])
						{
							if (requestedType.Equals(type.Name))
							{
								requestingModule.IModuleLoaded(requestedType, module);
							}
						}
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Matches a new request against modules already loaded, so the requester learns of both
		/// earlier and later modules.
		/// </summary>
		private void searchLoadedModules(IModule requestingModule, String interfaceName)
		{
			foreach (IModule loadedModule in _loadedModules)
			{
				Type[] interfaces = loadedModule.GetType().GetInterfaces();

				foreach (Type type in interfaces)
				{
					if (type.Name.Equals(interfaceName))
					{
						requestingModule.IModuleLoaded(interfaceName, loadedModule);
					}
				}
			}
		}

		/// <summary>
		/// Shutdown handlers run before the modules are shut down.
		/// </summary>
		private void Framework_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			onShuttingDownFramework(new EventArgs());
			
			shutdownModules();
		}
		#endregion
		
		#region IFrameworkCommunication Interface
		/// <summary>
		/// A repeated name for the same requester is ignored. A new name is stored for later loads
		/// and matched at once against loaded modules.
		/// </summary>
		public void RequestImplementingModule(IModule requestingModule, string interfaceName)
		{
			bool processRequest = false;
			
			if (_moduleRequests.Contains(requestingModule))
			{
				if (! ((ArrayList)_moduleRequests[requestingModule]).Contains(interfaceName))
				{
					((ArrayList)_moduleRequests[requestingModule]).Add(interfaceName);
					processRequest = true;
				}
			}
			else
			{
				ArrayList requestedInterfaces = new ArrayList();
				requestedInterfaces.Add(interfaceName);
				_moduleRequests.Add(requestingModule, requestedInterfaces);
				processRequest = true;
			}

			if (processRequest)
				searchLoadedModules(requestingModule, interfaceName);
		}
		#endregion

		#region IFrameworkManagement Interface
		public void ShutdownFramework()
		{
			Close();
		}
		#endregion

		#region IFrameworkEnvironment Interface
		public DirectoryInfo GetProgramDirectory()
		{
			// Returns null if the entry assembly's file cannot be found.
			FileInfo executable = new FileInfo(Assembly.GetEntryAssembly().Location);
			if (executable.Exists)
				return executable.Directory;
			else
				return null;
		}

		/// <summary>
		/// Control.Invoke runs the delegate synchronously on the form's UI thread.
		/// </summary>
		public void InvokeOnBaseThread(Delegate method, object[] args)
		{
			Invoke(method, args);
		}

		/// <summary>
		/// Returns null for an unknown key and an empty array for a key given without a value.
		/// </summary>
		public string[] GetStartupArgument(string key)
		{
			return _cmdArgsStore.GetArgumentValues(key);
		}
		#endregion

		public IModule[] GetAvailableModules()
		{
			return (IModule[]) _availableModules.ToArray(typeof(IModule));
		}

		public bool IsModuleLoaded(IModule module)
		{
			return _loadedModules.Contains(module);
		}

		public bool LoadModule(IModule module)
		{
			return loadModule(module);
		}

		/// <summary>
		/// Requesters of the module's interfaces are told before it is removed. Then its own
		/// requests are dropped and Shutdown(false) is called. Returns false if the module was not
		/// loaded.
		/// </summary>
		public bool UnloadModule(IModule module)
		{
			if (_loadedModules.Contains(module))
			{
				Type[] interfaces = module.GetType().GetInterfaces();
				foreach (Type type in interfaces)
				{
					foreach (IModule requestingModule in _moduleRequests.Keys)
					{
						foreach (String requestedType in (ArrayList)_moduleRequests[requestingModule])
						{
							if (requestedType.Equals(type.Name))
							{
								requestingModule.IModuleUnloaded(requestedType, module);
							}
						}
					}
				}
				
				_loadedModules.Remove(module);
				_moduleRequests.Remove(module);

				module.Shutdown(false);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Passes true here, where UnloadModule passes false.
		/// </summary>
		private void shutdownModules()
		{
			foreach (IModule module in _loadedModules)
			{
				module.Shutdown(true);
			}
		}

		protected void onSystemModulesLoaded(EventArgs e)
		{
			if (_systemModulesLoaded != null)
			{
				_systemModulesLoaded(this, e);
			}
		}

		#region OnEvent
		protected void onShuttingDownFramework(EventArgs e)
		{
			if (_shuttingDownFramework != null)
			{
				_shuttingDownFramework(this, new EventArgs());
			}
		}
		#endregion
		
		/// <summary>
		/// Arguments are parsed first because the constructor reads them. The finally block closes
		/// the trace writer even if Run throws.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			CmdArgsStore cmdArgsStore = new CmdArgsStore();

			cmdArgsStore.ParseArguments(args);

			try
			{
				Application.Run(new Framework(cmdArgsStore));
			}
			finally
			{
				if (TraceTextWriter != null)
					TraceTextWriter.Close();
			}
		}

		private void Framework_Load(object sender, System.EventArgs e)
		{
			loadModules();
			// Needs the window handle, so it runs on Load. It adds the tool-window style and
			// clears the app-window style, which keeps the form off the taskbar.
			SetWindowLong(this.Handle, GWL_EXSTYLE, (GetWindowLong(this.Handle, GWL_EXSTYLE) | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW);
		}

		private void Framework_Closed(object sender, System.EventArgs e)
		{
		}
	}
}
