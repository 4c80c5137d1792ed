using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace Evroria.IxraRix
{
    /// <summary>
    /// Defines the interface for EvroriaChannel class.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("A2D15002-7B5A-4F89-8E2B-B7F7C2E86F8A")]
    public interface IEvroriaChannel
    {
        /// <summary>Returns the state of initialization for this channel instance</summary>
        [System.Runtime.InteropServices.DispId(1)]
        bool IsInitialized { get; }
        /// <summary>Returns the error messages that occurred during any initialization process with exceptions</summary>
        [System.Runtime.InteropServices.DispId(2)]
        string InitializationErrors { get; }
        /// <summary>Endpoint url for the DIAN web service</summary>
        [System.Runtime.InteropServices.DispId(3)]
        string SoapEndpoint { get; set; }
        /// <summary>Username to be used to connect to the DIAN's web service</summary>
        [System.Runtime.InteropServices.DispId(4)]
        string SoapUsername { get; set; }
        /// <summary>Password to be used to connect to the DIAN's web service</summary>
        [System.Runtime.InteropServices.DispId(5)]
        string SoapPassword { get; set; }
        /// <summary>User-Agent header to be sent to DIAN's web service</summary>
        [System.Runtime.InteropServices.DispId(6)]
        string HttpUserAgent { get; set; }
        /// <summary>Connect timeout to be used to connect to the DIAN's web service (ms)</summary>
        [System.Runtime.InteropServices.DispId(7)]
        int HttpTimeout { get; set; }
        /// <summary>Read/write timeout (ms)</summary>
        [System.Runtime.InteropServices.DispId(8)]
        int HttpReadWriteTimeout { get; set; }
        /// <summary>Whether all documents received within a GetDocuments command at the channel and at the validator must be schema validated.</summary>
        [System.Runtime.InteropServices.DispId(9)]
        bool ValidateReceivedDocuments { get; set; }
        /// <summary>Whether a EDoc will actually go through an schema validation when this channel's validator peforms any EDoc validation operation.</summary>
        [System.Runtime.InteropServices.DispId(10)]
        bool EDocSchemaValidation { get; set; }
        /// <summary>Smtp server hostname or IP address</summary>
        [System.Runtime.InteropServices.DispId(21)]
        string SmtpHost { get; set; }
        /// <summary>Smtp server port</summary>
        [System.Runtime.InteropServices.DispId(22)]
        int SmtpPort { get; set; }
        /// <summary>Sender email address</summary>
        [System.Runtime.InteropServices.DispId(23)]
        string SmtpFromAddress { get; set; }
        /// <summary>Sender email friendly name</summary>
        [System.Runtime.InteropServices.DispId(24)]
        string SmtpFromName { get; set; }
        /// <summary>Reply to email address</summary>
        [System.Runtime.InteropServices.DispId(25)]
        string SmtpReplyAddress { get; set; }
        /// <summary>Email address to send reports of rejected documents</summary>
        [System.Runtime.InteropServices.DispId(26)]
        string SmtpDocRejectAddress { get; set; }
        /// <summary>Email account username, if needed</summary>
        [System.Runtime.InteropServices.DispId(27)]
        string SmtpUsername { get; set; }
        /// <summary>Email account password, if needed</summary>
        [System.Runtime.InteropServices.DispId(28)]
        string SmtpPassword { get; set; }
        /// <summary>Returns a list of supported character sets (to be used in methods like SendDocumentT)</summary>
        [System.Runtime.InteropServices.DispId(31)]
        string SupportedCharsets { get; }
        /// <summary>Points this channel to a certificate already opened from a ContentString file for identification purposes</summary>
        [System.Runtime.InteropServices.DispId(41)]
        bool InitializeCB(Byte[] certContent, string certPassword, string soapEndpoint, string soapUsername, string soapPassword);
        /// <summary>Points this channel to a certificate file (containing public and private key) and initializes it with given password</summary>
        [System.Runtime.InteropServices.DispId(42)]
        bool InitializeCFP(string certFilePath, string certPassword, string soapEndpoint, string soapUsername, string soapPassword);
        /// <summary>Returns a session with the DIAN where the result of the GetDocuments operation is sumarized</summary>
        [System.Runtime.InteropServices.DispId(43)]
        IEvroriaSession GetDocuments(string docType);
        /// <summary>Returns a session with the DIAN where the result of the MarkDocumentReceived operation is sumarized</summary>
        [System.Runtime.InteropServices.DispId(44)]
        IEvroriaSession MarkDocumentReceived(int docID);
        /// <summary>Returns a session with the DIAN where the result of a SendDocument operation specifyng the pathname of the document to be uploaded is sumarized</summary>
        [System.Runtime.InteropServices.DispId(45)]
        IEvroriaSession SendDocumentFP(string docFilePath, string charSet);
        /// <summary>Returns a session with the DIAN where the result of a SendDocument operation specifyng the content of the document to be uploaded as a string is sumarized</summary>
        [System.Runtime.InteropServices.DispId(46)]
        IEvroriaSession SendDocumentT(string docText, string fileName);
        /// <summary>Returns a session with the DIAN where the result of a SendDocument operation specifyng the content of the document to be uploaded as a byte array is sumarized</summary>
        [System.Runtime.InteropServices.DispId(47)]
        IEvroriaSession SendDocumentB(Byte[] docContent, string charSet, string fileName);
        /// <summary>Used to reject a document previously received using the GetDocuments command</summary>
        [System.Runtime.InteropServices.DispId(48)]
        IEvroriaSession RejectDocument(int docID, string reason, string attachPath);
        /// <summary>Used to reject a document previously received using the GetDocuments command</summary>
        [System.Runtime.InteropServices.DispId(49)]
        IEvroriaSession RejectDocumentT(int docID, string reason, string attachName, string attachContent);
    }
}
