/*
 * Tests DirectoryUtilities folder lookups and symbolic paths against a temp tree. RegistryFixture
 * sets the PUBLIC and ProgramData variables and the HKLM values once for the class, then reads
 * SpecialPathMappings, and Dispose removes both the key tree and the temp folder. The tests share
 * that state, so each test that changes PUBLIC or BasePath puts it back in a finally block.
 */
using System;
using System.IO;
using Xunit;
using Win32Registry = Microsoft.Win32.Registry;

namespace NationalInstruments.VeriStand.Internal.Tests
{
    /// <summary>
    /// Points the registry and the all-users folders at a temp tree for one test class, and
    /// builds SpecialPathMappings there first, as a machine that is not a development machine.
    /// </summary>
    public class RegistryFixture : IDisposable
    {
        /// <summary>
        /// The key ends in 2020 to match VersionInformation.Major, from which WindowsRegistry
        /// builds its VeriStand key; with another number the values set here would not be read.
        /// </summary>
        public const string VeriStandKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\National Instruments\VeriStand\2020";
        /// <summary>
        /// A field initializer runs before the constructor body, so Root exists when the
        /// constructor builds paths under it.
        /// </summary>
        public readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public RegistryFixture()
        {
            // The expected folders in the tests are built from these variables: documents under
            // Root\Public\Documents and application data under Root\ProgramData.
            Environment.SetEnvironmentVariable("PUBLIC", Path.Combine(Root, "Public"));
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(Root, "ProgramData"));
            // InstallDir is stored with a trailing separator, while the tests expect
            // InstallationDirectory without one.
            Win32Registry.SetValue(VeriStandKey, "InstallDir", Path.Combine(Root, "Install") + Path.DirectorySeparatorChar);
            Win32Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\National Instruments", "SharedDir", Path.Combine(Root, "Shared"));
            // The assertion forces the property to be read here, and an empty result fails every
            // test in the class.
            Assert.NotEmpty(DirectoryUtilities.SpecialPathMappings);
        }

        public void Dispose()
        {
            // Deleting the whole National Instruments subtree also removes SharedDir and any
            // BasePath a failed test left behind.
            Win32Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\National Instruments");
            Directory.Delete(Root, true);
        }
    }

    public class DirectoryUtilitiesTests : IClassFixture<RegistryFixture>
    {
        private readonly string _root;
        private readonly string _appData;

        public DirectoryUtilitiesTests(RegistryFixture fixture)
        {
            _root = fixture.Root;
            // The folder name "VeriStand 2020" is VersionInformation.VersionFolderName.
            _appData = Path.Combine(_root, "ProgramData") + @"\National Instruments\VeriStand 2020";
        }

        [Fact]
        public void Folders_OnAnInstalledMachine()
        {
            string documents = Path.Combine(_root, "Public", "Documents") + @"\National Instruments\VeriStand 2020";
            string install = Path.Combine(_root, "Install");
            // No BasePath value exists at this point, so WindowsRegistry reads it as empty and
            // IsDevMachine is false.
            Assert.False(VeriStand.Registry.WindowsRegistry.IsDevMachine);
            Assert.Equal(documents, DirectoryUtilities.CommmonDocuments);
            Assert.Equal(Path.Combine(documents, "Error Providers"), DirectoryUtilities.ErrorProvidersDirectory);
            Assert.Equal(_appData, DirectoryUtilities.CommonApplicationData);
            Assert.Equal(install, DirectoryUtilities.InstallationDirectory);
            Assert.Equal(install, DirectoryUtilities.BinariesDirectory);
            Assert.Equal(install, DirectoryUtilities.DataDirectory);
            // The bitness folder follows the running process: x64 for a 64-bit process, otherwise
            // x32.
            Assert.Equal(Path.Combine(install, Environment.Is64BitProcess ? "x64" : "x32"), DirectoryUtilities.BitnessSpecificInstallationDirectory);
            Assert.Equal(Path.Combine(_root, "Shared"), WindowsRegistry.NationalInstrumentsShared);
            Assert.Equal(Path.Combine(_root, "Shared", @"VeriStand\DAQmx\DescriptionFiles\1.0"), DirectoryUtilities.DAQDeviceDescriptions);
            // On an installed machine the manifest folder is empty; on a development machine it
            // lies under the source tree.
            Assert.Equal("", DirectoryUtilities.ManifestFilesDirectory);

            // Setting CommonApplicationData overrides the computed folder, and setting it to null
            // brings the computed one back.
            DirectoryUtilities.CommonApplicationData = _root;
            Assert.Equal(_root, DirectoryUtilities.CommonApplicationData);
            DirectoryUtilities.CommonApplicationData = null;
            Assert.Equal(_appData, DirectoryUtilities.CommonApplicationData);

            // The shell's longest folder path, 259 characters and a terminator.
            string longPublic = Path.Combine(_root, new string('p', 247 - _root.Length));
            string longDocuments = Path.Combine(longPublic, "Documents");
            Environment.SetEnvironmentVariable("PUBLIC", longPublic);
            try
            {
                // longPublic is _root, one separator and 247 - _root.Length characters, so 248
                // characters; adding "\Documents" gives 258.
                Assert.Equal(258, longDocuments.Length);
                Assert.Equal(longDocuments + @"\National Instruments\VeriStand 2020", DirectoryUtilities.CommmonDocuments);
            }
            finally
            {
                // PUBLIC is reset so that the other tests in the class see the fixture's folder
                // whatever order they run in.
                Environment.SetEnvironmentVariable("PUBLIC", Path.Combine(_root, "Public"));
            }
        }

        [Fact]
        public void Folders_OnADevelopmentMachine()
        {
            string source = Path.Combine(_root, "Source");
            // The trailing separator does not double in Path.Combine, so Documents and AppData
            // land at Source\Documents and Source\AppData.
            Win32Registry.SetValue(RegistryFixture.VeriStandKey, "BasePath", source + Path.DirectorySeparatorChar);
            try
            {
                Assert.True(VeriStand.Registry.WindowsRegistry.IsDevMachine);
                Assert.Equal(Path.Combine(source, "Documents"), DirectoryUtilities.CommmonDocuments);
                Assert.Equal(Path.Combine(source, "AppData"), DirectoryUtilities.CommonApplicationData);
                Assert.Equal(source, DirectoryUtilities.InstallationDirectory);
                Assert.Equal(Path.Combine(source, @"src\CSharpNet\ASAM\Manifest"), DirectoryUtilities.ManifestFilesDirectory);
            }
            finally
            {
                // Only the BasePath value is deleted, so the fixture's InstallDir stays and
                // IsDevMachine is false again for the other tests.
                Win32Registry.LocalMachine.OpenSubKey(@"SOFTWARE\National Instruments\VeriStand\2020", true).DeleteValue("BasePath");
            }
        }

        [Fact]
        public void SymbolicPath_RoundTripThroughSpecialFolders()
        {
            string file = _appData + Path.DirectorySeparatorChar + Path.Combine("sub", "f.xml");
            string symbolic = DirectoryUtilities.GetSymbolicPath(file, null, SpecialDirectories.All);
            // A symbolic path is the placeholder, a colon, then the separator and the part below
            // the folder, e.g. "<AppData>:\sub\f.xml".
            Assert.Equal("<AppData>:" + Path.DirectorySeparatorChar + Path.Combine("sub", "f.xml"), symbolic);
            Assert.True(DirectoryUtilities.TryGetFullPath(symbolic, null, out string fullPath));
            Assert.Equal(file, fullPath);
            // With only Documents allowed, the AppData folder is not replaced and the path comes
            // back unchanged.
            Assert.Equal(file, DirectoryUtilities.GetSymbolicPath(file, null, SpecialDirectories.Documents));

            string binary = Path.Combine(_root, "Install", "bin", "x.dll");
            symbolic = DirectoryUtilities.GetSymbolicPath(binary, null, SpecialDirectories.All);
            Assert.Equal("<VeriStand>:" + Path.DirectorySeparatorChar + Path.Combine("bin", "x.dll"), symbolic);
            Assert.True(DirectoryUtilities.TryGetFullPath(symbolic, null, out fullPath));
            Assert.Equal(binary, fullPath);

            string sibling = Path.Combine(_root, "Install Extra", "x.dll");
            // "Install Extra" begins with the text "Install" but does not lie inside that folder,
            // so the test expects no placeholder.
            Assert.Equal(sibling, DirectoryUtilities.GetSymbolicPath(sibling, null, SpecialDirectories.All));
        }

        [Fact]
        public void SymbolicPath_CurrentFolderAndOtherPaths()
        {
            string current = Path.Combine(_root, "Project");
            string file = Path.Combine(current, "a", "b.xml");
            // The current folder itself maps to "."; paths below it become relative.
            Assert.Equal(".", DirectoryUtilities.GetSymbolicPath(current, current, SpecialDirectories.All));
            Assert.Equal(Path.Combine("a", "b.xml"), DirectoryUtilities.GetSymbolicPath(file, current, SpecialDirectories.All));
            Assert.True(DirectoryUtilities.TryGetFullPath(Path.Combine("a", "b.xml"), current, out string fullPath));
            Assert.Equal(file, fullPath);

            string elsewhere = Path.Combine(_root, "Elsewhere", "x.xml");
            Assert.Equal(elsewhere, DirectoryUtilities.GetSymbolicPath(elsewhere, null, SpecialDirectories.All));
            // A relative path with no current folder cannot be resolved: the call returns false
            // and sets fullPath to null.
            Assert.False(DirectoryUtilities.TryGetFullPath("b.xml", null, out fullPath));
            Assert.Null(fullPath);
            // The test expects ArgumentException for All, although GetSymbolicPath accepts All as
            // a set of folders.
            Assert.Throws<ArgumentException>(() => DirectoryUtilities.GetPlaceholder(SpecialDirectories.All));
        }
    }
}
