using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;


namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Each check loads and unloads the native licence library; HaveLicense caches its result for
    /// the life of the process.
    /// </summary>
    internal sealed class LicenseUtilities
    {
        private static short MajorVersion { get { return (short)ProductVersion.AbbreviatedMajor; } }
        private static short MinorVersion { get { return (short)ProductVersion.Minor; } }

        private static readonly Dictionary<LicenseType, bool> _licenseDictionary =
            new Dictionary<LicenseType, bool>();

        /// <summary>
        /// The static buffer is shared by all calls with no locking, so concurrent HaveLicense
        /// calls can overwrite each other's name.
        /// </summary>
        private static char[] _buffer = new char[31];

        /// <summary>
        /// This property will override the license checks that take place in this class.
        /// </summary>
        internal static bool OverrideLicensing { get; set; }

        /// <summary>
        /// Provides the static VeriStand License dialog box, which is displayed under test.  Allows activation and deactivation.
        /// </summary>
        /// <returns>LicenseStatuses</returns>
        public static LicenseStatus LicenseDialog()
        {
            // Callers signed with a different public key, or unsigned, get Failure before the
            // override is considered.
            if (!CallingAssemblyKeyMatchesExecutingAssembly())
                return LicenseStatus.Failure;

            if (OverrideLicensing)
                return LicenseStatus.ActivatedSuccess;

            IntPtr libHandle = IntPtr.Zero;
            int status = 0;
            bool lmInitialized = false;
            var returnStatus = LicenseStatus.Failure;

            string lc_pwd = "VStand_Core";

            try
            {
                // load the LabVIEW license library
                libHandle = NIVeriStandUtilWrap.LoadLicenseLibrary();

                // initialize the license manager
                lmInitialized = (NIVeriStandUtilWrap.Initialize(out status) == 0);

                Random random = new Random();

                // The random value is sent to the native side, and the reply must equal
                // lfsr(32767, vp) for the result to be accepted.
                int vp = random.Next(int.MaxValue);
                int vpSent;


                var status1 = NIVeriStandUtilWrap.StartLicensingWizard(lc_pwd, MajorVersion, MinorVersion, VersionInformation.Name, out vpSent, vp);
                // A status is accepted only when the native call proves itself through the
                // matching value; otherwise it is Failure.
                returnStatus = ((vpSent == NIVeriStandUtilWrap.lfsr(32767, vp))) ? status1 : LicenseStatus.Failure;
            }
            finally
            {
                // check in the license
                if (returnStatus != LicenseStatus.Failure)
                    NIVeriStandUtilWrap.Checkin(lc_pwd, MajorVersion, MinorVersion);

                // cleanup
                if (lmInitialized)
                    NIVeriStandUtilWrap.Finalize(status);

                // unload the license library
                if (libHandle != IntPtr.Zero)
                    NIVeriStandUtilWrap.UnloadLicenseLibrary(libHandle);
            }

            return returnStatus;
        }

        /// <summary>
        /// Checks for licenses.
        /// </summary>
        /// <param name="license">Some license of the LicenseType form.</param>
        /// <returns>True if you have the license silently, or if the licenses are being overriden.  False otherwise.</returns>
        public static bool HaveLicense(LicenseType license)
        {
            if (!CallingAssemblyKeyMatchesExecutingAssembly())
                return false;

            if (OverrideLicensing)
                return true;

            // Only the first result per licence type is cached, so a later activation is not seen
            // until the process restarts.
            if (!_licenseDictionary.ContainsKey(license))
            {
                // Clearing the buffer stops characters from an earlier, longer name from remaining
                // in the name that is built next.
                for (int i = 0; i < _buffer.Length; i++)    // zero out our static (private) buffer
                    _buffer[i] = (char)0;

                switch (license)
                {
                    case LicenseType.VeriStandCore: InitializeObfuscatedString1(); break;
                    // This case matches the enum's default value, which may equal VeriStandCore;
                    // in that case the first case is the one that runs.
                    case default(LicenseType): InitializeObfuscatedString2(); break;
                }

                _licenseDictionary.Add(license, checkForLicense());
            }

            return _licenseDictionary[license];
        }

        private static bool checkForLicense()
        {
            IntPtr libHandle = IntPtr.Zero;
            int status = 0;
            bool lmInitialized = false;
            bool checkedOut = false;
            bool activated = false;

            try
            {
                // load the LabVIEW license library
                libHandle = NIVeriStandUtilWrap.LoadLicenseLibrary();

                // initialize the license manager
                lmInitialized = (NIVeriStandUtilWrap.Initialize(out status) == 0);

                Random random = new Random();

                int vp = random.Next(int.MaxValue);
                int vpSent;

                /* Checkout the license. */
                int errorOccurred = NIVeriStandUtilWrap.Checkout(new string(_buffer), MajorVersion, MinorVersion, vp, out vpSent);
                checkedOut = true;

                // Both conditions are required: a non-zero return from Checkout together with the
                // matching reply value.
                activated = ((vpSent == NIVeriStandUtilWrap.lfsr(32767, vp))) && (errorOccurred != 0);
            }
            finally
            {
                // check in the license
                if (checkedOut)
                    NIVeriStandUtilWrap.Checkin(new string(_buffer), MajorVersion, MinorVersion);

                // cleanup
                if (lmInitialized)
                    NIVeriStandUtilWrap.Finalize(status);

                // unload the license library
                if (libHandle != IntPtr.Zero)
                    NIVeriStandUtilWrap.UnloadLicenseLibrary(libHandle);
            }

            return activated;
        }

        /// <summary>
        /// Checks whether the calling assembly carries the same public key as this assembly.
        /// </summary>
        internal static bool CallingAssemblyKeyMatchesExecutingAssembly()
        {
            // GetCallingAssembly depends on the direct caller; inlining can change which assembly
            // that is.
            string key1 = BitConverter.ToString(Assembly.GetCallingAssembly().GetName().GetPublicKey());
            string key2 = BitConverter.ToString(Assembly.GetExecutingAssembly().GetName().GetPublicKey()); ;
            return key1 == key2;
        }

        /// <summary>
        /// This method exists to make it difficult to find product IDs in the interface assembly via ILDASM.
        /// </summary>
        /// <param name="keyIn"></param>
        public static string ObfuscateInternalKey(string keyIn)
        {
            // Each character is XORed with 173, so applying the method twice returns the original
            // string.
            char[] chars = keyIn.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                chars[i] ^= (char)173;
            return new string(chars);
        }

        #region methods to initialize the internal buffer (which are full of indirection)

        private static void InitializeObfuscatedString1()
        {
            _buffer[10] = 'e';
            _buffer[5] = 'd';
            _buffer[1] = 'S';
            _buffer[0] = 'V';
            _buffer[6] = '_';
            _buffer[2] = 't';
            _buffer[3] = 'a';
            _buffer[4] = 'n';
            _buffer[7] = 'C';
            _buffer[8] = 'o';
            _buffer[9] = 'r';
        }

        private static void InitializeObfuscatedString2()
        {
            _buffer[4] = 'n';
            _buffer[5] = 'd';
            _buffer[8] = 'p';
            _buffer[9] = 'l';
            _buffer[10] = 'r';
            _buffer[6] = '_';
            _buffer[1] = 'S';
            _buffer[0] = 'V';
            _buffer[3] = 'a';
            _buffer[7] = 'X';
            _buffer[2] = 't';
        }
        #endregion
    }
}
