using NationalInstruments.VeriStand.Internal;

namespace NationalInstruments.VeriStand.Registry
{
    /// <summary>
    /// Reads VeriStand's settings from the machine's registry; a missing key or value reads as an
    /// empty string.
    /// </summary>
    public static class WindowsRegistry
    {
        private const string _nationalInstrumentsKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\National Instruments";
        private static string VeriStandKey => _nationalInstrumentsKey + @"\VeriStand\" + VersionInformation.MajorString;

        /// <summary>
        /// A development machine is one whose registry names the source tree in BasePath.
        /// </summary>
        public static bool IsDevMachine => BasePath.Length > 0;

        public static string VeriStandInstallDir => GetValue(VeriStandKey, "InstallDir");

        public static string NationalInstrumentsShared => GetValue(_nationalInstrumentsKey, "SharedDir");

        /// <summary>
        /// The root of the source tree, set only on a development machine.
        /// </summary>
        internal static string BasePath => GetValue(VeriStandKey, "BasePath");

        private static string GetValue(string keyName, string valueName)
        {
            return Microsoft.Win32.Registry.GetValue(keyName, valueName, null) as string ?? string.Empty;
        }
    }
}
