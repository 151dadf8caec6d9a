using System.Collections.Generic;
using System.IO;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Orders files by name in natural order, so "2.0.0.0.xml" comes before "10.0.0.0.xml".
    /// </summary>
    internal class NaturalSortFileInfoComparer : IComparer<FileInfo>
    {
        public int Compare(FileInfo x, FileInfo y)
        {
            return SafeNativeMethods.StrCmpLogicalW(x.Name, y.Name);
        }
    }
}
