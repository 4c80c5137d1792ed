using System;
using System.Runtime.InteropServices;

namespace Evroria.IxraRix
{
    /// <summary>
    /// Defines the interface for EvroriaValidator class.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("30ABA866-CCF2-41F3-9FC4-4207B8210D25")]
    public interface IEvroriaValidator
    {
        /// <summary>EDocType id or fileName found during last validation</summary>
        [System.Runtime.InteropServices.DispId(1)]
        string LastValidationEDocType { get; }
        /// <summary>Method indicating whether there were warnings found during last validation</summary>
        [System.Runtime.InteropServices.DispId(2)]
        bool LastValidationHasWarnings { get; }
        /// <summary>Errors found during last validation</summary>
        [System.Runtime.InteropServices.DispId(3)]
        string LastValidationErrors { get; }
        /// <summary>Warnings found during last validation</summary>
        [System.Runtime.InteropServices.DispId(4)]
        string LastValidationWarnings { get; }
        /// <summary>Validates a document found in a file against the EDoc schema</summary>
        [System.Runtime.InteropServices.DispId(5)]
        bool ValidateEDocumentFP(string docFilePath, string charSet, bool validateSchema);
        /// <summary>Validates a document from string against the EDoc schema</summary>
        [System.Runtime.InteropServices.DispId(6)]
        bool ValidateEDocumentT(string docText, bool validateSchema);
        /// <summary>Validates a document content against the EDoc schema</summary>
        [System.Runtime.InteropServices.DispId(7)]
        bool ValidateEDocumentB(Byte[] docContent, string charSet, bool validateSchema);
        /// <summary>Get a list of valid EDoc types supported by this schema, joined with |</summary>
        [System.Runtime.InteropServices.DispId(8)]
        string ValidEDocTypes { get; }
        /// <summary>Returns current electronic document schema definition string</summary>
        [System.Runtime.InteropServices.DispId(9)]
        string EDocSchemaDef { get; }
        /// <summary>Returns current electronic document schema version string</summary>
        [System.Runtime.InteropServices.DispId(10)]
        string EDocSchemaVer { get; }
    }
}
