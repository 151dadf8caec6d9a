using System;
using Microsoft.Win32;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// A class that contains methods for reading registry settings.
    /// </summary>
    public static class WindowsRegistry
    {
        // Summary:
        //      Initiates the retrieval and creation of the installation directory of VeriStand and returns only the information
        //      listed in the registry.
        // Returns:
        //      The root installation directory of VeriStand if the current machine is a development machine; otherwise it
        //      returns the generic VeriStand installation directory as stored in the registry.
        public static string GetInstallationDirectory()
        {
            // Only the trailing separator is removed, so callers can add their own without getting
            // a doubled one.
            char[] trimChars = {System.IO.Path.DirectorySeparatorChar};
            // Development machines resolve to the source tree base path instead of the registry's
            // install folder.
            return VeriStand.Registry.WindowsRegistry.IsDevMachine
                ? Directories.BasePath.TrimEnd(trimChars)
                : VeriStand.Registry.WindowsRegistry.VeriStandInstallDir.TrimEnd(trimChars);
        }

        /// <summary>
        /// Binaries and data share the installation folder here.
        /// </summary>
        public static string GetBinariesDirectory() => GetInstallationDirectory();

        public static string GetDataDirectory() => GetInstallationDirectory();

        public static string NationalInstrumentsShared => VeriStand.Registry.WindowsRegistry.NationalInstrumentsShared;
    }
}
