/*
 * Serializes objects of type T to XML files and reads them back, upgrading older files first.
 * DeserializeFrom passes the file to XMLUtilities.MutateXMLToCurrentVersion, which applies every
 * XSL transform newer than the file's version tag, then validates the resulting stream against a
 * schema while deserializing it. One static XmlSerializer per T is shared by all instances and
 * locked around each use. Schema references given as pack URIs are read from application resources
 * through the nested resolver.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Text;

namespace NationalInstruments.VeriStand.Internal
{
    class XMLSerializerUtils<T> where T : class 
    {
        class PackXmlUrlResolver : XmlUrlResolver
        {
            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
            {
                if (absoluteUri.Scheme == "pack")
                {
                    // Pack URIs name WPF application resources, so they are opened as resource
                    // streams instead of files.
                    return System.Windows.Application.GetResourceStream(absoluteUri).Stream;
                }

                return base.GetEntity(absoluteUri, role, ofObjectToReturn);
            }
        }

        private static XmlSerializer _serializer  = new XmlSerializer(typeof(T));

        static XMLSerializerUtils()
        {
            // Touching PackUriHelper makes sure the pack scheme is registered with UriParser
            // before any pack URI is built or resolved.
            UriParser.IsKnownScheme(System.IO.Packaging.PackUriHelper.UriSchemePack);
        }

        public virtual bool SerializeTo(string filePath, T node, out string error)
        {
            // On success error stays empty; any exception becomes its full text and the method
            // returns false.
            error = string.Empty;
            try
            {
                this.SerializeTo(filePath, node);
            }
            catch (Exception exception)
            {
                error = exception.ToString();
                return false;
            }
            return true;
        }

        public virtual void SerializeTo(string filePath, T node)
        {
            FileInfo info = new FileInfo(filePath);
            // FileMode.Create overwrites an existing file from the start.
            FileStream stream = info.Open(FileMode.Create, FileAccess.Write);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            settings.NewLineChars = "\n";
            settings.Indent = true;
            settings.IndentChars = "\t";
            // CloseOutput lets disposing the writer also close the file stream.
            settings.CloseOutput = true;
            // With CheckCharacters off, characters invalid in XML are written instead of raising
            // an error.
            settings.CheckCharacters = false;
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // Declares the xsi prefix on the root element.
            namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                // The serializer is static and shared, so calls from several threads are
                // serialized here.
                lock (_serializer)
                {
                    _serializer.Serialize(writer, node, namespaces);
                }
            }
            stream.Close();
            stream.Dispose();
        }

        public bool DeserializeFrom(string filePath, string schemaPath, string versionTag, XMLVersionInfo[] xslMutationVersions,
            string[] xslFiles, out bool mutated, out T result, out string error)
        {
            // This overload always passes createBackup as true, so an upgraded file is written
            // back to disk.
            return DeserializeFrom(filePath, schemaPath, versionTag, xslMutationVersions, xslFiles, out mutated, true,
                out result, out error);
        }

   
        public bool DeserializeFrom(string filePath, string schemaPath, string versionTag, XMLVersionInfo[] xslMutationVersions, 
            string[] xslFiles, out bool mutated, bool createBackup, out T result, out string error)
        {
            result = null;
            error = string.Empty;
            mutated = false;

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.Schemas.XmlResolver = new PackXmlUrlResolver();
                settings.Schemas.Add(null, schemaPath);
                settings.ValidationType = ValidationType.Schema;
                settings.CloseInput = true;
                settings.CheckCharacters = false;

                XMLUtilities xmlUtilities = new XMLUtilities();

                Stream inputStream = null;
                try
                {
                    // With a backup, the file on disk is upgraded in place after its old version
                    // is copied aside, then reopened; otherwise the upgraded content lives only in
                    // memory and the file is left untouched.
                    if (createBackup)
                    {
                        mutated = xmlUtilities.MutateXMLToCurrentVersion(versionTag, filePath, xslMutationVersions, xslFiles);
                        inputStream = new FileInfo(filePath).OpenRead();
                    }
                    else
                    {
                        MemoryStream outMemory = new MemoryStream();
                        inputStream = outMemory;
                        mutated = xmlUtilities.MutateXMLToCurrentVersion(versionTag, filePath, xslMutationVersions, xslFiles, false, outMemory);
                    }

                    using (XmlReader reader = XmlReader.Create(inputStream, settings))
                    {
                        lock (_serializer)
                        {
                            result = _serializer.Deserialize(reader) as T;
                        }
                    }
                }
                finally
                {
                    if (inputStream != null)
                        inputStream.Dispose();
                }

            }
            catch (InvalidOperationException invalidEx)
            {
                // The outer message is generic, so the inner message carrying the detail is
                // appended directly after it.
                error = invalidEx.Message;
                if (invalidEx.InnerException != null)
                    error += invalidEx.InnerException.Message;

                return false;
            }
            catch (Exception ex)
            {
                // Other failures, such as a missing schema, are reported with their full text and
                // stack trace.
                error = ex.ToString();
                return false;
            }
            return true;
        }

    }
}
