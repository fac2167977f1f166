/*
 * Copies device model, type, operating system, OS version and processor type from a
 * DeviceInfoReport into the VendorUsageLog that DeviceInfoServiceClient sends.
 */
using DalraRex;
using Models.Portable;

namespace ContentService.Statistics
{
    internal static class DeviceInfoReportExtension
    {

        public static VendorUsageLog ToDalraRex(this DeviceInfoReport dir)
        {
            return new VendorUsageLog()
            {
                DeviceModel = dir.DeviceModel,
                DeviceType = dir.DeviceType,
                OS = dir.OS,
                OSVersion = dir.OSVersion,                
                ProcessorType = dir.ProcessorType,
            };
        }
    }
}
