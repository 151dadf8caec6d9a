using System.Globalization;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Names and numbers of the product version this library belongs to.
    /// </summary>
    internal static class VersionInformation
    {
        internal const int Major = 2020;

        public static string MajorString => Major.ToString(CultureInfo.InvariantCulture);

        public static string Name => "VeriStand";

        /// <summary>
        /// Example: "VeriStand 2020".
        /// </summary>
        public static string VersionFolderName => Name + " " + MajorString;
    }

    /// <summary>
    /// The version numbers the licence manager expects, e.g. 20 for 2020.
    /// </summary>
    internal static class ProductVersion
    {
        public static int AbbreviatedMajor => VersionInformation.Major % 100;

        public static int Minor => 0;
    }
}
