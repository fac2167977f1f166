/*
 * Gathers a description of the local Windows machine (a device id, host name, form factor, OS
 * family and release, vendor, model and CPU) and exposes it as read-only strings through
 * IDeviceInfoProvider. Refresh is the only method that fills the fields, so every property returns
 * null until it has run once. Each value comes from the nested MachineInformationManager, which
 * reads Environment.OSVersion, the HKLM registry, WMI classes and the user32 GetSystemMetrics
 * call. The outer class turns the manager's enums into display strings, and it substitutes
 * "Unknown" when a lookup comes back empty or unspecified. An enum value that no switch case
 * covers raises NotSupportedException out of Refresh.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using Pelteno.ContainerManager.V2;
using Client.SecurityServices.Portable.Interfaces;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace Client.Wpf.Helpers
{
    internal class WindowsDeviceInformationProvider:IDeviceInfoProvider
    {
        /// <summary>
        /// Every fallback label is the same "Unknown" text. Keeping one constant per field lets a
        /// single label change without affecting the others.
        /// </summary>
        private const string ManufacturerUnknownName = "Unknown";
        private const string ModelUnknownName = "Unknown";
        private const string ProcessorUnknownName = "Unknown";
        private const string DeviceTypeUnknownName = "Unknown";
        private const string WindowsUnknownName = "Unknown";

        /// <summary>
        /// Backing fields are written only by Refresh. Between calls they hold the last snapshot,
        /// so a hardware or OS change is not seen until Refresh runs again.
        /// </summary>
        private string _deviceManufacturerName;
        private string _deviceModelName;        
        private string _operationSystemName;
        private string _operationSystemVersionName;
        private string _processorName;
        private string _deviceName;
        private string _deviceType;
        private string _deviceId;        

        public string DeviceId
        {
            get { return _deviceId; }
        }

        public string DeviceName
        {
            get { return _deviceName; }
        }

        /// <summary>
        /// Platform and OS return the same field, so both report the OS family, for example
        /// "Windows".
        /// </summary>
        public string Platform
        {
            get { return _operationSystemName; }
        }

        public string OS
        {
            get { return _operationSystemName; }
        }

        public string OSVersion
        {
            get { return _operationSystemVersionName; }
        }

        public string DeviceType
        {
            get { return _deviceType; }
        }

        public string DeviceModel
        {
            get { return _deviceModelName; }
        }

        public string Vendor
        {
            get { return _deviceManufacturerName; }
        }

        public string ProcessorType
        {
            get { return _processorName; }
        }
        
        /// <summary>
        /// Collects every value in one pass. Any failing lookup (a WMI query with no instances, or
        /// an unmapped enum) throws part way through, and the fields assigned before that point
        /// keep their new values while the rest keep their old ones.
        /// </summary>
        public void Refresh()
        {            
            // The id is the Base64 form of the bytes that SkV2Api.GetDeviceInfoBytes returns, so
            // it is only as stable as those bytes.
            _deviceId = Convert.ToBase64String(SkV2Api.GetDeviceInfoBytes());
            _deviceName = GetDeviceName();
            _deviceType = GetDeviceTypeName();
            _operationSystemName = GetOperationSystemName();
            _operationSystemVersionName = GetOperationSystemVersionName();
            _deviceManufacturerName = GetDeviceManufacturerName();
            _deviceModelName = GetDeviceModelName();
            _processorName = GetProcessorName();
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are removed from builds that
        /// do not define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void WriteDeviceInformationToOutput()
        {
        }

        private string GetDeviceName()
        {
            return MachineInformationManager.GetDeviceName();
        }

        /// <summary>
        /// Tries the OEM registry value first and falls back to WMI Win32_ComputerSystem.Model. For
        /// example, if the registry has no Model value but WMI reports "X1", the result is "X1"; if
        /// both are null or empty, the result is "Unknown".
        /// </summary>
        private static string GetDeviceModelName()
        {
            var model = MachineInformationManager.GetDeviceModelOem();
            if (string.IsNullOrEmpty(model))
            {
                model = MachineInformationManager.GetDeviceModel();
            }
            if (string.IsNullOrEmpty(model))
            {
                return ModelUnknownName;
            }
            return model;
        }

        /// <summary>
        /// Uses the same order as the model lookup: first the OEM Manufacturer value from the
        /// registry, then WMI Win32_ComputerSystem.Manufacturer, then the "Unknown" constant.
        /// </summary>
        private static string GetDeviceManufacturerName()
        {
            var manufacturerName = MachineInformationManager.GetDeviceManufacturerOem();
            if (string.IsNullOrEmpty(manufacturerName))
            {
                manufacturerName = MachineInformationManager.GetDeviceManufacturer();
            }
            if (string.IsNullOrEmpty(manufacturerName))
            {
                return ManufacturerUnknownName;
            }
            return manufacturerName;
        }

        /// <summary>
        /// When WMI gives no processor name, the fallback joins the constant and the architecture
        /// label, producing for example "Unknown-x64". An unmapped architecture code still throws
        /// from GetCpuArchitectureName.
        /// </summary>
        private static string GetProcessorName()
        {
            var processorName = MachineInformationManager.GetCpuName();
            if (string.IsNullOrEmpty(processorName))
            {
                var cpuArchitectureName = GetCpuArchitectureName();
                return string.Format("{0}-{1}", ProcessorUnknownName, cpuArchitectureName);
            }
            return processorName;
        }

        /// <summary>
        /// Turns the form factor into a label. Unspecified becomes "Unknown", and only an enum
        /// value outside the declared members reaches the throwing default.
        /// </summary>
        private string GetDeviceTypeName()
        {
            var deviceFormfactorType = MachineInformationManager.GetDeviceFormfactorType();
            switch (deviceFormfactorType)
            {
                case MachineInformationManager.DeviceFormfactorType.Desktop:
                    return "Desktop";
                case MachineInformationManager.DeviceFormfactorType.Tablet:
                    return "Tablet";
                case MachineInformationManager.DeviceFormfactorType.Laptop:
                    return "Laptop";
                case MachineInformationManager.DeviceFormfactorType.Transformer:
                    return "Transformer";
                case MachineInformationManager.DeviceFormfactorType.Unspecified:
                    return DeviceTypeUnknownName;
                default:
                    throw new NotSupportedException(string.Format("{0} does not support device type {1}", typeof(WindowsDeviceInformationProvider).Name, deviceFormfactorType));
            }
        }

        /// <summary>
        /// The architecture arrives as a WMI number parsed into CpuArchitectureType. A code with no
        /// member, such as 4, still parses as a numeric enum value, misses every case and throws
        /// NotSupportedException.
        /// </summary>
        private static string GetCpuArchitectureName()
        {
            var cpuArchitecture = MachineInformationManager.GetCpuArchitectureType();
            switch (cpuArchitecture)
            {
                case MachineInformationManager.CpuArchitectureType.X86:
                    return "x86";
                case MachineInformationManager.CpuArchitectureType.Mips:
                    return "MIPS";
                case MachineInformationManager.CpuArchitectureType.Alpha:
                    return "Alpha";
                case MachineInformationManager.CpuArchitectureType.PowerPc:
                    return "PowerPC";
                case MachineInformationManager.CpuArchitectureType.Arm:
                    return "ARM";
                case MachineInformationManager.CpuArchitectureType.Ia64:
                    return "ia64";
                case MachineInformationManager.CpuArchitectureType.X64:
                    return "x64";
                default:
                    throw new NotSupportedException(string.Format("{0} does not support architecture {1}", typeof(WindowsDeviceInformationProvider).Name, cpuArchitecture));
            }
        }

        /// <summary>
        /// Turns the detected release into the short text carried by OSVersion, for example Win81
        /// becomes "8.1" and WinServer2012R2 becomes "2012 R2". A release that was not recognised
        /// arrives as Unknown and becomes "Unknown" rather than throwing.
        /// </summary>
        private static string GetOperationSystemVersionName()
        {
            var operationSystemType = MachineInformationManager.GetOperationSystemVersionType();
            switch (operationSystemType)
            {
                case MachineInformationManager.WindowsVersionType.Unknown:
                    return WindowsUnknownName;
                case MachineInformationManager.WindowsVersionType.Win2000:
                    return "2000";
                case MachineInformationManager.WindowsVersionType.WinXp:
                    return "XP";
                case MachineInformationManager.WindowsVersionType.WinServer2003:
                    return "2003";
                case MachineInformationManager.WindowsVersionType.WinServer2003R2:
                    return "2003 R2";
                case MachineInformationManager.WindowsVersionType.WinVista:
                    return "Vista";
                case MachineInformationManager.WindowsVersionType.WinServer2008:
                    return "2008";
                case MachineInformationManager.WindowsVersionType.Win7:
                    return "7";
                case MachineInformationManager.WindowsVersionType.WinServer2008R2:
                    return "2008 R2";
                case MachineInformationManager.WindowsVersionType.Win8:
                    return "8";
                case MachineInformationManager.WindowsVersionType.WinServer2012:
                    return "2012";
                case MachineInformationManager.WindowsVersionType.Win81:
                    return "8.1";
                case MachineInformationManager.WindowsVersionType.WinServer2012R2:
                    return "2012 R2";
                case MachineInformationManager.WindowsVersionType.Win10:
                    return "10";
                case MachineInformationManager.WindowsVersionType.WinServer2016:
                    return "2016";
                default:
                    throw new NotSupportedException(string.Format("{0} does not support version of operation system {1}", typeof(WindowsDeviceInformationProvider).Name, operationSystemType));
            }
        }

        /// <summary>
        /// Получить название операционной системы Windows
        /// </summary>
        /// <returns>
        /// Возможные варианты названия:
        /// 1) Windows
        /// 2) Unix
        /// 3) XBox
        /// 4) MacOSX
        /// </returns>
        public static string GetOperationSystemName()
        {
            // Every Windows-style PlatformID (NT, 9x, Win32S and CE) collapses to "Windows". Any
            // PlatformID not listed throws NotSupportedException.
            var operationSystemType = MachineInformationManager.GetOperationSystemType();
            switch (operationSystemType)
            {
                case MachineInformationManager.OperationSystemType.Windows:
                    return "Windows";
                case MachineInformationManager.OperationSystemType.Unix:
                    return "Unix";
                case MachineInformationManager.OperationSystemType.Xbox:
                    return "XBox";
                case MachineInformationManager.OperationSystemType.MacOsx:
                    return "MacOSX";
                default:
                    throw new NotSupportedException(string.Format("{0} does not support type of operation system {1}.", typeof(WindowsDeviceInformationProvider).Name, operationSystemType));
            }
        }

        #region Nested type: MachineInformationManager
        
        /// <summary>
        /// Static helpers that read raw machine facts from Environment, HKLM, WMI and
        /// GetSystemMetrics. WMI-backed members issue a new query on each call and cache nothing.
        /// </summary>
        public class MachineInformationManager
        {
            /// <summary>
            /// The path is opened under Registry.LocalMachine, so it is read from
            /// HKEY_LOCAL_MACHINE.
            /// </summary>
            private const string RegistryPathToOemInformation = @"SOFTWARE\Microsoft\Windows\CurrentVersion\OEMInformation";
            private const string RegistryManufacturerOemInformationKey = "Manufacturer";
            private const string RegistryModelOemInformationKey = "Model";

            /// <summary>
            /// Name is the display string of the CPU, and Architecture is a numeric code that is
            /// parsed into CpuArchitectureType.
            /// </summary>
            private const string WmiProcessorClassName = "Win32_Processor";
            private const string WmiProcessorArchitectureKey = "Architecture";
            private const string WmiProcessorNameKey = "Name";

            private const string WmiComputerSystemClassName = "Win32_ComputerSystem";
            private const string WmiComputerSystemModelKey = "Model";
            private const string WmiComputerSystemManufacturerKey = "Manufacturer";

            private const string WmiOperatingSystemClassName = "Win32_OperatingSystem";
            private const string WmiOperationSystemProductTypeKey = "ProductType";

            private const string WmiSystemEnclosureClassName = "Win32_SystemEnclosure";
            private const string WmiSystemEnclosureChassisTypesKey = "ChassisTypes";
            /// <summary>
            /// Both PC system type names are looked up on Win32_ComputerSystem in GetPcSystemType,
            /// even though they sit with the enclosure constants.
            /// </summary>
            private const string WmiSystemEnclosurePcSystemTypeKey = "PCSystemType";
            private const string WmiSystemEnclosurePcSystemTypeExKey = "PCSystemTypeEx";

            #region Nested type: CpuArchitectureType
            /// <summary>
            /// Member values match the numeric Architecture codes that WMI returns, because
            /// ConvertTo maps them by number through Enum.Parse. Codes 4, 7 and 8 have no member.
            /// </summary>
            public enum CpuArchitectureType
            {
                X86 = 0,
                Mips = 1,
                Alpha = 2,
                PowerPc = 3,
                Arm = 5,
                Ia64 = 6,
                X64 = 9
            }
            #endregion
            #region Nested type: DeviceFormfactorType
            /// <summary>
            /// Unspecified doubles as the "nothing decided yet" state while chassis and PC system
            /// types are being combined in GetDeviceFormfactorType.
            /// </summary>
            public enum DeviceFormfactorType
            {
                Desktop,
                Tablet,
                Laptop,
                Transformer,
                Unspecified
            }
            #endregion
            #region Nested type: OperationSystemType
            public enum OperationSystemType
            {
                Windows,
                Unix,
                Xbox,
                MacOsx
            }
            #endregion
            #region Nested type: Win32Native
            /// <summary>
            /// Holds the P/Invoke to user32 and the numeric enums that mirror WMI and Win32 codes.
            /// Their member values have to match those external numbers exactly.
            /// </summary>
            private static class Win32Native
            {
                /// <summary>
                /// The SystemMetricType argument is marshalled as its underlying int, so each
                /// member value is the metric index that gets passed in.
                /// </summary>
                [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
                public static extern int GetSystemMetrics(SystemMetricType nIndex);

                #region Enums

                /// <summary>
                /// Values follow the numbering of Win32_SystemEnclosure.ChassisTypes. Each array
                /// element is converted to this enum by number in ConvertTo.
                /// </summary>
                public enum ChassisType
                {
                    Other = 1,
                    Unknown = 2,
                    Desktop = 3,
                    LowProfileDesktop = 4,
                    PizzaBox = 5,
                    MiniTower = 6,
                    Tower = 7,
                    Portable = 8,
                    Laptop = 9,
                    Notebook = 10,
                    HandHeld = 11,
                    DockingStation = 12,
                    AllinOne = 13,
                    SubNotebook = 14,
                    SpaceSaving = 15,
                    LunchBox = 16,
                    MainSystemChassis = 17,
                    ExpansionChassis = 18,
                    SubChassis = 19,
                    BusExpansionChassis = 20,
                    PeripheralChassis = 21,
                    StorageChassis = 22,
                    RackMountChassis = 23,
                    SealedCasePc = 24
                }

                /// <summary>
                /// The members run from 0 to 9 with no gaps. Enum.IsDefined in GetPcSystemType
                /// therefore accepts exactly that range, and Maximum takes the value 9 implicitly.
                /// </summary>
                public enum PcSystemType : ushort
                {
                    Unspecified = 0,
                    Desktop = 1,
                    Mobile = 2,
                    Workstation = 3,
                    EnterpriseServer = 4,
                    SohoServer = 5,
                    AppliancePc = 6,
                    PerformanceServer = 7,
                    Slate = 8,
                    // Maximum must be dirty patched in order to convert for wmi value = 8 to enum value = 9.
                    Maximum
                }

                public enum SystemMetricType
                {
                    SmTabletPc = 86,
                    SmServerr2 = 89,
                    SmConvertibleSlateMode = 8195,
                    SmSystemdocked = 8196,
                }
                /// <summary>
                /// These are the numeric values of Win32_OperatingSystem.ProductType. Only value 1
                /// is treated as a client (workstation) edition.
                /// </summary>
                public enum ProductType : uint
                {
                    VerNtWorkstation = 1,
                    VerNtDomainController = 2,
                    VerNtServer = 3
                }
                #endregion
            }
            #endregion
            #region Nested type: WindowsVersionType
            public enum WindowsVersionType
            {
                Unknown,
                Win2000,
                WinXp,
                WinServer2003,
                WinServer2003R2,
                WinVista,
                WinServer2008,
                Win7,
                WinServer2008R2,
                Win8,
                WinServer2012,
                Win81,
                WinServer2012R2,
                Win10,
                WinServer2016
            }
            #endregion
            #region Functions

            /// <summary>
            /// Decides the release from the major and minor version numbers, and splits client from
            /// server editions with the WMI ProductType. Any pair not listed falls through to
            /// Unknown, for example 6.4 or 5.3, because a switch with no matching case simply ends
            /// and the later Major checks also fail.
            /// </summary>
            public static WindowsVersionType GetOperationSystemVersionType()
            {
                var operationSystemVersion = Environment.OSVersion.Version;
                if (operationSystemVersion == null)
                {
                    throw new InvalidOperationException("Environment.OSVersion.Version is null");
                }
                // Major version 4 is rejected with an exception instead of being reported as
                // Unknown.
                if (operationSystemVersion.Major == 4)
                {
                    throw new NotSupportedException(string.Format("{0} does not support operation system following 5 version.", typeof (MachineInformationManager).Name));
                }
                if (operationSystemVersion.Major == 5)
                {
                    switch (operationSystemVersion.Minor)
                    {
                        case 0:
                            return WindowsVersionType.Win2000;
                        case 1:
                            return WindowsVersionType.WinXp;
                        case 2:
                            // A 5.2 kernel that reports a workstation product type on a 64-bit OS
                            // is classed as XP. Any other 5.2 system is classed as Server 2003,
                            // and the R2 metric separates the two server variants.
                            if (IsOsWorkstation() && Environment.Is64BitOperatingSystem)
                            {
                                return WindowsVersionType.WinXp;
                            }
                            // System metric constant: Win 2003 R2: SM_SERVERR2 == 89
                            if (Win32Native.GetSystemMetrics(Win32Native.SystemMetricType.SmServerr2) != 0)
                            {
                                return WindowsVersionType.WinServer2003R2;
                            }
                            return WindowsVersionType.WinServer2003;
                    }
                }
                if (operationSystemVersion.Major == 6)
                {
                    switch (operationSystemVersion.Minor)
                    {
                        case 0:
                            if (IsOsWorkstation())
                            {
                                return WindowsVersionType.WinVista;
                            }
                            return WindowsVersionType.WinServer2008;
                        case 1:
                            // Example: version 6.1 with ProductType 1 gives Win7, while 6.1 with
                            // ProductType 3 gives WinServer2008R2.
                            if (IsOsWorkstation())
                            {
                                return WindowsVersionType.Win7;
                            }
                            return WindowsVersionType.WinServer2008R2;
                        case 2:
                            if (IsOsWorkstation())
                            {
                                return WindowsVersionType.Win8;
                            }
                            return WindowsVersionType.WinServer2012;
                        case 3:
                            if (IsOsWorkstation())
                            {
                                return WindowsVersionType.Win81;
                            }
                            return WindowsVersionType.WinServer2012R2;
                    }
                }
                if (operationSystemVersion.Major == 10)
                {
                    switch (operationSystemVersion.Minor)
                    {
                        // Every 10.0 server build is labelled WinServer2016, because no other
                        // server release is distinguished here.
                        case 0:
                            if (IsOsWorkstation())
                            {
                                return WindowsVersionType.Win10;
                            }
                            return WindowsVersionType.WinServer2016;
                    }
                }
                return WindowsVersionType.Unknown;
            }

            public static OperationSystemType GetOperationSystemType()
            {
                // The PlatformID groups below are matched by value. A PlatformID not listed here
                // ends in the throwing default.
                var platform = Environment.OSVersion.Platform;
                switch (platform)
                {
                    case PlatformID.Win32NT:
                    case PlatformID.Win32Windows:
                    case PlatformID.Win32S:
                    case PlatformID.WinCE:
                        return OperationSystemType.Windows;
                    case PlatformID.Unix:
                        return OperationSystemType.Unix;
                    case PlatformID.Xbox:
                        return OperationSystemType.Xbox;
                    case PlatformID.MacOSX:
                        return OperationSystemType.MacOsx;
                    default:
                        throw new NotSupportedException(string.Format("{0} does not support platform {1}.", typeof (MachineInformationManager).Name, platform));
                    
                }
            }

            /// <summary>
            /// The first chassis code that maps to a known form factor wins, and Desktop returns at
            /// once without asking for the PC system type. Any other result, including Unspecified,
            /// is passed to PcSystemTypeToDeviceFormfactorType, which can still override it.
            /// Example: chassis Notebook gives Laptop, but a PC system type of Desktop then turns
            /// the result into Desktop.
            /// </summary>
            public static DeviceFormfactorType GetDeviceFormfactorType()
            {
                var chassisTypes = SelectFromWmi<Win32Native.ChassisType[]>(WmiSystemEnclosureClassName, WmiSystemEnclosureChassisTypesKey);
                var deviceFormfactorType = DeviceFormfactorType.Unspecified;
                foreach (var chassisType in chassisTypes)
                {
                    deviceFormfactorType = ChassisTypeToDeviceFormfactorType(chassisType);
                    if (deviceFormfactorType != DeviceFormfactorType.Unspecified)
                    {
                        break;
                    }
                }
                if (deviceFormfactorType == DeviceFormfactorType.Desktop)
                {
                    return deviceFormfactorType;
                }
                var pcSystemType = GetPcSystemType();
                return PcSystemTypeToDeviceFormfactorType(pcSystemType, deviceFormfactorType);
            }

            /// <summary>
            /// Returns the DNS host name of the local computer, which is what DeviceName reports.
            /// </summary>
            public static string GetDeviceName()
            {
                return Dns.GetHostName();
            }

            /// <summary>
            /// Returns null when the OEM key or value is absent, which lets callers fall back to
            /// WMI.
            /// </summary>
            public static string GetDeviceManufacturerOem()
            {
                return SelectOemFromRegistry(RegistryPathToOemInformation, RegistryManufacturerOemInformationKey);
            }

            public static string GetDeviceModelOem()
            {
                return SelectOemFromRegistry(RegistryPathToOemInformation, RegistryModelOemInformationKey);
            }

            public static string GetDeviceManufacturer()
            {
                return SelectFromWmi<string>(WmiComputerSystemClassName, WmiComputerSystemManufacturerKey);
            }

            public static string GetDeviceModel()
            {
                return SelectFromWmi<string>(WmiComputerSystemClassName, WmiComputerSystemModelKey);
            }

            /// <summary>
            /// Only the first Win32_Processor instance is read, so on a machine with several
            /// processors the first one's name is used.
            /// </summary>
            public static string GetCpuName()
            {
                return SelectFromWmi<string>(WmiProcessorClassName, WmiProcessorNameKey);
            }

            public static CpuArchitectureType GetCpuArchitectureType()
            {
                return SelectFromWmi<CpuArchitectureType>(WmiProcessorClassName, WmiProcessorArchitectureKey);
            }

            /// <summary>
            /// The PC system type takes priority over the chassis guess. Types not matched below
            /// (such as Mobile, the server types, Unspecified, and Maximum from a legacy value of
            /// 8) defer to the slate-mode metric and then to defaultFormfactorType. Example:
            /// chassis Laptop plus PCSystemType Mobile, when not in slate mode, returns Laptop.
            /// </summary>
            private static DeviceFormfactorType PcSystemTypeToDeviceFormfactorType(Win32Native.PcSystemType pcSystemType, DeviceFormfactorType defaultFormfactorType)
            {
                switch (pcSystemType)
                {
                    case Win32Native.PcSystemType.Desktop:
                    case Win32Native.PcSystemType.AppliancePc:
                    case Win32Native.PcSystemType.Workstation:
                        return DeviceFormfactorType.Desktop;
                    case Win32Native.PcSystemType.Slate:
                        return DeviceFormfactorType.Transformer;
                }
                // Reached only when PCSystemType matched none of Desktop, AppliancePc, Workstation
                // or Slate. The metric reports slate mode by returning 0.
                if (IsConvertibleSlateMode())
                {
                    return DeviceFormfactorType.Transformer;
                }
                if (defaultFormfactorType != DeviceFormfactorType.Unspecified)
                {
                    return defaultFormfactorType;
                }
                return DeviceFormfactorType.Unspecified;
            }

            /// <summary>
            /// On 6.x releases with minor version 3 or higher, the extended PCSystemTypeEx property
            /// is read. Every other version, including 10.0, reads the older PCSystemType. The
            /// value is checked against the enum afterwards, and anything outside 0 to 9 throws
            /// InvalidOperationException.
            /// </summary>
            private static Win32Native.PcSystemType GetPcSystemType()
            {
                Win32Native.PcSystemType pcSystemType;
                var operationSystemVersion = Environment.OSVersion.Version;
                if (operationSystemVersion == null)
                {
                    throw new InvalidOperationException("Environment.OSVersion.Version is null");
                }
                if (operationSystemVersion.Major == 6 && operationSystemVersion.Minor >= 3)
                {
                    pcSystemType = (Win32Native.PcSystemType) SelectFromWmi<int>(WmiComputerSystemClassName, WmiSystemEnclosurePcSystemTypeExKey);
                }
                else
                {
                    var pcSystemTypeInt16 = SelectFromWmi<int>(WmiComputerSystemClassName, WmiSystemEnclosurePcSystemTypeKey);
                    // Example: a legacy reading of 8 becomes Maximum (9), so it is never taken as
                    // Slate. Only an extended reading of 8 maps to Slate and therefore to
                    // Transformer.
                    if (pcSystemTypeInt16 == 8)
                    {
                        pcSystemType = Win32Native.PcSystemType.Maximum;
                    }
                    else
                    {
                        pcSystemType = (Win32Native.PcSystemType) pcSystemTypeInt16;
                    }
                }
                if (!Enum.IsDefined(typeof (Win32Native.PcSystemType), pcSystemType))
                {
                    throw new InvalidOperationException(string.Format("Unknown value {0}.{1} {2}.", WmiComputerSystemClassName, WmiSystemEnclosurePcSystemTypeKey, pcSystemType));
                }
                return pcSystemType;
            }

            /// <summary>
            /// Chassis codes such as Portable, AllinOne or Other map to Unspecified, which makes
            /// the caller's loop move on to the next code in the array.
            /// </summary>
            private static DeviceFormfactorType ChassisTypeToDeviceFormfactorType(Win32Native.ChassisType chassisType)
            {
                DeviceFormfactorType deviceFormfactorType;
                switch (chassisType)
                {
                    case Win32Native.ChassisType.Desktop:
                    case Win32Native.ChassisType.MiniTower:
                    case Win32Native.ChassisType.Tower:
                    case Win32Native.ChassisType.SpaceSaving:
                        deviceFormfactorType = DeviceFormfactorType.Desktop;
                        break;
                    case Win32Native.ChassisType.Laptop:
                    case Win32Native.ChassisType.Notebook:
                    case Win32Native.ChassisType.SubNotebook:
                    case Win32Native.ChassisType.LunchBox:
                        deviceFormfactorType = DeviceFormfactorType.Laptop;
                        break;
                    case Win32Native.ChassisType.HandHeld:
                        deviceFormfactorType = DeviceFormfactorType.Tablet;
                        break;
                    default:
                        deviceFormfactorType = DeviceFormfactorType.Unspecified;
                        break;
                }
                return deviceFormfactorType;
            }

            /// <summary>
            /// Runs a WMI query on each call, so GetOperationSystemVersionType can query once or
            /// twice per lookup. A null ProductType parses to default 0, which counts as not a
            /// workstation.
            /// </summary>
            private static bool IsOsWorkstation()
            {
                var productType = SelectFromWmi<Win32Native.ProductType>(WmiOperatingSystemClassName, WmiOperationSystemProductTypeKey);
                return productType == Win32Native.ProductType.VerNtWorkstation;
            }

            private static bool IsConvertibleSlateMode()
            {
                // system metric constant: SM_CONVERTIBLESLATEMODE == 8195
                return Win32Native.GetSystemMetrics(Win32Native.SystemMetricType.SmConvertibleSlateMode) == 0;
            }

            /// <summary>
            /// The key is opened read-only. A missing key or a missing value both give null. A
            /// value stored with a non-string registry type would make the string cast throw
            /// InvalidCastException.
            /// </summary>
            private static string SelectOemFromRegistry(string path, string name)
            {
                if (path == null)
                {
                    throw new ArgumentNullException("path");
                }
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                using (var key = Registry.LocalMachine.OpenSubKey(path, false))
                {
                    if (key == null)
                    {
                        return null;
                    }
                    return (string) key.GetValue(name);
                }
            }

            /// <summary>
            /// Use this method if OEM value does not exist.
            /// </summary>
            private static T SelectFromWmi<T>(string pathToClass, string fieldName)
            {
                if (pathToClass == null)
                {
                    throw new ArgumentNullException("pathToClass");
                }
                if (fieldName == null)
                {
                    throw new ArgumentNullException("fieldName");
                }
                using (var searcher = new ManagementClass(pathToClass))
                {
                    // The Select is lazy. First runs it while the using block is still open, so
                    // the instances are read before the ManagementClass is disposed.
                    return searcher.GetInstances().OfType<ManagementObject>().Select(o =>
                    {
                        var valueObj = o[fieldName];
                        if (valueObj == null)
                        {
                            return default(T);
                        }
                        return (T) ConvertTo(typeof (T), valueObj);
                    }).First();
                }
            }

            /// <summary>
            /// Converts a raw WMI value into the requested type. Enums are parsed from the value's
            /// string form; for example, an architecture code of 9 becomes "9" and then X64. Arrays
            /// are rebuilt element by element through recursion; for example, chassis codes {10}
            /// become {Notebook}. Everything else goes through Convert.ChangeType, such as a 16-bit
            /// integer widened to int. A null array element raises ArgumentNullException through
            /// the recursive call.
            /// </summary>
            private static object ConvertTo(Type conversionType, object valueObj)
            {
                if (conversionType == null)
                {
                    throw new ArgumentNullException("conversionType");
                }
                if (valueObj == null)
                {
                    throw new ArgumentNullException("valueObj");
                }
                if (conversionType.IsEnum)
                {
                    return Enum.Parse(conversionType, valueObj.ToString());
                }
                if (conversionType.IsArray)
                {
                    var converted = (Array) valueObj;
                    var conversionElementType = conversionType.GetElementType();
                    var arrayObj = Array.CreateInstance(conversionElementType, converted.Length);
                    for (var i = 0; i < converted.Length; i++)
                    {
                        var itemObj = converted.GetValue(i);
                        var itemToFill = ConvertTo(conversionElementType, itemObj);
                        arrayObj.SetValue(itemToFill, i);
                    }
                    return arrayObj;
                }
                return Convert.ChangeType(valueObj, conversionType);
            }

            [Conditional("DEBUG")]
            public static void WriteDeviceInformationToOutput()
            {
            }

            /// <summary>
            /// Debug-only dump of every instance of a WMI class to the console: each property and
            /// system property is printed, and array values are written one element per indented
            /// line.
            /// </summary>
            [Conditional("DEBUG")]
            private static void WriteClassProperties(string path)
            {
                Console.WriteLine("{0}", path);
                using (var searcher = new ManagementClass(path))
                {
                    foreach (var o in searcher.GetInstances().OfType<ManagementObject>())
                    {
                        Console.WriteLine("{0}", o.Path);
                        Console.WriteLine("Properties");
                        foreach (var prop in o.Properties)
                        {
                            Console.WriteLine("{0}\t{1}", prop.Name, prop.Value);
                            if (prop.Value is Array)
                            {
                                foreach (var item in (prop.Value as Array))
                                {
                                    Console.WriteLine("\t\t{0}", item);
                                }
                            }
                        }
                        Console.WriteLine("System Properties");
                        foreach (var prop in o.SystemProperties)
                        {
                            Console.WriteLine("{0}\t{1}", prop.Name, prop.Value);
                            if (prop.Value is Array)
                            {
                                foreach (var item in (prop.Value as Array))
                                {
                                    Console.WriteLine("\t\t{0}", item);
                                }
                            }
                        }
                        Console.WriteLine();
                    }
                }
                Console.WriteLine();
            }
            #endregion
        }

        #endregion
    }
}
