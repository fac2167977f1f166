namespace ContentService.WindowsService
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.ServiceProcess;
	using System.Text;
	using System.Threading;

	internal static class Program
	{
		/// <summary>
		///   The main entry point for the application.
		/// </summary>
		private static void Main(string[] args)
		{
			// Main's args hold only this program's own arguments (under mono-service
			// GetCommandLineArgs also holds the host's), and any argument makes this a one-shot
			// cleanup run instead of starting the service.
			if (args.Length > 0)
			{
				// no support abort running for services
				// solution is executing self check command line, and sleep before cleanup
				// self stopping solution
				bool cleanup = false;
				int timeout = -1;
				for(int i = 0; i < args.Length; i++)
				{
					var arg = args[i];
					if(arg == "-cleanup")
					{
						cleanup = true;
						continue;
					}
					if(arg == "-timeout")
					{
						// A "-timeout" with no following number, or one that does not parse, waits
						// 1000 ms. For example, "-timeout 5000" waits five seconds.
						timeout = 1000;
						if(i + 1 < args.Length)
						{
							int number;
							bool result = int.TryParse(args[i + 1], out number);
							if(result)
							{
								timeout = number;
							}
						}
						continue;
					}
				}
				if(timeout > 0 && timeout != -1)
				{
					// The wait gives the process that launched this one time to stop before its
					// data folder is deleted.
					Thread.Sleep(timeout);
				}
				if(cleanup)
				{
					try
					{
						// Failures are only traced. The process returns either way and never
						// starts the service.
						CleanupApplicationData();
					}
					catch(Exception ex)
					{
						Trace.WriteLine(string.Format("Error CleanupApplicationData: {0} Stack trace: {1}",
							ex.Message, ex.StackTrace));
					}
				}
				return;
			}

			var servicesToRun = new ServiceBase[]
				                    {
					                    new ObbetroContentService()
				                    };
			ServiceBase.Run(servicesToRun);
		}

		/// <summary>
		/// Execute this executable with -cleanup flag.
		/// Service will exit after quit.
		/// </summary>
		public static void ExecuteCleanup(int timeout = -1)
		{
			// This relaunches the same executable in cleanup mode. The new process is not awaited,
			// so the caller can exit while it waits.
			var assemblyLocation = Assembly.GetExecutingAssembly().Location;
			var arguments = new StringBuilder();
			arguments.Append("-cleanup");
			// Only a positive timeout is passed on. Otherwise the child gets no "-timeout" and
			// deletes without waiting.
			if(timeout > 0 && timeout != -1)
			{
				arguments.Append(string.Format(" -timeout {0}", timeout));
			}
			var args = arguments.ToString();
			try
			{
				Process.Start(assemblyLocation, args);
			}
			catch(Exception ex)
			{
				Trace.WriteLine(string.Format("ExecuteCleanup: Error process starting: {0} Error {1}",
					Path.GetFileName(assemblyLocation), ex.Message));
			}
		}

		/// <summary>
		/// Cleanup application data folder
		/// </summary>
		private static void CleanupApplicationData()
		{
			var appDataFolder = GetApplicationDataFolder();
			if(string.IsNullOrEmpty(appDataFolder))
			{
				return;
			}
			if(Directory.Exists(appDataFolder) == false)
			{
				return;
			}
			// This is a recursive delete that removes the whole folder tree.
			Directory.Delete(appDataFolder, true);
		}

		/// <summary>
		/// Returns ApplicationData folder
		/// </summary>
		private static string GetApplicationDataFolder()
		{
			var ApplicationData =
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
			if(string.IsNullOrEmpty(ApplicationData))
			{
				throw new Exception("ApplicationData folder not exist");
			}
			return Path.Combine(ApplicationData, "ElectronicEducationalPlatform");
		}
	}
}
