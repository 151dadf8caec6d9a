/*
 * Tests XML upgrades: TransformFiles gathers stylesheets named by a four-part version, from a
 * folder or from an assembly's resources, and XMLUtilities.MutateXMLToCurrentVersion applies those
 * newer than the file's version tag in version order. Each test has its own temp folder, which
 * Dispose deletes.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace NationalInstruments.VeriStand.Internal.Tests
{
    public class XmlUpgradeTests : IDisposable
    {
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A stylesheet that sets the version's Major and appends suffix to the Value text.
        /// </summary>
        private void WriteStylesheet(string name, int major, string suffix)
        {
            // Stylesheets go in their own xslt folder, so a TransformFiles over it does not see
            // the config files written to the test folder.
            Directory.CreateDirectory(Path.Combine(_folder, "xslt"));
            // The identity template copies everything, and the other two override Version's Major
            // and the Value text; with Value "a" and suffixes "b" then "c", applying both in order
            // gives "abc".
            File.WriteAllText(Path.Combine(_folder, "xslt", name),
                @"<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"">
  <xsl:template match=""@*|node()""><xsl:copy><xsl:apply-templates select=""@*|node()""/></xsl:copy></xsl:template>
  <xsl:template match=""Version/@Major""><xsl:attribute name=""Major"">" + major + @"</xsl:attribute></xsl:template>
  <xsl:template match=""Value""><Value><xsl:value-of select="".""/>" + suffix + @"</Value></xsl:template>
</xsl:stylesheet>");
        }

        private string WriteConfig(string name, string version)
        {
            // The version must have four parts, one for each of Major, Minor, Fix and Build.
            string[] parts = version.Split('.');
            string file = Path.Combine(_folder, name);
            File.WriteAllText(file, string.Format(
                @"<Config><Version Major=""{0}"" Minor=""{1}"" Fix=""{2}"" Build=""{3}""/><Value>a</Value></Config>", parts));
            return file;
        }

        [Fact]
        public void TransformFiles_ListsVersionedStylesheetsInNaturalOrder()
        {
            // notes.xml has no version name and 3.0.0.0.xsl has another extension, so the test
            // expects neither in the list.
            foreach (string name in new[] { "10.0.0.0.xml", "2.0.0.0.xml", "notes.xml", "3.0.0.0.xsl" })
                File.WriteAllText(Path.Combine(_folder, name), "");
            var files = new TransformFiles(_folder);
            Assert.Equal(new[] { Path.Combine(_folder, "2.0.0.0.xml"), Path.Combine(_folder, "10.0.0.0.xml") }, files.FilePaths);
            Assert.Equal(new[] { "2.0.0.0", "10.0.0.0" }, Array.ConvertAll(files.Versions, v => v.ToString()));
        }

        [Fact]
        public void TransformFiles_ListsAssemblyStylesheetsInVersionOrder()
        {
            var assembly = typeof(XmlUpgradeTests).Assembly;
            var files = new TransformFiles(assembly, "xslt");
            string pack = "pack://application:,,,/" + assembly.GetName().Name + ";component/xslt/";
            Assert.Equal(new[] { pack + "2.0.0.0.xml", pack + "10.0.0.0.xml" }, files.FilePaths);
            Assert.Equal(new[] { "2.0.0.0", "10.0.0.0" }, Array.ConvertAll(files.Versions, v => v.ToString()));
        }

        [Fact]
        public void MutateXMLToCurrentVersion_AppliesStylesheetsInVersionOrderWithBackup()
        {
            WriteStylesheet("2.0.0.0.xml", 2, "b");
            WriteStylesheet("10.0.0.0.xml", 10, "c");
            var files = new TransformFiles(Path.Combine(_folder, "xslt"));
            string file = WriteConfig("config.xml", "1.0.0.0");
            string original = File.ReadAllText(file);
            var xml = new XMLUtilities();

            using (var upgraded = new MemoryStream())
            {
                // With these extra arguments the upgraded XML goes to the stream, and the file
                // must keep its original text.
                Assert.True(xml.MutateXMLToCurrentVersion("Version", file, files.Versions, files.FilePaths, false, upgraded));
                Assert.Equal("abc", XDocument.Load(upgraded).Root.Element("Value").Value);
            }
            Assert.Equal(original, File.ReadAllText(file));

            // The short overload rewrites the file in place and keeps a copy of the old text.
            Assert.True(xml.MutateXMLToCurrentVersion("Version", file, files.Versions, files.FilePaths));
            Assert.Equal("abc", XDocument.Load(file).Root.Element("Value").Value);
            Assert.Equal("10.0.0.0", xml.ReadVersionInfo("Version", file).ToString());
            // The copy is named "Vers", the old version and the file name, in the file's own
            // folder.
            string backup = _folder + @"\Vers1.0.0.0config.xml";
            Assert.Equal(original, File.ReadAllText(backup));
            File.Delete(backup);

            Assert.False(xml.MutateXMLToCurrentVersion("Version", file, files.Versions, files.FilePaths));
            Assert.Equal("abc", XDocument.Load(file).Root.Element("Value").Value);
        }

        [Fact]
        public void ReadVersionInfo_WithoutVersionTag_IsZero()
        {
            string file = Path.Combine(_folder, "plain.xml");
            File.WriteAllText(file, "<Config><Value>a</Value></Config>");
            Assert.Equal("0.0.0.0", new XMLUtilities().ReadVersionInfo("Version", file).ToString());
        }

        [Fact]
        public void MutateXMLToCurrentVersion_BetaSystemDefinition_Throws()
        {
            // The test expects FileFormatException for a .nivssdf file at 2010.0.0.3, even with no
            // stylesheets given.
            string file = WriteConfig("engine.nivssdf", "2010.0.0.3");
            Assert.Throws<FileFormatException>(() =>
                new XMLUtilities().MutateXMLToCurrentVersion("Version", file, new XMLVersionInfo[0], new string[0]));
        }
    }
}
