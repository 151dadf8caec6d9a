/*
 * Tests INI reading and writing on a temp file, the command-line queries after UpdateCommandLine
 * replaces the arguments, and recursive file search and folder listing on a temp tree.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace NationalInstruments.VeriStand.Internal.Tests
{
    public class WindowsCallsTests
    {
        [Fact]
        public void INI_WriteThenRead()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
            INI.Write("Target", "IPAddress", "localhost", file);
            INI.Write("Target", "Name", "Controller", file);
            Assert.Equal("localhost", INI.Read("Target", "IPAddress", file));
            Assert.Equal("Controller", INI.Read("Target", "Name", file));
            // A missing key or a missing section reads as an empty string.
            Assert.Equal("", INI.Read("Target", "Port", file));
            Assert.Equal("", INI.Read("Host", "Name", file));
            // The last argument caps the length read: 4 gives "Cont".
            Assert.Equal("Cont", INI.Read("Target", "Name", file, 4));
            File.Delete(file);
            // A deleted file also reads as an empty string.
            Assert.Equal("", INI.Read("Target", "Name", file));
        }

        [Fact]
        public void UpdateCommandLine_ReplacesTheArgumentsQueried()
        {
            // The string follows Windows quoting: a quoted program path, a /Key="value" pair, a
            // flag with no value, \" giving a literal quote, four backslashes before a quote
            // halving to two, and "/=x" with an empty key.
            EnvironmentUtilities.UpdateCommandLine(@"""C:\Program Files\app.exe"" /Target=""My Target"" /debug say=\""hi\"" a\\\\""b c"" /=x");
            // The key lookup ignores case and strips the quotes from the value.
            Assert.Equal("My Target", EnvironmentUtilities.GetCommandLineArgumentValueFromKey("target"));
            // A flag without "=" has no value, so the lookup returns null.
            Assert.Null(EnvironmentUtilities.GetCommandLineArgumentValueFromKey("debug"));
            // Values without a key include the program path; "/=x" appears in none of the lists.
            Assert.Equal(new List<string> { @"C:\Program Files\app.exe", @"say=""hi""", @"a\\b c" },
                EnvironmentUtilities.GetCommandLineArgumentValuesWithoutAKey());
            Assert.True(EnvironmentUtilities.IsValidCommandLineArgumentKey("Target"));
            Assert.False(EnvironmentUtilities.IsValidCommandLineArgumentKey(""));
            // Tokens are the keys given without a value, listed without the slash.
            Assert.Equal(new List<string> { "debug" }, EnvironmentUtilities.GetCommandLineArgumentTokens());
        }

        [Fact]
        public void SearchFilesAndListDirectories_OnATree()
        {
            string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string deeper = Directory.CreateDirectory(Path.Combine(root, "sub", "deeper")).FullName;
            File.WriteAllText(Path.Combine(root, "a.xml"), "");
            File.WriteAllText(Path.Combine(deeper, "b.xml"), "");
            File.WriteAllText(Path.Combine(deeper, "c.txt"), "");

            // The extension is given without a dot, and without recursion only the root's own
            // files are found.
            Assert.Equal(new[] { Path.Combine(root, "a.xml") }, DirectoryUtilities.SearchFiles(root, "xml", false));
            List<string> found = DirectoryUtilities.SearchFiles(root, "xml", true);
            // Both lists are sorted because the order they come back in is not relied on.
            found.Sort();
            Assert.Equal(new[] { Path.Combine(root, "a.xml"), Path.Combine(deeper, "b.xml") }, found);
            List<string> folders = DirectoryUtilities.ListDirectoriesRecursively(root, new List<string>());
            folders.Sort();
            // The listing holds every folder below root, but not root itself.
            Assert.Equal(new[] { Path.Combine(root, "sub"), deeper }, folders);
            Directory.Delete(root, true);
        }
    }
}
