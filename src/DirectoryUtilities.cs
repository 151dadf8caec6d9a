using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using NationalInstruments.VeriStand.Registry;

using Path = System.IO.Path;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// VeriStand-specific Directory API
    /// 
    /// Since this class has to be used quite often, the path names aren't set in stone and need to be
    /// built up from their subvalues. This class here serves as the "central" place where this is done.
    /// </summary>
    public class DirectoryUtilities
    {
        #region Properties

        public static string CommmonDocuments
        {
            get
            {
                // Development machines use a fixed folder instead of asking the shell.
                if (VeriStand.Registry.WindowsRegistry.IsDevMachine)
                    return Directories.DevCommonDocs;
                // Room for 260 UTF-16 characters, the shell's limit with its terminator.
                byte[] buffer = new byte[520];
                GetCommonDocument(buffer);
                // Example: "C:\Users\Public\Documents" gives "C:\Users\Public\Documents\National
                // Instruments\" plus the version folder name.
                return Buffer2String(buffer) + "\\National Instruments\\" + VersionInformation.VersionFolderName;
            }
        }

        private static string DefaultCommonApplicationData
        {
            get
            {
                if (VeriStand.Registry.WindowsRegistry.IsDevMachine)
                    return Directories.DevAppData;

                byte[] buffer = new byte[520];
                GetAppData(buffer);
                return Buffer2String(buffer) + "\\National Instruments\\" + VersionInformation.VersionFolderName;
            }
        }

        private static string _applicationConfigurableDataDirectory;
        /// <summary>
        /// A null or empty value restores the default folder; any other value replaces it.
        /// </summary>
        public static string CommonApplicationData
        {
            get
            {
                if (string.IsNullOrEmpty(_applicationConfigurableDataDirectory))
                    return DefaultCommonApplicationData;
                return _applicationConfigurableDataDirectory;
            }
            // The mappings cache the value on first use, so setting this afterwards does not
            // change SpecialPathMappings.
            set => _applicationConfigurableDataDirectory = value;
        }

        public static string InstallationDirectory => WindowsRegistry.GetInstallationDirectory();

        /// <summary>
        /// Chooses "x64" or "x32" by the running process, not the operating system.
        /// </summary>
        public static string BitnessSpecificInstallationDirectory => Path.Combine(InstallationDirectory, Environment.Is64BitProcess ? "x64" : "x32");

        public static string BinariesDirectory => WindowsRegistry.GetBinariesDirectory();
               
        public static string DataDirectory => WindowsRegistry.GetDataDirectory();

        public static string DAQDeviceDescriptions => PathUtilities.Combine(WindowsRegistry.NationalInstrumentsShared, "VeriStand\\DAQmx\\DescriptionFiles\\1.0");

        public static string ErrorProvidersDirectory
        {
            get
            {
                return PathUtilities.Combine(CommmonDocuments, "Error Providers");
            }
        }
        
        public static string ManifestFilesDirectory
        {
            get
            {
                // Outside development machines there is no manifest folder and the result is
                // empty.
                return VeriStand.Registry.WindowsRegistry.IsDevMachine ? PathUtilities.Combine(Directories.BasePath, "src\\CSharpNet\\ASAM\\Manifest") : string.Empty;
            }
        }
        #endregion
        #region Path conversion methods

        private static Dictionary<SpecialDirectories, string> _specialPathMappings;
        /// <summary>
        /// Built once on first access; each call returns a new copy, so callers may change it
        /// without touching the cache.
        /// </summary>
        public static Dictionary<SpecialDirectories, string> SpecialPathMappings
        {
            get
            {
                if (_specialPathMappings == null)
                {
                    _specialPathMappings = new Dictionary<SpecialDirectories, string>();

                    // Add a directory separator to the end of these paths to make it easier to read as symbollic file paths
                    _specialPathMappings.Add(SpecialDirectories.Documents, CommmonDocuments + Path.DirectorySeparatorChar);
                    _specialPathMappings.Add(SpecialDirectories.AppData, CommonApplicationData + Path.DirectorySeparatorChar);
                    _specialPathMappings.Add(SpecialDirectories.VeriStand, InstallationDirectory + Path.DirectorySeparatorChar);
                }
                // Return a Copy
                return new Dictionary<SpecialDirectories, string>(_specialPathMappings);
            }
        }

        public static string GetPlaceholder(SpecialDirectories specialDirectory)
        {
            if (!SpecialPathMappings.ContainsKey(specialDirectory))
                throw new ArgumentException("Can only return a placeholder for a single special directory");

            // Example: SpecialDirectories.AppData gives "<AppData>:".
            return string.Format("<{0}>:", specialDirectory);
        }

        /// <summary>
        /// Expands "&lt;Name&gt;:" placeholders and relative paths; on failure returns false and
        /// gives back the input path, or null when a relative path has no base folder.
        /// </summary>
        public static bool TryGetFullPath(string path, string currentDirectory, out string fullPath)
        {
            try
            {
                fullPath = path;

                // If the path is already rooted (valid absolute path though maybe not using current path separators)
                // There's nothing else we need to do thus just return.  This will also catch network drive mappings that come with  UNC path name as well.
                try
                {
                    // A rooted path is only normalised; placeholders are not looked at.
                    if (Path.IsPathRooted(fullPath))
                    {
                        fullPath = Path.GetFullPath(fullPath);
                        return true;
                    }
                }
                catch
                {
                    // Test paths are not expected to exist.  PathTooLongException can be generated in this case thus we put it into a try / catch block.
                    // After the path is found to be too long it will search for and replace the special directories such as <VeriStand>:.
                    // In this instance it will end up in the catch block at the bottom of the function.
                }

                // Try getting absolute paths
                // The enum is hardcoded to 4 entries so just loop over it.
                // Start at 1 because that's None and not a special location
                int directoryFlag;
                // Walks the single-bit values 1, 2, 4, ... and stops at the first one the enum
                // does not define.
                for (directoryFlag = 1; Enum.IsDefined(typeof (SpecialDirectories), directoryFlag); directoryFlag <<=1)
                {
                    SpecialDirectories directory = (SpecialDirectories) directoryFlag;
                    string placeholder = GetPlaceholder(directory);
                    // The comparison is case-sensitive and culture-sensitive, so the placeholder
                    // must match exactly.
                    if (fullPath.StartsWith(placeholder))
                    {
                        fullPath = PathUtilities.Combine(SpecialPathMappings[directory], fullPath.Substring(placeholder.Length));
                        break;
                    }
                }
               
                if (!Path.IsPathRooted(fullPath))
                {
                    // A relative path with no base folder cannot be resolved.
                    if (string.IsNullOrEmpty(currentDirectory))
                    {
                        fullPath = null;
                        return false;
                    }
                    else
                        fullPath = PathUtilities.Combine(currentDirectory, fullPath);
                }

                fullPath = Path.GetFullPath(fullPath);

                return true;
            }
            catch
            {
                fullPath = path;
                return false;
            }
        }

        /// <summary>
        /// Turns a full path into "." when it equals currentDirectory, a relative path when inside
        /// it, or "&lt;Name&gt;:\rest" against the special folders allowed by relativeTo; any
        /// failure returns the input.
        /// </summary>
        public static string GetSymbolicPath(string path, string currentDirectory, SpecialDirectories relativeTo)
        {
            try
            {

                if (string.IsNullOrEmpty(path))
                    return string.Empty;

                // Both paths are normalised first so the text comparisons below see the same form.
                path = Path.GetFullPath(path);
                if (!string.IsNullOrEmpty(currentDirectory))
                    currentDirectory = Path.GetFullPath(currentDirectory);

                // If it's the current directory, return '.'
                if (path == currentDirectory)
                    return ".";

                // If it's in the current directory, return a relative path
                if (!String.IsNullOrEmpty(currentDirectory) && path.StartsWith(currentDirectory) &&
                    path[currentDirectory.Length] == Path.DirectorySeparatorChar)
                {
                    return PathUtilities.FindRelativePath(currentDirectory, path);
                }

                // The enum is hardcoded to 4 entries so just loop over it.
                // Start at 1 because that's None and not a special location
                // We also want to use the LONGEST matching path so don't break out of the loop when we find a match!
                SpecialDirectories foundDirectory = SpecialDirectories.None;
                var symbolicPath = path;

                int directoryFlag;
                for (directoryFlag = 1; Enum.IsDefined(typeof(SpecialDirectories), directoryFlag); directoryFlag <<= 1)
                {
                    var directory = (SpecialDirectories) directoryFlag;
                    // Only flags set in relativeTo are tried, so callers can limit which
                    // placeholders appear.
                    if ((directory & relativeTo) == directory)
                    {
                        string dirPath = SpecialPathMappings[directory];
                        
                        if (path == dirPath)
                        {
                            foundDirectory = directory;
                            symbolicPath = string.Empty;
                            break;
                        }
                        else if (path.StartsWith(dirPath))
                        {
                            string relPath = PathUtilities.FindRelativePath(dirPath, path);
                            // The shortest relative path wins, which is the deepest special folder
                            // that contains the path.
                            if (relPath.Length < symbolicPath.Length)
                            {
                                foundDirectory = directory;
                                symbolicPath = relPath;
                            }
                        }
                    }
                }


                if (foundDirectory == SpecialDirectories.None)
                    return path;

                // Example: a file under the AppData folder gives "<AppData>:\sub\file.xml".
                return GetPlaceholder(foundDirectory) + Path.DirectorySeparatorChar + symbolicPath;
            }
            catch
            {
                return path;
            }
        }

        #endregion

        #region Searching Methods

        /// <summary>
        /// fileExtension goes in without its dot, e.g. "xml" becomes "*.xml".
        /// </summary>
        public static List<string> SearchFiles(string startFolder, string fileExtension, bool searchRecursively)
        {
            return SearchFilesByPattern(startFolder, "*." + fileExtension, searchRecursively);
        }

        public static List<string> SearchFilesByPattern(string startFolder, string filePattern, bool searchRecursively)
        {
            List<string> stringList = new List<string>();
            SearchOption searchOption = SearchOption.TopDirectoryOnly;
            if (searchRecursively)
            {
                searchOption = SearchOption.AllDirectories;
            }
            DirectoryInfo directoryInfo = new DirectoryInfo(startFolder);
            // Throws DirectoryNotFoundException when startFolder does not exist.
            FileInfo[] fileInfoArray = directoryInfo.GetFiles(filePattern, searchOption);
            foreach (FileInfo fileInfo in fileInfoArray)
            {
                stringList.Add(fileInfo.FullName);
            }
            return stringList;
        }

        //
        // Method returns a list of sub-directories (recursively) under the specified directory.
        // 
        public static List<string> ListDirectoriesRecursively(string startFolder, List<string> folders)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(startFolder);
            DirectoryInfo[] directoryInfoArray = directoryInfo.GetDirectories("*.*", SearchOption.AllDirectories);
            foreach (DirectoryInfo subFolder in directoryInfoArray)
            {
               folders.Add(subFolder.FullName);
            }
            
            return folders;
        }
        #endregion

        // The following shell32 function retrieves
        // the paths of special folders shared by
        // all users
        [DllImport("shell32.dll")]
        private extern static unsafe int SHGetFolderPathW(int hwnd, int folder, int token, int flag, byte* path);

        /// <summary>
        /// Fills the buffer with the all-users Documents folder as UTF-16 text ended by a zero
        /// character.
        /// </summary>
        private static unsafe void GetCommonDocument(byte[] buffer)
        {
            fixed (byte* pBuffer = buffer)
            {
                // 0x00002e is the constant for CSIDL_COMMON_DOCUMENTS
                SHGetFolderPathW(0, 0x00002e, 0, 0, pBuffer);
            }
        }

        private static unsafe void GetAppData(byte[] buffer)
        {
            fixed (byte* pBuffer = buffer)
            {
                // 0x000023 is the constant for CSIDL_COMMON_APPDATA
                SHGetFolderPathW(0, 0x00023, 0, 0, pBuffer);
            }
        }

        /// <summary>
        /// Reads UTF-16 bytes up to the first zero character, e.g. 'C', 0, ':', 0, 0, 0 gives "C:".
        /// </summary>
        private static string Buffer2String(byte[] buffer)
        {
            int i;
            for (i = 0; i < buffer.Length; i += 2)
            {
                // A pair of zero bytes at an even offset is the terminator, so the check stays
                // aligned to whole characters.
                if (buffer[i] == buffer[i + 1] && buffer[i + 1] == 0)
                    break;
            }
            
            byte[] temp = new byte[i];
            Array.Copy(buffer, temp, i);

            UnicodeEncoding encoding = new UnicodeEncoding();
            return encoding.GetString(temp);
        }
    }
}
