using System;
using System.Runtime.InteropServices;

namespace Evroria.IxraRix
{
    /// <summary>
    /// Defines the interface for EvroriaSession class.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("C1DB92E7-9118-45A8-BD85-D6E942F77D00")]
    public interface IEvroriaSession
    {
        /// <summary>Command name</summary>
        [System.Runtime.InteropServices.DispId(1)]
        string CmdName { get; }
        /// <summary>Document type id if this is a GetDocuments command</summary>
        [System.Runtime.InteropServices.DispId(2)]
        string CmdDocTType { get; }
        /// <summary>The code that was returned by the web service in CmdRespSStatus</summary>
        [System.Runtime.InteropServices.DispId(3)]
        int ResultStatus { get; }
        /// <summary>Error code</summary>
        [System.Runtime.InteropServices.DispId(4)]
        int ErrorCode { get; }
        /// <summary>Error message</summary>
        [System.Runtime.InteropServices.DispId(5)]
        string ErrorMessage { get; }
        /// <summary>Number of documents returned by DIAN in a GetDocuments operation</summary>
        [System.Runtime.InteropServices.DispId(6)]
        int DocumentCount { get; }
        /// <summary>Array of documents returned by DIAN (if any) in a GetDocuments operation</summary>
        [System.Runtime.InteropServices.DispId(7)]
        EvroriaDocument[] Documents { get; }
        /// <summary>Indicates whether there are more documents at the source that match the document type specified in the GetDocuments request</summary>
        [System.Runtime.InteropServices.DispId(8)]
        bool HasMoreDocuments { get; }
        /// <summary>Indicates whether DIAN rejected a document uploaded using channel SendDocument method</summary>
        [System.Runtime.InteropServices.DispId(9)]
        bool DocumentRejected { get; }
        /// <summary>Method for retrieving a document by its index</summary>
        [System.Runtime.InteropServices.DispId(10)]
        IEvroriaDocument GetDocument(int index);
        /// <summary>Method that returns next document, or null if there are no more documents</summary>
        [System.Runtime.InteropServices.DispId(11)]
        IEvroriaDocument GetNextDocument();
        /// <summary>Method that clears the next document counter for next GetNextDocument call</summary>
        [System.Runtime.InteropServices.DispId(12)]
        void ResetDocumentEnum();
        /// <summary>Returns web service or DIAN warnings, if any</summary>
        [System.Runtime.InteropServices.DispId(13)]
        string Warnings { get; }
        /// <summary>Method indicating whether there were warnings returned by the web service</summary>
        [System.Runtime.InteropServices.DispId(14)]
        bool HasWarnings { get; }
        /// <summary>For channel.SendDocument only, returns all the possible states after uploading a document (0: not a SendDocument command, 1: accepted, 2: result unknown, 3: rejected)</summary>
        [System.Runtime.InteropServices.DispId(15)]
        int DocumentStatusRecap { get; }
        /// <summary>HTTP Request Headers sent to DIAN's web service</summary>
        [System.Runtime.InteropServices.DispId(16)]
        string HttpRequestHeaders { get; }
        /// <summary>HTTP Request Text sent to DIAN's web service</summary>
        [System.Runtime.InteropServices.DispId(17)]
        string HttpRequestText { get; }
        /// <summary>HTTP Response headers received from DIAN's web service</summary>
        [System.Runtime.InteropServices.DispId(18)]
        string HttpResponseHeaders { get; }
        /// <summary>HTTP Response text received from DIAN's web service</summary>
        [System.Runtime.InteropServices.DispId(19)]
        string HttpResponseText { get; }
        /// <summary>Soap request envelope string contained in HttpRequestText</summary>
        [System.Runtime.InteropServices.DispId(20)]
        string SoapRequestEnvelope { get; }
        /// <summary>Soap response envelope string contained in HttpResponseText</summary>
        [System.Runtime.InteropServices.DispId(21)]
        string SoapResponseEnvelope { get; }
        /// <summary>Http response headers and text united in a serializable string</summary>
        [System.Runtime.InteropServices.DispId(22)]
        string SoapResponseMIME { get; }
        /// <summary>Soap body response, http status</summary>
        [System.Runtime.InteropServices.DispId(23)]
        string SoapResponseTStatus { get; }
        /// <summary>Soap body response, http message</summary>
        [System.Runtime.InteropServices.DispId(24)]
        string SoapResponseTMessage { get; }
    }
}
