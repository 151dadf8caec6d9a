using System.IO;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// The folders a development machine uses in place of the installed ones, all inside the
    /// source tree.
    /// </summary>
    internal static class Directories
    {
        public static string BasePath => VeriStand.Registry.WindowsRegistry.BasePath;

        public static string DevCommonDocs => Path.Combine(BasePath, "Documents");

        public static string DevAppData => Path.Combine(BasePath, "AppData");
    }
}
