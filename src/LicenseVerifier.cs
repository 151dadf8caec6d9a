namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Statically verifies what licenses the machine has checked out.
    /// </summary>
    public static class LicenseVerifier
    {
        /// <summary>
        /// Verify whether the machine has a license to use basic VeriStand operations.
        /// </summary>
        /// <returns>True if the basic license is checked-out.  False otherwise.</returns>
        public static bool HasBasicLicense()
        {
            // The result comes from the cache, and it is true whenever OverrideLicensing is set.
            return LicenseUtilities.HaveLicense(LicenseType.VeriStandCore);
        }
    }
}
