/*
 * Tests small helpers: EnumUtils mapping between enum values and Description texts,
 * FileUtilities.IsValidFileName, MD5Utilities digests of a string and a file, Debugging's
 * redirection to a log file, and a resource string.
 */
using System;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace NationalInstruments.VeriStand.Internal.Tests
{
    public class UtilitiesTests
    {
        public enum Mode
        {
            /// <summary>
            /// The Description text names this value; Triggered has none, so its name is used
            /// instead.
            /// </summary>
            [Description("Free Running")]
            FreeRunning,
            Triggered
        }

        [Fact]
        public void EnumUtils_DescriptionBothWays()
        {
            Assert.Equal("Free Running", EnumUtils.StringValueOf(Mode.FreeRunning));
            Assert.Equal("Triggered", EnumUtils.StringValueOf(Mode.Triggered));
            // The lookup ignores case: "free running" finds FreeRunning.
            Assert.Equal(Mode.FreeRunning, EnumUtils.EnumValueOf("free running", typeof(Mode)));
            Assert.Equal(Mode.Triggered, EnumUtils.EnumValueOf("Triggered", typeof(Mode)));
        }

        [Fact]
        public void EnumUtils_UnknownDescription_ThrowsOrGivesDefault()
        {
            // When a value has a Description, its member name is not accepted; without a default
            // argument the lookup throws a plain Exception.
            Assert.Throws<Exception>(() => EnumUtils.EnumValueOf("FreeRunning", typeof(Mode)));
            // The third argument is returned for text that matches no value.
            Assert.Equal(Mode.Triggered, EnumUtils.EnumValueOf("Gated", typeof(Mode), Mode.Triggered));
        }

        [Fact]
        public void IsValidFileName_RejectsEmptyAndSeparators()
        {
            Assert.True(FileUtilities.IsValidFileName("Engine Demo.nivssdf"));
            Assert.False(FileUtilities.IsValidFileName(""));
            Assert.False(FileUtilities.IsValidFileName("sub" + Path.DirectorySeparatorChar + "a.xml"));
        }

        [Fact]
        public void MD5_OfStringAndFile()
        {
            // The digest is the lowercase hex MD5 of "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Utilities.getMD5ForString("abc"));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MD5Utilities.getMD5ForFile(file));
            File.Delete(file);
            // For a missing file the result is an empty string rather than an exception.
            Assert.Equal("", MD5Utilities.getMD5ForFile(file));
        }

        [Fact]
        public void Debugging_RedirectToFile_WritesPrintedLine()
        {
            // The log names carry the major version, and "_curr" marks the current log.
            string logFile = Path.GetTempPath() + "\\VeriStand_Debug_2020_curr.txt";
            string oldLog = Path.GetTempPath() + "\\VeriStand_Debug_2020.txt";
            Debugging.RedirectToFile = true;
            Debugging.Print2Screen("engine started");

            // A folder in the old log's place stops the current log from being moved aside.
            File.Delete(oldLog);
            Directory.CreateDirectory(oldLog);
            // ThrowsAny accepts IOException or any subtype.
            Assert.ThrowsAny<IOException>(() => Debugging.RedirectToFile = true);
            Directory.Delete(oldLog);
            // The log must still end with "engine started", so this line, printed after the failed
            // redirect, does not reach that file; the tab shows that something comes before each
            // message.
            Debugging.Print2Screen("after the failed open");
            Debugging.RedirectToFile = false;
            Assert.EndsWith("\tengine started", File.ReadAllText(logFile).TrimEnd());
        }

        [Fact]
        public void LocalizedStrings_AreRead()
        {
            Assert.Equal("#NULL!", Properties.Resources.DataArrayNullValue);
        }
    }
}
