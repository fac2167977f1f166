/*
 * Hosts the content service as a Windows service. OnStart creates the storage roots, registers the
 * log listeners, builds the service over a SQLite database and starts the web server; OnStop stops
 * the server.
 */
namespace ContentService.WindowsService
{
	using System;
	using System.ServiceProcess;

	using ContentService.Data.Sqlite;
	using ContentService.Logger;
	using ContentService.Service;
	using global::Portable.Logger;
	using ContentService.WebApplication;
	using ContentService.WindowsPlatform;

	/// <summary>
	/// The Windows service: builds the service's parts over the working directory and runs the web
	/// server on http://localhost:60119 until it is stopped.
	/// </summary>
	internal class ObbetroContentService : ServiceBase
	{
		private WebServer _webServer;

		protected override void OnStart(string[] args)
		{
			var pathBuilder = new WindowsPathBuilder();
			var filesStorage = new WindowsFilesStorage();
			// The roots are created before the logs and the database use them. Wait blocks because
			// OnStart is synchronous.
			foreach (var root in pathBuilder.EnumerateRoots())
			{
				filesStorage.EnsurePathExist(root).Wait();
			}

			Log.AddListener(new DebugFileLog(pathBuilder.FormatServiceLogName(), null));
			Log.AddListener(new ApplicationEventLog(EventLog, null));

			var pelmeMex = new PelmeMex(pathBuilder, filesStorage, new SqliteDatabase(pathBuilder));
			_webServer = new WebServer(pelmeMex, new Uri("http://localhost:60119"));
			_webServer.Start();
			// Throwing from OnStart makes the service fail to start instead of running without a
			// web server.
			if (_webServer.GetStartupState() != WebServer.StartState.Success)
			{
				throw new InvalidOperationException("web server failed to start");
			}
		}

		protected override void OnStop()
		{
			_webServer.Stop();
		}
	}
}
