namespace Evroria.IxraRix
{
    /// <summary>
    /// XPath expressions over an EDoc and its schema, and the state the channel shares with the validator.
    /// </summary>
    public sealed partial class EvroriaValidator
    {
        /// <summary>The document-type element of an EDoc</summary>
        private const string DOC_TTYPE_XPATH = "/EDoc/TipoDocumento";
        /// <summary>The Vigencia element of an EDoc</summary>
        private const string DOC_VIG_XPATH = "/EDoc/Vigencia";
        /// <summary>Prefix for the XML Schema namespace in XPath over the schema text</summary>
        private const string XSD_NAMESPACE_PREFIX = "xsd";
        /// <summary>The XML Schema namespace</summary>
        private const string XSD_NAMESPACE_URL = "http://www.w3.org/2001/XMLSchema";
        /// <summary>The schema's enumeration of document types</summary>
        private const string DOC_VALIDVALUES_XPATH = "/xsd:schema/xsd:simpleType[@name='TipoDocumentoType']/xsd:restriction/xsd:enumeration";
        /// <summary>The attribute holding one document type of the enumeration</summary>
        private const string DOC_VALIDVALUES_ATTRIB = "value";

        /// <summary>Whether validation history is tracked (set by the channel)</summary>
        internal bool TrackHistory { get; set; }

        /// <summary>The last validated document as XML text, its declaration saying utf-8</summary>
        internal string DocFileContent { get; private set; }
    }
}
