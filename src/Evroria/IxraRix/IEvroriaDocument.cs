using System;
using System.Runtime.InteropServices;

namespace Evroria.IxraRix
{
    /// <summary>
    /// Defines the interface for EvroriaDocument class.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("28477EE3-7C4E-4DB4-8E15-014225D066F8")]
    public interface IEvroriaDocument
    {
        /// <summary>Document id (i.e. 1)</summary>
        [System.Runtime.InteropServices.DispId(1)]
        int DocTID { get; }
        /// <summary>Document type id (i.e. fe-solicitud-internet-client-v2)</summary>
        [System.Runtime.InteropServices.DispId(2)]
        string DocTType { get; }
        /// <summary>Document content type (it must be: text/xml)</summary>
        [System.Runtime.InteropServices.DispId(3)]
        string DocContentType { get; }
        /// <summary>Document content character set encoding</summary>
        [System.Runtime.InteropServices.DispId(4)]
        string DocCharSet { get; }
        /// <summary>Document file name</summary>
        [System.Runtime.InteropServices.DispId(5)]
        string DocFileName { get; }
        /// <summary>Document content</summary>
        [System.Runtime.InteropServices.DispId(6)]
        byte[] DocFileContent { get; }
        /// <summary>Document content converted to a string using character set </summary>
        [System.Runtime.InteropServices.DispId(7)]
        string DocFileContentText { get; }
        /// <summary>EDoc errors found while channel received and optionally validated it</summary>
        [System.Runtime.InteropServices.DispId(8)]
        string ValidationErrors { get; }
        /// <summary>EDoc warnings found while channel received and optionally validated it</summary>
        [System.Runtime.InteropServices.DispId(9)]
        string ValidationWarnings { get; }
        /// <summary>Method indicating whether there are EDoc errors found while channel received and optionally validated it</summary>
        [System.Runtime.InteropServices.DispId(10)]
        bool HasValidationErrors { get; }
        /// <summary>Method indicating whether there are EDoc warnings found while channel received and optionally validated it</summary>
        [System.Runtime.InteropServices.DispId(11)]
        bool HasValidationWarnings { get; }
        /// <summary>Error message of last SaveToFile operation</summary>
        [System.Runtime.InteropServices.DispId(12)]
        string SaveToFileError { get; }
        /// <summary>Save document content to a file with a given character set encoding</summary>
        [System.Runtime.InteropServices.DispId(21)]
        bool SaveToFile(string filePath, string charSet, bool overwrite);
    }
}
