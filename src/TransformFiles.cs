using System.IO;
using System.Xml.Xsl;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Pairs each XSLT stylesheet whose file name is a four-part version with that version;
    /// Versions[k] always describes FilePaths[k].
    /// </summary>
    internal class TransformFiles
    {
        #region Constructor
        public TransformFiles(Assembly assembly, string xsltResourceDir)
        {
            #region Preconditions
            #endregion
            #region Body
            List<string> filePaths = new List<string>();
            List<XMLVersionInfo> versions = new List<XMLVersionInfo>();

            // WPF compiles embedded resources into the "<assembly name>.g.resources" stream, so
            // only files built as resources are found here.
            string streamName = assembly.GetName().Name + ".g.resources";

            using (Stream stream = assembly.GetManifestResourceStream(streamName))
            using (ResourceReader reader = new ResourceReader(stream))
            {
                System.Collections.IDictionaryEnumerator en = reader.GetEnumerator();

                while (en.MoveNext())
                {
                    string file = en.Key.ToString();
                    // Both sides are trimmed, upper-cased and given one separator style, so
                    // "xslt/" and "XSLT" name the same folder.
                    if (NormalizeResourcePath(Path.GetDirectoryName(file)) == NormalizeResourcePath(xsltResourceDir))
                    {
                        // Only names of the form "a.b.c.d.xml" with four decimal parts match; any
                        // other file in the folder is skipped.
                        Match match = Regex.Match(Path.GetFileName(file), _regex);
                        if (match.Success)
                        {
                            // The pack URI lets XslTransformer load the stylesheet through its
                            // pack resolver instead of from disk.
                            string uri = string.Format("pack://application:,,,/{0};component/{1}", assembly.GetName().Name, file);
                            // The version goes in at the same index as its URI, so the two lists
                            // stay parallel as they grow.
                            int i = InsertIntoSortedStringList(filePaths, uri);
                            // uint.Parse throws OverflowException when a part is above 4294967295,
                            // even though the pattern matched.
                            versions.Insert(i, new XMLVersionInfo(
                                    uint.Parse(match.Groups[1].Value),
                                    uint.Parse(match.Groups[2].Value),
                                    uint.Parse(match.Groups[3].Value),
                                    uint.Parse(match.Groups[4].Value)));
                        }
                    }
                }

                // Left unassigned if the stream yields no entries; the arrays are set only after
                // the whole enumeration succeeds.
                Versions = versions.ToArray();
                FilePaths = filePaths.ToArray();
            }
            #endregion
            #region Postconditions
            #endregion
        }
  
        // Inserts 'item' into 'list' with filenames in natural order.
        private static int InsertIntoSortedStringList(List<string> list, string item)
        {
            // Linear insertion keeps the list in natural order of the full URI, so "2.0.0.0.xml"
            // comes before "10.0.0.0.xml", which is version order.
            int i = 0;
            while (i < list.Count && SafeNativeMethods.StrCmpLogicalW(list[i], item) < 0)
                i++;
            list.Insert(i, item);
            return i;
        }

        private static string NormalizeResourcePath(string path)
        {
            // Example: "/Xslt\" becomes "XSLT".
            return path.Trim(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar).ToUpperInvariant().Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Loads stylesheets from a folder tree on disk; a missing folder gives two empty arrays
        /// rather than an exception.
        /// </summary>
        public TransformFiles(string xsltDirectory)
        {
            #region Preconditions
            #endregion
            #region Body
            //Find the xsl files
            DirectoryInfo xsltDir = new DirectoryInfo(xsltDirectory);
            if (xsltDir.Exists)
            {
                //Find the xsl files and sort them according to version.
                FileInfo[] xslFiles = xsltDir.GetFiles("*.xml", SearchOption.AllDirectories);
                // The natural sort puts "2.0.0.0.xml" before "10.0.0.0.xml", which a plain text
                // sort would reverse.
                Array.Sort(xslFiles, new NaturalSortFileInfoComparer());
                List<String> paths = new List<String>();
                List<XMLVersionInfo> versions = new List<XMLVersionInfo>();
                // Only matching files are added, and to both lists at once, so paths and versions
                // keep the same indexes.
                foreach (FileInfo info in xslFiles)
                {
                    Match match = Regex.Match(info.Name, _regex);
                    if (match.Success)
                    {
                        paths.Add(info.FullName);
                        versions.Add(new XMLVersionInfo(
                                uint.Parse(match.Groups[1].Value),
                                uint.Parse(match.Groups[2].Value),
                                uint.Parse(match.Groups[3].Value),
                                uint.Parse(match.Groups[4].Value)));
                    }
                }

                Versions = versions.ToArray();
                FilePaths = paths.ToArray();
            }
            else
            {
                Versions = new XMLVersionInfo[0];
                FilePaths = new string[0];
            }

            #endregion
            #region Postconditions
            #endregion
        }
        #endregion

        #region Fields
        public readonly XMLVersionInfo[] Versions;
        public readonly string[] FilePaths;
        #endregion

        #region Private stuff
        // VeriStand Config file convention is to be dumb and name files
        // suffixing numbers with no regard to padding. For example,
        // "Config_V1.xml" comes before "Config_V10.xml" in a searched
        // list, but "Config_V1.xml"'s version is less than "Config_V10.xml"'s
        // Therefore we need to set a compare to base our sort on the
        // file version info instead.

        private const string _regex = @"^(\d+)\.(\d+)\.(\d+)\.(\d+)\.xml$";
        #endregion
    }
}
