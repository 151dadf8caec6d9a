using System.Runtime.InteropServices;
using System.Text;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Use the INI class to explicitly write classes to your INI file.  All non-static methods require the calling assembly have permissions to write to the INI file.
    /// </summary>
    internal static class INI
    {
        #region wrappers for calls
        /// <summary>
        /// Writes a section/key/value to the ini file.  The INI file should exist, if it does not, the write can still succeed but the ini file won't have all the files.
        /// </summary>
        public static void Write(string section, string key, string value, string filePath)
        {
            // The Win32 result is ignored, so a failed write is not reported.
            WritePrivateProfileString(section, key, value, filePath);
        }

        /// <summary>
        /// Read a section/key from the ini file.
        /// </summary>
        public static string Read(string section, string key, string filePath, int size)
        {
            // The buffer has one extra slot for the terminator, so up to size characters can be
            // returned; longer values are truncated.
            StringBuilder retVal = new StringBuilder(size + 1);
            // A missing section or key yields an empty string, because the default passed in is
            // string.Empty.
            GetPrivateProfileString(section, key, string.Empty, retVal, size + 1, filePath);            
            return retVal.ToString();
        }

        /// <summary>
        /// Reads a value from the ini file section with the default size of 255.
        /// </summary>
        public static string Read(string section, string key, string filePath)
        {
            // With the default, values longer than 255 characters are truncated.
            return Read(section, key, filePath, 255);
        }
        #endregion

        #region Interop calls
        /// <summary>
        /// Corresponds to the WritePrivateProfileString call in the windows kernel
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Corresponds to the GetPrivateProfileString for the windows kernel:
        /// http://msdn.microsoft.com/en-us/library/ms724353(v=VS.85).aspx
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath); 
        #endregion
    }    
}
