namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// The four-part version of an XML file or of the stylesheet that upgrades to it; the default
    /// value is 0.0.0.0.
    /// </summary>
    internal struct XMLVersionInfo
    {
        public XMLVersionInfo(uint major, uint minor, uint fix, uint build)
        {
            Major = major;
            Minor = minor;
            Fix = fix;
            Build = build;
        }

        public readonly uint Major;
        public readonly uint Minor;
        public readonly uint Fix;
        public readonly uint Build;

        /// <summary>
        /// Compares Major first, then Minor, Fix and Build.
        /// </summary>
        public static bool operator >(XMLVersionInfo left, XMLVersionInfo right)
        {
            if (left.Major != right.Major)
                return left.Major > right.Major;
            if (left.Minor != right.Minor)
                return left.Minor > right.Minor;
            if (left.Fix != right.Fix)
                return left.Fix > right.Fix;
            return left.Build > right.Build;
        }

        public static bool operator <(XMLVersionInfo left, XMLVersionInfo right)
        {
            return right > left;
        }

        /// <summary>
        /// Example: "2010.0.0.4".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Fix, Build);
        }
    }
}
