using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;

using Path = System.IO.Path;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// Utility class that performs XSLT transforms for backwards compatibility.
    /// </summary>
    class XMLUtilities
    {
        #region Initialization
        static XMLUtilities()
        {
            UriParser.IsKnownScheme(System.IO.Packaging.PackUriHelper.UriSchemePack);
        }
        #endregion

        /// <summary>
        /// Attempts to read the version information from the currently open XML document stream
        /// </summary>
        /// <param name="versionTag"> The tag that marks the version information</param>
        /// <param name="filePath">The current XML doc being read from</param>
        /// <returns>The XMLVersionInfo found in the stream. If no version is found, it returns 0.0.0.0</returns>
        public XMLVersionInfo ReadVersionInfo(string versionTag, string filePath)
        {
            XMLVersionInfo versionInfo = default(XMLVersionInfo);

            XmlReaderSettings realSettings = new XmlReaderSettings();
            realSettings.ValidationType = ValidationType.None;

            realSettings.CloseInput = true;

            //Read until we get the version info
            using (XmlReader versionReader = XmlReader.Create(filePath, realSettings))
            {
                while (versionReader.Read())
                {
                    // Matched on local name only, so a namespace prefix on the element does not
                    // matter.
                    if (versionReader.NodeType == XmlNodeType.Element &&
                        versionReader.LocalName == versionTag)
                    {
                        versionInfo = new XMLVersionInfo(uint.Parse(versionReader.GetAttribute("Major")),
                                 uint.Parse(versionReader.GetAttribute("Minor")),
                                 uint.Parse(versionReader.GetAttribute("Fix")),
                                 uint.Parse(versionReader.GetAttribute("Build")));
                        break;
                    }
                }

                versionReader.Close();
            }

            return versionInfo;
        }

        /// <summary>
        /// Upgrades the file on disk and keeps a backup copy.
        /// </summary>
        public bool MutateXMLToCurrentVersion(string versionTag, string xmlFile, XMLVersionInfo[] versions, string[] xslMutationFile)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                return MutateXMLToCurrentVersion(versionTag, xmlFile, versions, xslMutationFile, true, ms);
            }
        }

        /// <summary>
        /// Transforms an XML string into the current version according to the XSL files provided.
        /// </summary>
        /// <param name="xmlFile">The original XML file (which we assume to be a previous version)</param>
        /// <param name="versions">The array of versions for the VS component represented by the file</param>
        /// <param name="xslMutationFile">The index mapping of versions to their files</param>
        /// <returns>
        /// A boolean if transformation was performed on the XML file.
        /// </returns>        
        public bool MutateXMLToCurrentVersion(string versionTag, string xmlFile, XMLVersionInfo[] versions, string[] xslMutationFile, bool createBackup, MemoryStream transformedData)
        {
            // Upgrades xmlFile by applying, in array order, every stylesheet whose version is
            // newer than the file's. Returns true when at least one stylesheet was applied.
            var xmlInfo = new FileInfo(xmlFile);
            if (!xmlInfo.Exists)
                return false;

            System.IO.FileStream fileStream;

            fileStream = xmlInfo.OpenRead();
            
            // The file is opened again here for reading the version, alongside fileStream.
            XMLVersionInfo versionInfo = ReadVersionInfo(versionTag, xmlFile);

            // These version checks reject early pre-release files before any stylesheet runs.
            if (versionInfo.Major == 2010 && versionInfo.Build < 4 && Path.GetExtension(xmlFile) == ".nivssdf")
            {
                fileStream.Dispose();
                throw new FileFormatException("Unable to continue loading the system definition file. The file you are attempting to load was saved in a beta release of NI VeriStand 2010. Please resave the file in a release version of NI VeriStand 2010.");
            }

            if (versionInfo.Major == 3 && Path.GetExtension(xmlFile) == ".nivsproj")
            {
                fileStream.Dispose();
                throw new FileFormatException("Unable to continue loading the project file. The file you are attempting to load was saved in a beta release of NI VeriStand 2010. Please resave the file in a release version of NI VeriStand 2010.");
            }

            // We need to determine which XSL files we're going to use for transformations.
            // First up, we figure out where to start from based on the version info.
            List<String> transforms = new List<String>();
            int i = 0;
            foreach (XMLVersionInfo info in versions)
            {   // If the file is newer in the list, go ahead and transform                
                // versions must be in ascending order, because stylesheets are applied in array
                // order.
                if (info > versionInfo)
                {
                    transforms.Add(xslMutationFile[i]);
                }

                i++;
            }

            // Short circuit! If nothing is in the transforms list, return early
            if (transforms.Count == 0)
            {
                // Even with nothing to apply, the caller's stream gets the original bytes, but its
                // Position is left at 0 only because it started there.
                transformedData.SetLength(xmlInfo.Length);
                // The cast limits files to 2 GB; a single Read is assumed to fill the buffer.
                fileStream.Read(transformedData.GetBuffer(), 0, (int)fileStream.Length);
                fileStream.Close();
                fileStream.Dispose();
                return false;
            }

            if (createBackup)
            {
                StringBuilder vBuilder = new StringBuilder();
                vBuilder.Append(xmlInfo.Directory.FullName);
                vBuilder.Append(@"\Vers");
                vBuilder.Append(versionInfo.ToString());
                vBuilder.Append(xmlInfo.Name);
                xmlInfo.CopyTo(vBuilder.ToString(), true);
            }

            XslTransformer transformer = new XslTransformer();
            MemoryStream xinputStream = null;
            MemoryStream outputStream = null;

            try
            {
                xinputStream = new MemoryStream();
                xinputStream.SetLength(fileStream.Length);
                fileStream.Read(xinputStream.GetBuffer(), 0, (int) fileStream.Length);
                fileStream.Close();
                fileStream.Dispose();

                outputStream = new MemoryStream();

                // Now we apply the transforms to the doc and we get a version identical to a new one
                for (int j = 0; j < transforms.Count; j++)
                {
                    // Each stylesheet reads the previous one's output, so its order matters.
                    Stream currentInput = xinputStream;
                    Stream currentOutput = outputStream;

                    transformer.Transform(currentInput, currentOutput, transforms[j]);

                    // Rewind the current output so that it can be read as an input into the next transform or just straight saved.
                    currentOutput.Position = 0;
                    
                    // Only call the next transform if it exists. If we don't do this, we end up closing the outfile before we can save to it.
                    if (j != transforms.Count - 1)
                    {
                        // Close out the current input.
                        xinputStream.Close();
                        // The closed stream is replaced at once; the finally block then cleans up
                        // only the live ones.
                        xinputStream.Dispose();

                        // Current output is the next input.
                        xinputStream = outputStream;
                        
                        // We create a new stream for the next input.
                        outputStream = new MemoryStream();
                    }
                }

                // Write the changes we've made.
                if (createBackup)
                {
                    // Truncate keeps the file but clears its contents before the upgraded text is
                    // written.
                    var outputFileStream = xmlInfo.Open(FileMode.Truncate, FileAccess.Write);
                    outputStream.WriteTo(outputFileStream);
                    outputFileStream.Close();
                    outputFileStream.Dispose();
                }
                
                // Copies the upgraded text and rewinds it so the caller can read it from the
                // start.
                outputStream.WriteTo(transformedData);
                transformedData.Position = 0;
            }
            finally
            {
                if (xinputStream != null)
                {
                    xinputStream.Close();
                    xinputStream.Dispose();
                }

                if (outputStream != null)
                {
                    outputStream.Close();
                    outputStream.Dispose();
                }
            }

            return true;
        }
    }
}
