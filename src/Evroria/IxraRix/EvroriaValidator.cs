/*
 * Checks electronic document XML given as a file, a string or bytes; all three paths end in
 * ValidateEDocumentB. Validation can optionally use a schema that is parsed once from an embedded
 * resource into a static field shared by all instances. Each call clears the previous results,
 * then gathers errors and warnings from the reader's validation callback and from its own checks
 * into per-instance lists, which are shown as newline-joined strings. After a successful parse it
 * records the document type found by XPath, rewrites the XML declaration and one other node to
 * UTF-8, and stores the declared charset. The list of allowed document types is read lazily from
 * the schema text and cached statically.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using Evroria.IxraRix.Util;

namespace Evroria.IxraRix
{
    /// <summary>
    /// Allows validation of electronic documents before uploading them to the DIAN.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("IxraRix.IEvroriaValidator")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.GuidAttribute("A94CD43F-FDED-4B36-A45B-426042BBCD20")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed partial class EvroriaValidator : IEvroriaValidator
    {
        /// <summary>It is the schema against which all EDoc are validated</summary>
        private static XmlSchema EDOC_SCHEMA = null;
        /// <summary>Errors found during last validation</summary>
        private List<string> m_sLastValidationErrors = new List<string>();
        /// <summary>Warnings found during last validation</summary>
        private List<string> m_sLastValidationWarnings = new List<string>();
        internal bool hasValidationRun = false;
        /// <summary>Character set found in the document's XML declaration during last validation</summary>
        internal string documentCharSet;
        /// <summary>Document type id found during last validation</summary>
        private string m_sLastValidationEDocType;
        /// <summary>Cache of valid EDoc types, they are extracted only once from the schema</summary>
        private static List<string> ALL_VALID_EDOCTYPES = null;
        
        /// <summary>Initializes a new instance of this class</summary>
        public EvroriaValidator()
        {
            // The schema is parsed on the first construction only, and later instances reuse the
            // static XmlSchema.
            if (EDOC_SCHEMA==null)
            {
                using (StringReader content = new System.IO.StringReader(Properties.Resources.eDocSchema))
                {   EvroriaValidator.EDOC_SCHEMA = XmlSchema.Read(content, null);
                }
            }
        }



        private void setLastValidationEDocType(string lastValidationEDocType)
        {
            this.m_sLastValidationEDocType = lastValidationEDocType;
        }

        /// <summary>EDocType id or fileName found during last validation. (Also available in this instance's LastValidationErrors and LastValidationWarnings, if any.)</summary>
        public string LastValidationEDocType
        {
            get { return this.m_sLastValidationEDocType; }
        }

        /// <summary>Method indicating whether there were warnings found during last validation</summary>
        public bool LastValidationHasWarnings
        {
            get { return this.m_sLastValidationWarnings.Count > 0; }
        }
        /// <summary>Errors found during last validation</summary>
        public string LastValidationErrors
        {
            get { return String.Join(Environment.NewLine, this.m_sLastValidationErrors.ToArray()); }
        }
        /// <summary>Warnings found during last validation</summary>
        public string LastValidationWarnings
        {
            get { return String.Join(Environment.NewLine, this.m_sLastValidationWarnings.ToArray()); }
        }



        /// <summary>Clear validation variables (errors, warnings, doctype)</summary>
        private void LastValidationReset()
        {
            // Resetting at the start of each public validation keeps results from different calls
            // from mixing. The file and string overloads reset and then call ValidateEDocumentB,
            // which resets again; they only add their own errors on paths that return before that
            // call.
            this.m_sLastValidationErrors.Clear();
            this.m_sLastValidationWarnings.Clear();
            this.setLastValidationEDocType(null);
            this.documentCharSet = null;
        }


        /// <summary>Validates the documento found in a file against the EDoc schema</summary>
        public bool ValidateEDocumentFP(string docFilePath, string charSet, bool validateSchema)
        {
            byte[] docContent;

            this.LastValidationReset();

            if (Utility.IsEmpty(docFilePath))
            {
                this.m_sLastValidationErrors.Add("The Empty value (or a null value) was specified for the docFilePath parameter.");
                return false;
            }
            // The existence check gives a clear message for a missing file. Other read failures,
            // such as access denied, are caught below.
            if (!File.Exists(docFilePath))
            {
                this.m_sLastValidationErrors.Add(string.Format("The file '{0}' does not exist.", docFilePath));
                return false;
            }

            try
            {
                docContent = File.ReadAllBytes(docFilePath);
            }
            catch (System.Exception exc)
            {
                this.m_sLastValidationErrors.Add(string.Format("File '{0}' could not be opened. System returned a(n) {1}\r\n{2}", docFilePath, exc.GetType(), exc.Message));
                return false;
            }


            return this.ValidateEDocumentB(docContent,charSet,validateSchema);
        }
        /// <summary>Validates the documento from string against the EDoc schema</summary>
        public bool ValidateEDocumentT(string docText, bool validateSchema)
        {
            this.LastValidationReset();
            
            if (Utility.IsEmpty(docText))
            {
                this.m_sLastValidationErrors.Add("The Empty value (or a null value) was specified for the docText parameter.");
                return false;
            }

            // The text is encoded to UTF-8 and labelled UTF-8, so decoding round-trips exactly.
            // Because the parser gets a TextReader, an encoding named in the text's own XML
            // declaration does not change how it is decoded.
            return this.ValidateEDocumentB(Encoding.UTF8.GetBytes(docText),Enc.UTF8,validateSchema);
        }
        /// <summary>Validates the documento content against the EDoc schema</summary>
        public bool ValidateEDocumentB(byte[] docContent, string charSet, bool validateSchema)
        {
            this.LastValidationReset();
            
            if (docContent == null || docContent.Length == 0)
            {
                this.m_sLastValidationErrors.Add("The Empty value (or a null value) was specified for the docContent parameter.");
                return false;
            }

            if (Utility.IsEmpty(charSet))
            {
                // When the caller gives no charset, Utility.DetectXmlEncoding looks for one
                // in the content, and UTF-8 is used when none is found.
                charSet = Utility.DetectXmlEncoding(docContent);
                if (charSet==null)
                {   charSet = Enc.UTF8;
                }
            }
            if (!Utility.IsValidCharset(charSet))
            {
                this.m_sLastValidationErrors.Add(string.Format("The charSet '{0}' is not supported by this validator.", charSet));
                return false;
            }
                        
            // The StreamReader is told to detect byte-order marks, so a BOM in the content
            // overrides the charset chosen above.
            using (Stream stream = new System.IO.MemoryStream(docContent))
            using (StreamReader reader = new StreamReader(stream, Encoding.GetEncoding(charSet), true))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                
                //Establecer reglas de validacion
                if (validateSchema)
                {   settings.Schemas.Add(EvroriaValidator.EDOC_SCHEMA);
                    settings.ValidationType = ValidationType.Schema;
                }  
                else
                {   settings.ValidationType = ValidationType.None;
                }
                // The warnings flag makes schema warnings reach the callback as well as errors.
                // With validation off, no schema events are raised at all.
                settings.ValidationFlags = settings.ValidationFlags | XmlSchemaValidationFlags.ReportValidationWarnings;
                // Schema problems go to the callback instead of throwing, so loading continues and
                // collects every issue. Malformed XML still throws XmlException and is caught
                // below.
                settings.ValidationEventHandler += new ValidationEventHandler(this.XmlEDocValidationCallBack);
                XmlReader xmlReader = XmlReader.Create(reader, settings);
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // Load reads the whole document through the validating reader, which is when
                    // all schema events fire.
                    xmlDoc.Load(xmlReader);

                    XmlNode docTNode = xmlDoc.SelectSingleNode(EvroriaValidator.DOC_TTYPE_XPATH);
                    // With schema validation off, the document-type check is the only content
                    // rule: a missing node or a type not listed in the schema fails. With
                    // validation on, the type is only recorded when present, and the schema
                    // decides validity.
                    if (!validateSchema)
                    {   // validar docTnode de fe-solicitud-internet-client-*
                        if (docTNode == null || !EvroriaValidator.IsValidEDocType(docTNode.InnerText))
                        {   this.m_sLastValidationErrors.Add(string.Format("X-Path returned invalid document type ({0}) while checking EDoc schema validation is off. Verify that the EDoc is correct and/or switch EDocSchemaValidation prop. on in the Validator. (Use EvroriaValidator.ValidEDocTypes to get a list of the EDoc types supported by this schema.)",(docTNode==null ? string.Empty : docTNode.InnerText)));
                            return false;
                        }
                        this.setLastValidationEDocType(docTNode.InnerText);
                    }
                    else if (docTNode != null)
                    {   this.setLastValidationEDocType(docTNode.InnerText);
                    }

                    // This runs only when parsing and the type check succeed. It changes only the
                    // in-memory copy, and it is what sets documentCharSet.
                    this.FixXmlDocHeaders(xmlDoc);
                    this.DocFileContent = Utility.GetXmlText(xmlDoc);
                }
                catch (XmlException exc)
                {
                    // Parse failures stop at the first bad spot, so only one such error is
                    // reported even if the document has several.
                    this.m_sLastValidationErrors.Add(string.Format("Invalid XML, at line {0}, position {1} because: {2}", exc.LineNumber, exc.LinePosition, exc.Message));
                    return false;
                }
                catch (System.Exception exc)
                {
                    this.m_sLastValidationErrors.Add(string.Format("File could not be opened. System returned a(n) {0}\r\n{1}", exc.GetType(), exc.Message));
                    return false;
                }
            }
            // Schema errors collected by the callback make the result false even though Load
            // completed. Warnings alone never do.
            return (this.m_sLastValidationErrors.Count == 0);
        }




        /// <summary>Modify XML Declaration and the Vigencia node in the XML</summary>
        private void FixXmlDocHeaders(XmlDocument xmlDoc)
        {
            // Reads documentCharSet from the original declaration, then rewrites the declaration's
            // encoding to UTF-8, or inserts a 1.0 UTF-8 declaration before the root when none
            // exists. It then sets the DOC_VIG_XPATH node's text.
            XmlNode vigenciaNode;

            //Save document charset
            this.documentCharSet = InputChecks.GetXmlDocCharSet(xmlDoc);

            //Encoding attribute
	        if (xmlDoc.FirstChild.NodeType == XmlNodeType.XmlDeclaration)
	        {   XmlDeclaration xmlDeclaration = (XmlDeclaration)xmlDoc.FirstChild;
	            xmlDeclaration.Encoding = Enc.UTF8;
	        }
	        else
	        {   XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", Enc.UTF8, null);
		        // Inserting before DocumentElement keeps any leading comments or processing
		        // instructions ahead of the new declaration.
		        xmlDoc.InsertBefore(xmlDeclaration, xmlDoc.DocumentElement);
	        }

            //Vigencia
	        vigenciaNode = xmlDoc.SelectSingleNode(EvroriaValidator.DOC_VIG_XPATH);
	        // When the node is absent nothing happens. When present, its whole text is replaced by
	        // the Enc.UTF8 value.
	        if (vigenciaNode != null)
	        {   vigenciaNode.InnerText = Enc.UTF8;
	        }

	        return;
        }         
        /// <summary>Callback method used by validator</summary>
        private void XmlEDocValidationCallBack(object sender, ValidationEventArgs args)
        {
            // Uses the same message format as the XmlException path, so callers see parse and
            // schema problems in one style.
            string errorMsg = string.Format("Invalid XML, at line {0}, position {1} because: {2}", args.Exception.LineNumber, args.Exception.LinePosition, args.Exception.Message);
            switch (args.Severity)
            {
                case XmlSeverityType.Warning:
                    this.m_sLastValidationWarnings.Add(errorMsg);
                    break;
                case XmlSeverityType.Error:
                    this.m_sLastValidationErrors.Add(errorMsg);
                    break;
                // XmlSeverityType has only Warning and Error, so this branch is never expected to
                // run.
                default:
                    break;
            }
        } 



        /// <summary>Get a list of valid EDoc types using the schema XPath expressions</summary>
        private static List<string> getValidEDocTypes()
        {
            List<string> res = new List<string>();
            XmlDocument xmlSchema = new XmlDocument();
            // The schema text is parsed again as a plain XML document, separately from the
            // compiled XmlSchema, so its elements' attributes can be read with XPath.
            xmlSchema.LoadXml(Properties.Resources.eDocSchema);
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlSchema.NameTable);
            // XPath needs a registered prefix to address elements in the schema namespace; without
            // it the query would match nothing.
            namespaceManager.AddNamespace(EvroriaValidator.XSD_NAMESPACE_PREFIX, EvroriaValidator.XSD_NAMESPACE_URL);
            XmlNodeList valNodes = xmlSchema.SelectNodes(EvroriaValidator.DOC_VALIDVALUES_XPATH, namespaceManager);
            if (valNodes != null)
            {   foreach (XmlNode valNode in valNodes)
                {   res.Add(valNode.Attributes[EvroriaValidator.DOC_VALIDVALUES_ATTRIB].InnerText);
                }
            }

            return res;
        }
        /// <summary>Method indicating if a given string contains a valid EDoc id (for example, fe-solicitud-internet) supported by this schema</summary>
        public static bool IsValidEDocType(string docType)
        {
            if (docType == null) { return false; }
            // The list is built on first use and then shared by all instances and by the
            // ValidEDocTypes property.
            if (ALL_VALID_EDOCTYPES == null) { ALL_VALID_EDOCTYPES = EvroriaValidator.getValidEDocTypes(); }
            // Surrounding whitespace in the node text is trimmed, but the match is exact and
            // case-sensitive.
            return ALL_VALID_EDOCTYPES.Contains(docType.Trim());
        }
        /// <summary>Get a list of valid EDoc types (for example: fe-solicitud-internet|fe-solicitud-internet-client|fe-solicitud-internet-client-v2|fe-solicitud-internet-v2) supported by this schema</summary>
        public string ValidEDocTypes
        {   get
            {
                if (ALL_VALID_EDOCTYPES == null) { ALL_VALID_EDOCTYPES = EvroriaValidator.getValidEDocTypes(); }
                // Joined with "|" in the order the values appear in the schema.
                return String.Join("|", ALL_VALID_EDOCTYPES.ToArray());
            }
        }



        /// <summary>Returns current electronic document schema definition string</summary>
        public string EDocSchemaDef
        {   get { return Properties.Resources.eDocSchema; }
        }
        /// <summary>Returns current electronic document schema version string</summary>
        public string EDocSchemaVer
        {   get { return SchemaData.EDocSchemaVersion; }
        }




    }
}
