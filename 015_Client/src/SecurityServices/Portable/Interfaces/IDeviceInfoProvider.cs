/*
 * Read-only device and platform descriptors that Refresh updates. The device reporter calls
 * Refresh before reading OS, OSVersion, DeviceModel, DeviceType and ProcessorType.
 */
namespace Client.SecurityServices.Portable.Interfaces
{
    public interface IDeviceInfoProvider
    {
        string DeviceId { get; }
        string DeviceName { get; }

        string Platform { get; }
        string OS { get; }
        string OSVersion { get; }
        string DeviceModel { get; }
        string DeviceType { get; }
        string ProcessorType { get; }
        string Vendor { get; }

        void Refresh();
    }
}
