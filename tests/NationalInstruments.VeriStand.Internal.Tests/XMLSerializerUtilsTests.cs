/*
 * Tests XMLSerializerUtils<Settings> writing objects to XML and reading them back with validation
 * against an XSD. xUnit makes a new instance for each test, so each test gets its own temp folder
 * and schema, and Dispose deletes the folder. The empty version and stylesheet arrays passed on
 * reading mean files are only validated, never upgraded.
 */
using System;
using System.IO;
using Xunit;

namespace NationalInstruments.VeriStand.Internal.Tests
{
    public class XMLSerializerUtilsTests : IDisposable
    {
        public class Settings
        {
            public string Name;
            public int Rate;
        }

        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly string _schema;
        private readonly XMLSerializerUtils<Settings> _serializer = new XMLSerializerUtils<Settings>();

        public XMLSerializerUtilsTests()
        {
            _schema = Path.Combine(_folder, "Settings.xsd");
            // The schema requires Name then Rate, in that order, inside a Settings element.
            File.WriteAllText(_schema, @"<xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema"">
  <xs:element name=""Settings""><xs:complexType><xs:sequence>
    <xs:element name=""Name"" type=""xs:string""/>
    <xs:element name=""Rate"" type=""xs:int""/>
  </xs:sequence></xs:complexType></xs:element>
</xs:schema>");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// This overload also takes createBackup; the other values match the call in the round-trip
        /// test.
        /// </summary>
        private bool Load(string file, bool createBackup, out Settings result, out string error)
        {
            return _serializer.DeserializeFrom(file, _schema, "Version", new XMLVersionInfo[0], new string[0],
                out bool mutated, createBackup, out result, out error);
        }

        [Fact]
        public void SerializeThenDeserialize_GivesTheObjectBack()
        {
            string file = Path.Combine(_folder, "settings.xml");
            // On success SerializeTo returns true and sets the error to an empty string.
            Assert.True(_serializer.SerializeTo(file, new Settings { Name = "Engine", Rate = 100 }, out string error));
            Assert.Equal("", error);

            Assert.True(_serializer.DeserializeFrom(file, _schema, "Version", new XMLVersionInfo[0], new string[0],
                out bool mutated, out Settings result, out error), error);
            // With no stylesheets nothing is upgraded, so mutated is false.
            Assert.False(mutated);
            Assert.Equal("Engine", result.Name);
            Assert.Equal(100, result.Rate);

            Assert.True(Load(file, false, out result, out error), error);
            Assert.Equal("Engine", result.Name);
        }

        [Fact]
        public void Deserialize_FileBreakingTheSchema_GivesTheValidationError()
        {
            string file = Path.Combine(_folder, "bad.xml");
            // Speed is not in the schema and Rate is missing, so validation fails.
            File.WriteAllText(file, "<Settings><Name>Engine</Name><Speed>1</Speed></Settings>");
            Assert.False(Load(file, false, out Settings result, out string error));
            // On failure the result is null and the error text names the offending element.
            Assert.Null(result);
            Assert.Contains("Speed", error);
        }

        [Fact]
        public void SerializeTo_MissingFolder_GivesFalseAndTheError()
        {
            string file = Path.Combine(_folder, "missing", "settings.xml");
            Assert.False(_serializer.SerializeTo(file, new Settings(), out string error));
            // The error text includes the exception type's name.
            Assert.Contains("DirectoryNotFoundException", error);
        }
    }
}
