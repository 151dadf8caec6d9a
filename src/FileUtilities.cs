/*
 * Accepts a file name only when it is non-empty and contains none of the characters
 * Path.GetInvalidFileNameChars reports.
 */
using System;
using System.IO;

namespace NationalInstruments.VeriStand.Internal
{
    internal static class FileUtilities
    {
        public static bool IsValidFileName(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1))
                return false;
            return true;
        }
    }
}
