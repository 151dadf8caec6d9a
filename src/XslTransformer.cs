using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System;
using System.Collections.Generic;
using System.Windows;

namespace NationalInstruments.VeriStand.Internal
{
    /// <summary>
    /// A class to execute XSLT Transformations on an XML file
    /// </summary>
    internal class XslTransformer
    {
        /// <summary>
        /// Lets stylesheets and their imports be read from WPF "pack:" resources; every other
        /// scheme goes to the default resolver.
        /// </summary>
        class PackXmlUrlResolver : XmlUrlResolver
        {
            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
            {
                if (absoluteUri.Scheme == "pack")
                {
                    // Application.GetResourceStream throws IOException when the resource does not
                    // exist.
                    return Application.GetResourceStream(absoluteUri).Stream;
                }

                return base.GetEntity(absoluteUri, role, ofObjectToReturn);
            }
        }

        #region Constructor
        /// <summary>
        /// Default constructor
        /// </summary>
        public XslTransformer()
        {
            _readerSettings = new XmlReaderSettings();
            _writerSettings = new XmlWriterSettings();
            
            InitReaderSettings();
            InitWriterSettings();
        }
        #endregion

        #region Initialization
        /// <summary>
        /// Sets up our default settings for reading the XML file
        /// </summary>
        private void InitReaderSettings()
        {
            _readerSettings.ValidationType = ValidationType.None;
            // The caller keeps ownership of the streams; closing the reader leaves them open for
            // the next step.
            _readerSettings.CloseInput = false;
            _readerSettings.CheckCharacters = false;
        }
        /// <summary>
        /// Sets up our default settings for writing the XML file
        /// </summary>
        private void InitWriterSettings()
        {
            _writerSettings.Encoding = System.Text.Encoding.UTF8;
            _writerSettings.NewLineChars = "\n";
            _writerSettings.Indent = true;
            _writerSettings.IndentChars = "\t";
            // The output stream must stay open so the caller can rewind it and pass it on as the
            // next input.
            _writerSettings.CloseOutput = false;
            _writerSettings.CheckCharacters = false;
        }
        
        #endregion
        #region Data

        //All constructed XSL transforms are cached statically
        static Dictionary<string, XslCompiledTransform> _xsltDictionary = new Dictionary<string, XslCompiledTransform>();
        
        private XmlReaderSettings _readerSettings;
        private XmlWriterSettings _writerSettings;
        #endregion


        #region Transformation Methods
        /// <summary>
        /// Executes the actual transformation
        /// </summary>
        /// <param name="inStream">A stream related to a file that contains the input XML</param>
        /// <param name="outStream">A stream related to a file that contains the output XML</param>
        /// <param name="xsl_file">A stream related to a file that contains the input XSL</param>
        public void Transform(Stream inStream, Stream outStream, string xsl_file)
        {
            XmlReader inFile = XmlReader.Create(inStream, this._readerSettings);
            XmlWriter outFile = XmlWriter.Create(outStream, this._writerSettings);
            // The lock covers the cache and the transform itself, so concurrent Transform calls
            // run one after another.
            lock (_xsltDictionary)
            {
                // Compiled stylesheets are cached by path for the life of the process; a changed
                // file on disk is not reloaded.
                if (!_xsltDictionary.ContainsKey(xsl_file))
                {
                    // The true argument enables debugging for the compiled stylesheet.
                    XslCompiledTransform xsltTemplate = new XslCompiledTransform(true);
                    xsltTemplate.Load(xsl_file, new XsltSettings(), new PackXmlUrlResolver());
                    _xsltDictionary.Add(xsl_file, xsltTemplate);
                }

                _xsltDictionary[xsl_file].Transform(inFile,outFile);
            }
            // Closing the writer flushes the last buffered output into outStream; reading
            // outStream before this would lose it.
            inFile.Close();
            outFile.Close();
        }
        #endregion

        #region Static Constrcutor
        static XslTransformer()
        {
            // Touching the pack helper registers the "pack" URI scheme, so pack URIs parse before
            // any WPF Application exists.
            UriParser.IsKnownScheme(System.IO.Packaging.PackUriHelper.UriSchemePack);
        }
        #endregion
    }
}
