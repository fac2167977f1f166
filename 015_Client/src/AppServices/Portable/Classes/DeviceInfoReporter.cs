/*
 * Sends a one-time device description to the statistics service and remembers in key-value storage
 * that it was sent. The constructor loads the saved state. TryReportDeviceInfoAsync returns at
 * once if that state says sent; otherwise it refreshes the provider, copies five of its properties
 * into a report and sends it. Only after the send does it mark the state and persist it. A failure
 * anywhere is logged and leaves the state unsent, so a later call tries again.
 */
using System;
using System.Threading.Tasks;
using Client.AppServices.Portable.Interfaces;
using Client.RestServices.Portable.Interfaces;
using Client.SecurityServices.Portable.Interfaces;
using Client.AppServices.Portable;
using Client.AppServices.Portable.Classes;
using Models.Portable;

namespace Client.AppServices.Portable.Classes
{
    public class DeviceInfoReporter : IDeviceInfoReporter
    {
		private readonly IStatisticsServiceClient _statisticsClient;
		private readonly IDeviceInfoProvider _deviceInfoProvider;
        private readonly IKeyValueStorage _keyValueStorage;
        private readonly IStatisticsLogger _logger;

		private const string DeviceInfoReportStateKey = "DeviceInfoReportStateV2";

		public DeviceInfoReporter(
			IStatisticsServiceClient statisticsClient, 
			IDeviceInfoProvider deviceInfoProvider,
            IStatisticsLogger logger,
            IKeyValueStorage keyValueStorage)
		{
			_statisticsClient = statisticsClient;
			_deviceInfoProvider = deviceInfoProvider;
            _logger = logger;
			_keyValueStorage = keyValueStorage;

			// With nothing stored under the key, a fresh unsent state is used, and it is not
			// written until a send succeeds.
			State = _keyValueStorage.Get<DeviceInfoReportState>(DeviceInfoReportStateKey) ?? new DeviceInfoReportState {IsSent = false};
		}

        public async Task TryReportDeviceInfoAsync()
        {
            if (State.IsSent)
                return;
			try
			{
                _logger.LogError("Try send device info report.");
			    // Refresh comes first so that the properties read below hold current values.
			    _deviceInfoProvider.Refresh();
			    _logger.LogError("Device info collected.");

			    var deviceInfoReport = new DeviceInfoReport
			    {
			                OS = _deviceInfoProvider.OS,
                            DeviceModel = _deviceInfoProvider.DeviceModel,
                            DeviceType = _deviceInfoProvider.DeviceType,
                            OSVersion= _deviceInfoProvider.OSVersion,
                            ProcessorType = _deviceInfoProvider.ProcessorType,
			    };

			    await _statisticsClient.SendDeviceInfoAsync(deviceInfoReport);
                _logger.LogError("Device info report sent.");

				// Set only after the await completes without throwing, so a failed send is retried
				// on the next call.
				State.IsSent = true;
				_keyValueStorage.Set(DeviceInfoReportStateKey, State);
			}
			catch (Exception ex)
			{
                _logger.LogError("Device info report sending failed - an error occurred: {0}.", ex.Message);
			}
        }

        public DeviceInfoReportState State { get; private set; }

    }

	/// <summary>
	/// Persisted under DeviceInfoReportStateKey through IKeyValueStorage.
	/// </summary>
	public class DeviceInfoReportState
	{
		public bool IsSent { get; set; }
	}
}
