/*
 * Collects URIs from command-line arguments and re-raises system power mode changes as its own
 * event. The constructor subscribes to the static SystemEvents.PowerModeChanged, and each
 * notification passes through OnSystemPowerModeChanged.
 */
using System;
using System.Collections.Generic;

namespace Client.Windows.Common.Services.EnvironmentService
{
	internal class EnvironmentService : IEnvironmentService
	{
		public EnvironmentService()
		{
			StartupUrls = new List<Uri>();

			Microsoft.Win32.SystemEvents.PowerModeChanged += this.SystemEvents_PowerModeChanged;
		}

		public IList<Uri> StartupUrls { get; private set; }

		public event Microsoft.Win32.PowerModeChangedEventHandler SystemPowerModeChanged;

		public void ParseCommandLine(IEnumerable<string> args)
		{
			// Each call replaces the earlier list. An argument that new Uri rejects throws
			// UriFormatException and is skipped, so a bare flag such as -debug is dropped.
			StartupUrls.Clear();
			foreach (var arg in args)
			{
				try
				{
					StartupUrls.Add(new Uri(arg));
				}
				catch (UriFormatException) { }
			}
		}

		protected virtual void OnSystemPowerModeChanged(Microsoft.Win32.PowerModeChangedEventArgs e)
		{
			this.SystemPowerModeChanged?.Invoke(this, e);
		}

		private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
		{
			this.OnSystemPowerModeChanged(e);
		}
	}
}
