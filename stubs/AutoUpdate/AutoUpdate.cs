// Stand-in for AutoUpdate.exe, the product's updater, which the plug-in manager downloads into the
// program folder and starts with -autoUpdateApplicationSpecificationUrl="U1" -waitForShutdown="name"
// -language="..." [-ignoreModuleId="id" ...]. It fetches U1, waits until no process with a
// waitForShutdown name runs any more, writes U1 as applicationSpecification.xml beside itself and
// exits. It updates no module files.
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

			// Fetched before the wait: the program that started the update may take its server down
			// when it ends.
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

			foreach (string name in waitForShutdown)
				while (Process.GetProcessesByName(name).Length > 0)
					Thread.Sleep(250);

			string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			File.WriteAllBytes(Path.Combine(folder, "applicationSpecification.xml"), specification);
			return 0;
		}
	}
}
