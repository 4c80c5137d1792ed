/*
 * Collects the outcome of one command sent to the tax authority's web service: which command, a
 * status code, an optional error, received documents, warnings, and the raw HTTP and SOAP text of
 * the exchange. The library fills it through internal fields and setters, and COM callers only
 * read it. Documents can be read by index, as an array copy, or one by one through a cursor that
 * GetNextDocument advances and ResetDocumentEnum rewinds. DocumentStatusRecap combines the
 * command, resultStatus and the rejection flag into a single upload outcome from 0 to 3.
 */
using System;
using System.Resources;
using System.Collections.Generic;
using Evroria.IxraRix.Util;

namespace Evroria.IxraRix
{
    /// <summary>
    /// Contains information about the exchange with DIAN's web service.
    /// </summary>
    /// <remarks>
    /// This class is a COM wrapper for IEvroriaSession.
    /// </remarks>
    [System.Runtime.InteropServices.ProgId("IxraRix.IEvroriaSession")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.GuidAttribute("58A90C49-B22B-40E1-817B-44BAE14214BD")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class EvroriaSession : IEvroriaSession
    {   
        /// <summary>Describes the command that generated this result</summary>
        internal SoapCommand command;
        /// <summary>If there was an error, contains details about this error</summary>
        internal Error error;
        /// <summary>Command result status code</summary>
        internal int resultStatus = -5;
        /// <summary>The document type id specified as input in requests like IEvroriaChannel.GetDocuments(string)</summary>
        private string m_sCmdDocTType;
        /// <summary>Indicates Channel.GetDocuments that more documents are available at the web service</summary>
        private bool m_sHasMoreDocuments;
        /// <summary>Indicates whether DIAN rejected an uploaded document</summary>
        private bool m_sDocumentRejected;
        /// <summary>List of warnings</summary>
        private List<string> m_sCmdRespTWarnings = new List<string>();
        /// <summary>Contains all documents if any</summary>
        private List<EvroriaDocument> m_sDocuments = new List<EvroriaDocument>();
        /// <summary>Next document to return using GetNextDocument method</summary>
        private int m_sNextDocument = -1;
        /// <summary>Request header sent to DIAN's web service</summary>
        private string m_sHttpRequestHeaders;
        /// <summary>Request text sent to DIAN's web service</summary>
        private string m_sHttpRequestText;
        /// <summary>Response header received from DIAN's web service</summary>
        private string m_sHttpResponseHeaders;
        /// <summary>Response text received from DIAN's web service</summary>
        private string m_sHttpResponseText;
        /// <summary>Request soap envelope contained in HttpRequestText</summary>
        private string m_sSoapRequestEnvelope;
        /// <summary>Response soap envelope contained in HttpResponseText</summary>
        private string m_sSoapResponseEnvelope;
        /// <summary>Soap body response status</summary>
        private string m_sSoapResponseTStatus;
        /// <summary>Soap body response message</summary>
        private string m_sSoapResponseTMessage;



        /// <summary>Creates an instance of this class</summary>
        public EvroriaSession()
        {
            // Until the library sets a command, CmdName reports "NA" and DocumentStatusRecap
            // returns 0.
            this.command = SoapCommand.NA;
        }



        internal void AddDocument(EvroriaDocument document)
        {
            // There is no null or duplicate check; every call appends, and insertion order is the
            // index order used by GetDocument and GetNextDocument.
            this.m_sDocuments.Add(document);
        }
        internal void ClearDocuments()
        {
            // Clearing does not rewind the GetNextDocument cursor. Documents added later are
            // enumerated from the old cursor position unless ResetDocumentEnum is called.
            this.m_sDocuments.Clear();
        }
        internal void AddWarning(string warning)
        {
            this.m_sCmdRespTWarnings.Add(warning);
        }




        /// <summary>Command name</summary>
        public string CmdName
        {
            // Enum.GetName returns null for a value that is not a defined SoapCommand member.
            get { return Enum.GetName(typeof(SoapCommand), this.command); }
        }
        /// <summary>Document type id if this is a GetDocuments command</summary>
        public string CmdDocTType
        {
            get { return this.m_sCmdDocTType; }
        }
        // <summary>Document type id if this is a GetDocuments command (internal)</summary>
        internal void SetCmdDocType(string cmdDocTType)
        {
            this.m_sCmdDocTType = cmdDocTType;
        }
        /// <summary>The code that was returned by the web service in CmdRespSStatus</summary>
        public int ResultStatus
        {
            get { return this.resultStatus; }
            internal set { this.resultStatus = value; }
        }
        


        /// <summary>Error code</summary>
        public int ErrorCode
        {
            get
            {
                // Without an error object the session reports code 0 and an empty message.
                if (this.error == null) { return 0; }
                return this.error.Number;
            }
        }
        /// <summary>Error message</summary>
        public string ErrorMessage
        {
            get
            {
                if (this.error == null) { return String.Empty; }
                return this.error.Message;
            }
        }



        /// <summary>Number of documents returned by DIAN in a GetDocuments operation</summary>
        public int DocumentCount
        {
            get { return this.m_sDocuments.Count; }
        }
        
        /// <summary>Array of documents returned by DIAN (if any) in a GetDocuments operation</summary>
        public EvroriaDocument[] Documents
        {
            // ToArray returns a fresh array on each read, so changing the array does not change
            // the session. The document objects themselves are shared, not copied.
            get { return this.m_sDocuments.ToArray(); }
        }



        /// <summary>Indicates whether there are more documents at the source that match the document type specified in the GetDocuments request (i.e because DIAN sets a maximum number of documents that can be returned in each request)</summary>
        public bool HasMoreDocuments
        {
            get { return this.m_sHasMoreDocuments; }
        }
        /// <summary>Indicates whether there are more documents at the source that match the document type specified in the GetDocuments request (i.e because DIAN sets a maximum number of documents that can be returned in each request) (internal)</summary>
        internal void SetHasMoreDocuments(bool hasMoreDocuments)
        {
            this.m_sHasMoreDocuments = hasMoreDocuments;
        }





        /// <summary>Indicates whether DIAN rejected a document uploaded using channel SendDocument method</summary>
        public bool DocumentRejected
        {
            get { return this.m_sDocumentRejected; }
        }
        /// <summary>Indicates whether DIAN rejected a document uploaded using channel SendDocument method (internal)</summary>
        internal void SetDocumentRejected(bool documentRejected)
        {
            this.m_sDocumentRejected = documentRejected;
        }
        /// <summary>Method for retrieving a document by its index</summary>
        public IEvroriaDocument GetDocument(int index)
        {
            if (this.m_sDocuments.Count == 0) { return null; }
            // Valid indexes run from 0 to Count-1. With 3 documents, index 3 or -1 returns null
            // instead of throwing.
            if (index < 0 || index > this.m_sDocuments.Count - 1) { return null; }
            return this.m_sDocuments[index];
        }
        /// <summary>Method that returns next document, or null if there are no more documents</summary>
        public IEvroriaDocument GetNextDocument()
        {
            // The cursor starts at -1, so the first call returns index 0. Past the end it keeps
            // increasing and every call returns null until ResetDocumentEnum sets it back to -1.
            m_sNextDocument++;
            if (m_sNextDocument > m_sDocuments.Count - 1) { return null; }
            else { return m_sDocuments[m_sNextDocument]; }
        }
        /// <summary>Method that clears the next document counter for next GetNextDocument call</summary>
        public void ResetDocumentEnum()
        {
            m_sNextDocument = -1;
        }




        /// <summary>Returns web service or DIAN warnings, if any</summary>
        public string Warnings
        {   
            // Warnings are joined with the platform newline in the order they were added. With no
            // warnings the result is an empty string, never null.
            get { return String.Join(Environment.NewLine, this.m_sCmdRespTWarnings.ToArray()); }
        }
        /// <summary>Method indicating whether there were warnings returned by the web service</summary>
        public bool HasWarnings
        {   
            get { return this.m_sCmdRespTWarnings.Count > 0; }
        }
        



        /// <summary>For channel.SendDocument only, returns all the possible states after uploading a document (0 means: not a SendDocument command; 1): uploaded document accepted, 2): there was a Web Service error and upload result is unknown, 3): document rejected)</summary>
        public int DocumentStatusRecap
        {   
            get
            {
                // The checks run in order and the first match wins. resultStatus 1 gives 1.
                if (this.command != SoapCommand.SendDocument)
                {   return 0;
                }
                if (this.resultStatus == 1)
                {   return 1;
                }
                // Any status below -1, such as the initial -5, or -1 without the rejection flag,
                // gives 2.
                if (this.resultStatus < -1 || (this.resultStatus == -1 && !DocumentRejected))
                {   return 2;
                }
                // Only -1 with the rejection flag gives 3, whatever the message says. A status
                // such as 0 or 2 falls through to 0.
                if (this.resultStatus == -1 && DocumentRejected)
                {   return 3;
                }
                return 0;
            }
        }
        /// <summary>HTTP Request Headers sent to DIAN's web service</summary>
        public string HttpRequestHeaders
        {   
            get { return this.m_sHttpRequestHeaders; }
        }
        /// <summary>HTTP Request Headers sent to DIAN's web service (internal)</summary>
        internal void SetHttpRequestHeaders(string httpRequestHeaders)
        {
            this.m_sHttpRequestHeaders = httpRequestHeaders;
        }
        /// <summary>HTTP Request Text sent to DIAN's web service</summary>
        public string HttpRequestText
        {   
            get { return this.m_sHttpRequestText; }
        }
        /// <summary>HTTP Request Text sent to DIAN's web service (internal)</summary>
        internal void SetHttpRequestText(string httpRequestText)
        {
            this.m_sHttpRequestText = httpRequestText;
        }
        /// <summary>HTTP Response headers received from DIAN's web service</summary>
        public string HttpResponseHeaders
        {   
            get { return this.m_sHttpResponseHeaders; }
        }
        /// <summary>HTTP Response headers received from DIAN's web service (internal)</summary>
        internal void SetHttpResponseHeaders(string httpResponseHeaders)
        {
            this.m_sHttpResponseHeaders = httpResponseHeaders;
        }
        /// <summary>HTTP Response text received from DIAN's web service</summary>
        public string HttpResponseText
        {   
            get { return this.m_sHttpResponseText; }
        }
        /// <summary>HTTP Response text received from DIAN's web service (internal)</summary>
        internal void SetHttpResponseText(string httpResponseText)
        {
            this.m_sHttpResponseText = httpResponseText;
        }
        /// <summary>Soap request envelope string contained in HttpRequestText</summary>
        public string SoapRequestEnvelope
        {   
            get { return this.m_sSoapRequestEnvelope; }
        }
        /// <summary>Soap request envelope string contained in HttpRequestText (internal)</summary>
        internal void SetSoapRequestEnvelope(string soapRequestEnvelope)
        {
            this.m_sSoapRequestEnvelope = soapRequestEnvelope;
        }
        /// <summary>Soap response envelope string contained in HttpResponseText</summary>
        public string SoapResponseEnvelope
        {   
            get { return this.m_sSoapResponseEnvelope; }
        }
        /// <summary>Soap response envelope string contained in HttpResponseText (internal)</summary>
        internal void SetSoapResponseEnvelope(string soapResponseEnvelope)
        {
            this.m_sSoapResponseEnvelope = soapResponseEnvelope;
        }




        /// <summary>Http response headers and text united in a serializable string</summary>
        public string SoapResponseMIME
        {   
            get
            {
                if (this.m_sHttpResponseHeaders == null || this.m_sHttpResponseText == null) {return null;}
                // Null when either part is missing. Otherwise the headers and body are joined by
                // one platform newline.
                return this.m_sHttpResponseHeaders + Environment.NewLine + this.m_sHttpResponseText;
            }
        }
        /// <summary>Soap body response, http status</summary>
        public string SoapResponseTStatus
        {   
            get { return this.m_sSoapResponseTStatus; }
        }
        /// <summary>Soap body response, http status (internal)</summary>
        internal void SetSoapResponseStatus(string soapResponseTStatus)
        {
            this.m_sSoapResponseTStatus = soapResponseTStatus;
        }
        /// <summary>Soap body response, http message</summary>
        public string SoapResponseTMessage
        {   
            get { return this.m_sSoapResponseTMessage; }
        }
        /// <summary>Soap body response, http message (internal)</summary>
        internal void SetSoapResponseMessage(string soapResponseTMessage)
        {
            this.m_sSoapResponseTMessage = soapResponseTMessage;
        }

    }
}
