/*
 * Checks that every licence query reports no licence and that the licensing dialog returns
 * LicenseStatus.Failure when the licence library refuses.
 */
using Xunit;

namespace NationalInstruments.VeriStand.Internal.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void LicenceCheck_RefusedByTheLicenceLibrary()
        {
            Assert.False(LicenseVerifier.HasBasicLicense());
            Assert.False(LicenseUtilities.HaveLicense(LicenseType.VeriStandCore));
            Assert.False(LicenseUtilities.HaveLicense(LicenseType.VeriStandSystemExplorer));
        }

        [Fact]
        public void LicenseDialog_Fails()
        {
            Assert.Equal(LicenseStatus.Failure, LicenseUtilities.LicenseDialog());
        }
    }
}
