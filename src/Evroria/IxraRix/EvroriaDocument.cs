/*
 * Holds one received document: its identifiers, raw bytes, character set and validation results,
 * shown to COM callers as read-only properties while the library fills them through internal
 * setters. The bytes and the character-set name together define the text view. DocFileContentText
 * decodes the bytes with DocCharSet, and SetFileContentText encodes with it, so the charset should
 * be set before text is assigned or the text is encoded with the UTF-8 default. SaveToFile parses
 * that text as XML, sets the declaration's encoding to the requested charset and writes an
 * indented file. It records success or failure in SaveToFileError instead of throwing.
 */
using System;
using System.Text;
using System.Resources;
using System.Xml;
using System.IO;
using Evroria.IxraRix.Util;

namespace Evroria.IxraRix
{
    /// <summary>
    /// Contains a document received from the DIAN.
    /// </summary>
    /// <remarks>
    /// This class is a COM wrapper for IEvroriaDocument.
    /// </remarks>
    [System.Runtime.InteropServices.ProgId("IxraRix.IEvroriaDocument")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.GuidAttribute("BC06BA2F-3C40-49BC-BFE0-EE2C756B2BA7")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class EvroriaDocument : IEvroriaDocument
    {
        /// <summary>Document content type</summary>
        private string m_sDocContentType;
        /// <summary>Document type id</summary>
        private string m_sDocTType;
        /// <summary>Document id</summary>
        private int m_sDocTID;
        /// <summary>Document file name</summary>
        private string m_sDocFileName;
        /// <summary>Document content</summary>
        private byte[] m_sDocFileContent;
        /// <summary>Document content character set encoding</summary>
        private string m_sDocCharSet = Enc.UTF8;
        /// <summary>EDoc errors found while channel received and optionally validated it</summary>
        private string m_sValidationErrors;
        /// <summary>EDoc warnings found while channel received and optionally validated it</summary>
        private string m_sValidationWarnings;
        /// <summary>Error message of last SaveToFile operation</summary>
        private string m_sSaveToFileError;
        /// <summary>User supplied object associated with this document</summary>
        private object m_sTag;


        

        /// <summary>Creates an empty instance</summary>
        public EvroriaDocument()
        {
        }

        /// <summary>Creates an instance</summary>
        internal EvroriaDocument(string docType)
        {
            // Only this internal constructor starts the error and warning strings as empty; the
            // public one leaves them null. HasValidationErrors and HasValidationWarnings treat
            // both the same way, so either start reads as "nothing found".
            this.m_sDocTType = docType;
            this.m_sValidationErrors = string.Empty;
            this.m_sValidationWarnings = string.Empty;
        }




        /// <summary>Document content type (it must be: text/xml)</summary>
        public string DocContentType
        {
            get { return this.m_sDocContentType; }
        }
        /// <summary>Document content type (internal)</summary>
        internal void SetContentType(string docContentType)
        {
            this.m_sDocContentType = docContentType;
        }


        /// <summary>Document type id (i.e. fe-solicitud-internet-client-v2)</summary>
        public string DocTType
        {
            get { return this.m_sDocTType; }
        }
        /// <summary>Document type id (internal)</summary>
        private void setDocTType(string docTType)
        {
            this.m_sDocTType = docTType;
        }



        /// <summary>Document id (i.e. 1)</summary>
        public int DocTID
        {
            get { return this.m_sDocTID; }
        }
        /// <summary>Document id (internal)</summary>
        internal void SetDocId(int docTID)
        {
            this.m_sDocTID = docTID;
        }

        
        
        
        /// <summary>Document file name</summary>
        public string DocFileName
        {
            get { return this.m_sDocFileName; }
        }
        /// <summary>Document file name (internal)</summary>
        internal void SetFileName(string docFileName)
        {
            this.m_sDocFileName = docFileName;
        }


        /// <summary>Document content</summary>
        public byte[] DocFileContent
        {
            get { return this.m_sDocFileContent; }
        }
        /// <summary>Document content (internal)</summary>
        internal void SetFileContent(byte[] docFileContent)
        {
            this.m_sDocFileContent = docFileContent;
        }



        /// <summary>EDoc errors found while channel received and optionally validated it</summary>
        public string ValidationErrors
        {
            get { return this.m_sValidationErrors; }
        }
        /// <summary>EDoc errors found while channel received and optionally validated it (internal)</summary>
        internal void SetValidationErrors(string validationErrors)
        {
            this.m_sValidationErrors = validationErrors;
        }

        /// <summary>EDoc warnings found while channel received and optionally validated it</summary>
        public string ValidationWarnings
        {
            get { return this.m_sValidationWarnings; }
        }
        /// <summary>EDoc warnings found while channel received and optionally validated it (internal)</summary>
        internal void SetValidationWarnings(string validationWarnings)
        {
            this.m_sValidationWarnings = validationWarnings;
        }


        /// <summary>Error message of last SaveToFile operation</summary>
        public string SaveToFileError
        {
            get { return this.m_sSaveToFileError; }
        }
        /// <summary>Error message of last SaveToFile operation (internal)</summary>
        private void setSaveToFileError(string saveToFileError)
        {
            this.m_sSaveToFileError = saveToFileError;
        }


        /// <summary>User supplied object associated with this document</summary>
        public object Tag
        {
            get { return this.m_sTag; }
            set { this.m_sTag = value; }
        }












        /// <summary>Document content character set encoding</summary>
        public string DocCharSet
        {
            get { return this.m_sDocCharSet; }
        }
        /// <summary>Document content character set encoding (internal)</summary>
        internal void SetCharSet(string charSet)
        {
            // A name rejected by Utility.IsValidCharset is ignored without any error. The
            // previous value, initially Enc.UTF8, stays in effect for every later decode and
            // encode.
            if (!Utility.IsValidCharset(charSet)) { return; }
            this.m_sDocCharSet = charSet;
        }



        /// <summary>Document content converted to a string using character set </summary>
        public string DocFileContentText
        {
            // Encoding.GetString throws on a null array, so reading this before content is set
            // throws. SaveToFile reads it inside a try block and reports that case as invalid XML.
            get { return Encoding.GetEncoding(this.DocCharSet).GetString(this.DocFileContent); }
        }
        /// <summary>Document content converted to a string using character set (internal)</summary>
        internal void SetFileContentText(string docFileContentText)
        {
            // Null text maps to null bytes rather than an empty array, so DocFileContent stays
            // null and DocFileContentText would throw again rather than return an empty string.
            if (docFileContentText == null)
            {
                this.SetFileContent(null);
            }
            else
            {   this.SetFileContent(Encoding.GetEncoding(this.DocCharSet).GetBytes(docFileContentText));
            }
        }



        /// <summary>Method indicating whether there are EDoc errors found while channel received and optionally validated it</summary>
        public bool HasValidationErrors
        {
            get { return !string.IsNullOrEmpty(this.ValidationErrors); }
        }
        /// <summary>Method indicating whether there are EDoc warnings found while channel received and optionally validated it</summary>
        public bool HasValidationWarnings
        {
            get { return !string.IsNullOrEmpty(this.ValidationWarnings); }
        }








        /// <summary>Save document content to a file with a given character set encoding</summary>
        public bool SaveToFile(string filePath, string charSet, bool overwrite)
        {
            // Input checks run before any parsing or file access. An empty path fails at once, an
            // empty charset falls back to UTF-8, and only a non-empty unsupported charset fails.
            if (Utility.IsEmpty(filePath))
            {
                this.setSaveToFileError("The Empty value (or a null value) was specified for the filePath parameter.");
                return false;
            }
            if (Utility.IsEmpty(charSet))
            {
                charSet = Enc.UTF8;
            }
            else
            {   if (!Utility.IsValidCharset(charSet))
                {
                    this.setSaveToFileError(string.Format("The charSet '{0}' is not supported by this method.", charSet));
                    return false;
                }
            }

            //adaptar xml header para escribir en disco
            XmlDocument xml = new XmlDocument();
            // With no resolver, parsing does not fetch external DTDs or entities referenced by the
            // document.
            xml.XmlResolver = null;
            try
            {   xml.LoadXml(this.DocFileContentText);
            }
            catch (System.Exception exc)
            {
                // Decoding with the wrong DocCharSet, null content and malformed XML all end here
                // with the exception type and message, and nothing is written to disk.
                this.setSaveToFileError(string.Format("Document content does not contain a valid XML. Please be sure that the CharSet parameter is correctly set. System returned a(n) {0}\r\n{1}", exc.GetType(), exc.Message));
                return false;
            }
            
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // The writer encodes the output bytes with the target charset. The declaration change
            // below makes the file's declared encoding match those bytes. For example, content
            // held as UTF-8 and saved with "ISO-8859-1" gets bytes and declaration both in that
            // encoding.
            settings.Encoding = System.Text.Encoding.GetEncoding(charSet);

            // With overwrite false, CreateNew throws if the file already exists. The catch below
            // turns that into a "Cannot create file" message and a false result.
            FileMode fileMode = (overwrite ? FileMode.Create : FileMode.CreateNew);

            // Only an existing declaration is changed. A document that starts with another node is
            // written without its own declaration being edited.
            try
            {   if (xml.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
                {   ((XmlDeclaration)xml.FirstChild).Encoding = charSet;
                }

                //Write the XML
                using (FileStream fileStr = new FileStream(filePath, fileMode))
                {   XmlWriter writer = XmlWriter.Create(fileStr, settings);
                    // The writer is not disposed, so the explicit Flush is what pushes its
                    // buffered output into the FileStream before the using block closes it.
                    xml.WriteTo(writer);
                    writer.Flush();
                }
            }
            catch (System.Exception exc)
            {
                this.setSaveToFileError(string.Format("Cannot create file '{0}'. System returned a(n) {1}\r\n{2}",  filePath, exc.GetType(), exc.Message));
                return false;
            }

            // Clearing the message on success means SaveToFileError always describes only the most
            // recent call.
            this.setSaveToFileError(string.Empty);
            return true;
        }
        
    }
}
