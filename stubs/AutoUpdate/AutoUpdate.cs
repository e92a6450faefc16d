// Stand-in for AutoUpdate.exe, the product's updater, which the plug-in manager downloads into the
// program folder and starts with -autoUpdateApplicationSpecificationUrl="U1" -waitForShutdown="name"
// -language="..." [-ignoreModuleId="id" ...]. It waits until no process with a waitForShutdown
// name runs any more, downloads U1 into applicationSpecification.xml beside itself and exits. It
// updates no module files.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace AutoUpdate
{
	public class Program
	{
		public static int Main(string[] args)
		{
			string url = null;
			ArrayList waitForShutdown = new ArrayList();
			foreach (string arg in args)
			{
				int index = arg.IndexOf('=');
				if (index < 0)
					continue;
				string key = arg.Substring(0, index).TrimStart('-');
				string value = arg.Substring(index + 1).Trim('"');
				if (key == "autoUpdateApplicationSpecificationUrl")
					url = value;
				else if (key == "waitForShutdown")
					waitForShutdown.Add(value);
			}
			if (url == null)
			{
				Console.Error.WriteLine("AutoUpdate: no -autoUpdateApplicationSpecificationUrl given.");
				return 1;
			}

			foreach (string name in waitForShutdown)
				while (running(name))
					Thread.Sleep(250);

			byte[] specification;
			try
			{
				specification = new WebClient().DownloadData(url);
			}
			catch (WebException e)
			{
				Console.Error.WriteLine("AutoUpdate: " + url + ": " + e.Message);
				return 1;
			}

			string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			File.WriteAllBytes(Path.Combine(folder, "applicationSpecification.xml"), specification);
			return 0;
		}

		/// <summary>
		/// A process of that name, or, as Mono names its programs after itself, one whose command line
		/// runs name.exe.
		/// </summary>
		private static bool running(string name)
		{
			foreach (Process process in Process.GetProcesses())
			{
				try
				{
					if (process.ProcessName == name)
						return true;
					foreach (string arg in File.ReadAllText("/proc/" + process.Id + "/cmdline").Split('\0'))
						if (arg.EndsWith(".exe") && Path.GetFileNameWithoutExtension(arg) == name)
							return true;
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
				catch (InvalidOperationException)
				{
					// The process ended while the list was read.
				}
			}
			return false;
		}
	}
}
