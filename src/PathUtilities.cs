using System.IO;

namespace NationalInstruments.VeriStand.Internal
{
    internal static class PathUtilities
    {
        private static readonly char[] _separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        /// <summary>
        /// Joins the two parts; separators at the start of the second part are dropped, so
        /// "\sub\f.xml" is joined below path1 rather than taken as a rooted path.
        /// </summary>
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2.TrimStart(_separators));
        }

        /// <summary>
        /// Returns the part of path below basePath, without a leading separator; path must lie
        /// inside basePath.
        /// </summary>
        public static string FindRelativePath(string basePath, string path)
        {
            return path.Substring(basePath.Length).TrimStart(_separators);
        }
    }
}
