using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Calls into the native licence library. Checkout and StartLicensingWizard answer vp with
    /// vpSent, which must equal lfsr(taps, vp) for their result to count.
    /// </summary>
    internal static class NIVeriStandUtilWrap
    {
        private const string _library = "NIVeriStandUtil.dll";

        [DllImport(_library)]
        public static extern IntPtr LoadLicenseLibrary();

        [DllImport(_library)]
        public static extern void UnloadLicenseLibrary(IntPtr libHandle);

        /// <summary>
        /// Returns 0 when the licence manager is initialized.
        /// </summary>
        [DllImport(_library)]
        public static extern int Initialize(out int status);

        [DllImport(_library)]
        public static extern void Finalize(int status);

        [DllImport(_library)]
        public static extern int Checkout(string name, short major, short minor, int vp, out int vpSent);

        [DllImport(_library)]
        public static extern void Checkin(string name, short major, short minor);

        [DllImport(_library)]
        public static extern LicenseStatus StartLicensingWizard(string password, short major, short minor, string productName, out int vpSent, int vp);

        /// <summary>
        /// One step of a Galois linear-feedback shift register with the given taps.
        /// </summary>
        public static int lfsr(int taps, int value)
        {
            return (value >> 1) ^ (-(value & 1) & taps);
        }
    }
}
