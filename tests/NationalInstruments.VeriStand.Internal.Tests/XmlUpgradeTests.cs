using System;
using System.IO;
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

        [Fact]
        public void TransformFiles_ListsVersionedStylesheetsInNaturalOrder()
        {
            foreach (string name in new[] { "10.0.0.0.xml", "2.0.0.0.xml", "notes.xml", "3.0.0.0.xsl" })
                File.WriteAllText(Path.Combine(_folder, name), "");
            var files = new TransformFiles(_folder);
            Assert.Equal(new[] { Path.Combine(_folder, "2.0.0.0.xml"), Path.Combine(_folder, "10.0.0.0.xml") }, files.FilePaths);
            Assert.Equal(new[] { "2.0.0.0", "10.0.0.0" }, Array.ConvertAll(files.Versions, v => v.ToString()));
        }
    }
}
