namespace Evroria.IxraRix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Security;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Resources;
    using Evroria.IxraRix.Properties;


    #region EvroriaChannel
    /// <summary>
    /// A concrete class implementing the IEvroriaChannel interface
    /// </summary>
    [Guid("AEC1B9E8-59F9-4A75-A5B8-43975E834C89"),
    ProgId("IxraRix.IEvroriaChannel"),
    ComVisible(true),
    ClassInterface(ClassInterfaceType.None)]
    public sealed class EvroriaChannel : IEvroriaChannel
    {
        private string            initErrors;     // Initialization errors
        private int               httpTimeout;    // HTTP timeout
        private int               rwTimeout;      // HTTP read/write timeout
        private string            userAgent;      // HTTP User-Agent string
        private EvroriaSession     session;        // Session object
        private string            smtpHost;       // SMTP host name
        private string            smtpFrom;       // SMTP From address
        private string            smtpReply;      // SMTP Reply-To address
        private X509Certificate2  cert;           // Client certificate
        private string            endpoint;       // SOAP endpoint
        private string            soapUsername;   // SOAP username
        private string            soapPassword;   // SOAP password
        private bool              doValidateRX;   // If true, validate received EDocuments
        private EvroriaValidator   dv;             // Custom EDocument validator
        private string            smtpDocRejAddr; // SMTP doc reject notification address
        private bool              doSchemaVal;    // If true, perform schema validation
        private int               smtpPort;       // SMTP port
        private static RemoteCertificateValidationCallback ValidateServerCert;
        private string            smtpUsername;   // SMTP username
        private string            smtpPassword;   // SMTP password
        private string            smtpFromName;   // SMTP From name


        /// <summary>
        /// Constructor (without initialization; must call Initialize*() later)
        /// </summary>
        public EvroriaChannel()
        {
            this.httpTimeout     = 30;
            this.rwTimeout       = 20;
            this.userAgent       = Resources.DefaultUserAgent;
            // The validator is shared by receive and send paths. History tracking is on by default
            // and is turned off only while received documents are validated.
            this.dv              = new EvroriaValidator();
            this.dv.TrackHistory = true;
            this.doSchemaVal     = true;
            this.smtpPort        = 25;
        }


        /// <summary>
        /// Constructor (with method call to Initialize)
        /// </summary>
        public EvroriaChannel(byte[] certContent,
                             string certPassword,
                             string soapEndpoint,
                             string soapUsername,
                             string soapPassword): this()
        {
            // This performs the same steps as InitializeCB, but the result is discarded. Check
            // IsInitialized or InitializationErrors afterwards.
            SetUsernamePassword(soapEndpoint, soapUsername, soapPassword);
            InitClientCert(certContent, certPassword);
        }

        #region Initialization

        /// <summary>
        /// Get all supported charsets (for EDocChar)
        /// </summary>
        public string SupportedCharsets
        {
            get
            {
                return string.Join(Resources.SupportedCharsetsSeparator, Utility.PermittedCharsets);
            }
        }


        /// <summary>
        /// Check if this method is initialized
        /// </summary>
        public bool IsInitialized {
            get {
                // The username and password may be empty strings, but not null. The endpoint must
                // be non-empty.
                if (this.cert              != null
                 && !Utility.IsEmpty(this.endpoint)
                 && this.soapUsername      != null
                 && this.soapPassword      != null) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        
        /// <summary>
        /// Get initialization errors
        /// </summary>
        public string InitializationErrors {
            get {
                List<string> L = new List<string>();
                // A stored init error replaces the generic missing-certificate message. The
                // endpoint and credential checks are still added either way.
                if (this.initErrors != null) { L.Add(this.initErrors); }
                else {
                    if (this.cert     == null) { L.Add(Resources.InitErrors0); }
                }
                if (Utility.IsEmpty(this.endpoint)) { L.Add(Resources.InitErrors1); }
                if (this.soapUsername == null) { L.Add(Resources.InitErrors2); }
                if (this.soapPassword == null) { L.Add(Resources.InitErrors3); }
                return string.Join(Resources.LineBreak, L.ToArray());
            }
        }
        
        #endregion


        #region Local properties

        /// <summary>
        /// Get current certificate
        /// </summary>
        public X509Certificate2 ClientCertificate
        {
            get { return this.cert; }
        }
        private void SetClientCertificate(X509Certificate2 cert)
        {
            this.cert = cert;
        }


        /// <summary>
        /// Get/Set the SOAP endpoint URL
        /// </summary>
        public string SoapEndpoint       { 
            get { return this.endpoint;   } 
            set { this.endpoint = value;  } 
        }


        /// <summary>
        /// Get/Set SOAP authentication username
        /// </summary>
        public string SoapUsername
        {
            get { return this.soapUsername;   }
            set { this.soapUsername = value;  }
        }


        /// <summary>
        /// Get/Set SOAP authentication password
        /// </summary>
        public string SoapPassword
        {
            get { return this.soapPassword;   }
            set { this.soapPassword = value;  }
        }


        /// <summary>
        /// Get/Set HTTP request User-Agent
        /// </summary>
        public string HttpUserAgent
        {
            get { return this.userAgent; }
            set { 
                if (Utility.IsEmpty(value)) { return; } // Do not accept empty strings
                else { this.userAgent = value; }
            }
        }
 
 
        /// <summary>
        /// Get/Set the HTTP request timeout in seconds
        /// </summary>
        public int HttpTimeout
        {
            get { return this.httpTimeout; }
            set { 
                // Values outside 5 to 120 seconds keep the previous value and raise no error.
                if (value < 5 || value > 120) { return; } // Silently ignore illegal values
                else { this.httpTimeout = value; } 
            }
        }

        
        /// <summary>
        /// Get/Set the HTTP read/write timeout in seconds
        /// </summary>
        public int HttpReadWriteTimeout
        {
            get { return this.rwTimeout; }
            set { 
                if (value < 5 || value > 120) { return; } // Silently ignore illegal values
                else { this.rwTimeout = value; } 
            }
        }


        /// <summary>
        /// Get/Set the flag for XPath-based element validation
        /// </summary>
        public bool ValidateReceivedDocuments
        {
            get { return this.doValidateRX; }
            set { this.doValidateRX = value; }
        }


        /// <summary>
        /// Get/Set the flag for EDoc schema validation
        /// </summary>
        public bool EDocSchemaValidation
        {
            get { return this.doSchemaVal; }
            set { this.doSchemaVal = value; }
        }


        /// <summary>
        /// Get/Set the SMTP host address
        /// </summary>
        public string SmtpHost
        {
            get { return this.smtpHost; }
            set { this.smtpHost = value; }
        }


        /// <summary>
        /// Get/Set the SMTP server port
        /// </summary>
        public int SmtpPort
        {
            get { return this.smtpPort; }
            set {
                // Ports from 25 to 65536 are accepted, so ports below 25 can never be set.
                // Out-of-range values are ignored.
                if (value < 25 || value > 65536) { return; } // Silently ignore illegal values
                else { this.smtpPort = value; } 
            }
        }


        /// <summary>
        /// Get/Set the SMTP From address
        /// </summary>
        public string SmtpFromAddress
        {
            get { return this.smtpFrom; }
            set { 
                this.smtpFrom = value;
                // From and Reply-To fill each other in when one is empty, so setting either one is
                // enough for the reply address.
                if (Utility.IsEmpty(this.smtpReply)) {
                    this.smtpReply = value;
                }
            }
        }


        /// <summary>
        /// Get/Set the SMTP From name
        /// </summary>
        public string SmtpFromName
        {
            get { return this.smtpFromName; }
            set { this.smtpFromName = value; }
        }
        
        
        /// <summary>
        /// Get/Set the SMTP Reply To address
        /// </summary>
        public string SmtpReplyAddress
        {
            get { return this.smtpReply; }
            set { 
                // This mirrors SmtpFromAddress: an empty From takes the Reply-To value.
                this.smtpReply = value;
                if (Utility.IsEmpty(this.smtpFrom)) {
                    this.smtpFrom = value;
                }
            }
        }


        /// <summary>
        /// Get/Set the SMTP document rejection notication address address
        /// </summary>
        public string SmtpDocRejectAddress
        {
            get { return this.smtpDocRejAddr; }
            set { this.smtpDocRejAddr = value; }
        }

        /// <summary>
        /// Store the SMTP username and password
        /// </summary>
        public string SmtpUsername {
            get { return this.smtpUsername; }
            set { this.smtpUsername = value; }
        }

        public string SmtpPassword {
            get { return this.smtpPassword; }
            set { this.smtpPassword = value; }
        }
        
        #endregion


        /// <summary>
        /// Initialize: byte array (CB)
        /// </summary>
        public bool InitializeCB(byte[] certContent, string certPassword, string soapEndpoint, string soapUsername, string soapPassword)
        {
            SetUsernamePassword(soapEndpoint, soapUsername, soapPassword);
            return InitClientCert(certContent, certPassword);
        }


        /// <summary>
        /// Initialize: file path (CFP)
        /// </summary>
        public bool InitializeCFP(string certFilePath, string certPassword, string soapEndpoint, string soapUsername, string soapPassword)
        {
            // The endpoint and credentials are stored even when reading the certificate fails, so
            // InitializationErrors can still report on them.
            byte[] cert = null;
            SetUsernamePassword(soapEndpoint, soapUsername, soapPassword);

            // Read the certificate file
            if (certFilePath == null || certFilePath.Trim() == string.Empty) {
                this.initErrors = Resources.InitErrors4;
                return false;
            } else if (!File.Exists(certFilePath)) {
                this.initErrors = string.Format(Resources.InitErrors5, certFilePath);
                return false;
            }

            try { cert = File.ReadAllBytes(certFilePath); }
            catch (Exception e) {
                this.initErrors = string.Format(Resources.InitErrors6, certFilePath, e.GetType(), e.Message);
                return false;
            }

            return InitClientCert(cert, certPassword);
        }


        private void SetUsernamePassword(string soapEndpoint, string soapUsername, string soapPassword)
        {
            this.SoapEndpoint = soapEndpoint;
            this.SoapUsername = soapUsername;
            this.SoapPassword = soapPassword;
        }


        private bool InitClientCert(byte[] certContent, string certPassword)
        {
            try
            {
                this.SetClientCertificate(new X509Certificate2(certContent, certPassword));
                // A certificate without a private key cannot authenticate the client. It is
                // cleared so that IsInitialized stays false.
                if (!this.ClientCertificate.HasPrivateKey) {
                    this.initErrors = Resources.NoCertPrivateKey;
                    this.SetClientCertificate(null);
                    return false;
                }
            }
            catch (Exception e) {
                this.initErrors = string.Format(Resources.InitErrors7, e.GetType(), e.Message);
                return false;
            }

            // Register our own callback for certificate verification
            if (EvroriaChannel.ValidateServerCert == null) {
                EvroriaChannel.ValidateServerCert = new RemoteCertificateValidationCallback(EvroriaChannel.MyRemoteCertValidation);
            }
            // This replaces the callback for the whole process, so it applies to every HTTPS
            // request made through ServicePointManager, not only this channel's. The delegate is
            // cached statically so each initialization assigns the same instance.
            ServicePointManager.ServerCertificateValidationCallback = EvroriaChannel.ValidateServerCert;

            // Clearing initErrors lets InitializationErrors fall back to checking the individual
            // fields.
            this.initErrors = null; return true;
        }


        /// <summary>
        /// Perform request initialization.
        /// </summary>
        private bool BeginSoapCycle(SoapCommand cmd, string cmdEDocType)
        {
            /**
             * Prepare for as SOAP cycle 
             */
            this.session                       = new EvroriaSession();
            this.session.command               = cmd;
            
            /**
             * Validate command input
             */
            // Validate special input for cmd: GetDocumentsOfType
            if (cmd == SoapCommand.GetDocumentsOfType) {
                this.session.SetCmdDocType(cmdEDocType);
                
                if (!EvroriaValidator.IsValidEDocType(this.session.CmdDocTType)) {
                    this.session.error = Utility.GetError(ErrNo.InvalidDocType, this.session.CmdDocTType);
                    return false;
                }
            }
            
            /**
             * Validate initialization (early checking)
             */
            if (!IsInitialized) {
                this.session.error = Utility.GetError(ErrNo.ChannelNotInit, InitializationErrors);
                return false;
            }
            
            /**
             * Check additional props needed for cmd: RejectDocument
             */
            if (cmd == SoapCommand.RejectDocument) {
                // A rejection also sends mail, so the SMTP host, From address and reject address
                // are all required before any SOAP call is made.
                List<string> extraErrors = new List<string>();
                if (Utility.IsEmpty(this.smtpHost))       { extraErrors.Add(Resources.MissingSmtpHostExtraError); }
                if (Utility.IsEmpty(this.smtpFrom))       { extraErrors.Add(Resources.MissingSmtpFromExtraError); }
                if (Utility.IsEmpty(this.smtpDocRejAddr)) { extraErrors.Add(Resources.MissingSmtpDocRejectExtraError); }
                if (extraErrors.Count > 0) {
                    this.session.error = Utility.GetError(ErrNo.DocRejectNoSetEMail, string.Join(Resources.LineBreak, extraErrors.ToArray()));
                    return false;
                }
            }
            
            /**
             * We are ready to send SOAP requests
             */
            return true;
        }


        /// <summary>
        /// GetDocuments method
        /// </summary>
        public IEvroriaSession GetDocuments(string docType)
        {
            SoapCommand cmd;
            // Convert input to a command
            if (docType == null || string.IsNullOrEmpty(docType = docType.Trim())) {
                cmd = SoapCommand.GetDocuments;
            } else {
                cmd = SoapCommand.GetDocumentsOfType;
            }

            // If the SOAP cycle cannot be initialized, return the session object
            if (!BeginSoapCycle(cmd, docType)) { return this.session; }

            // Command init
            SoapEnvelope cmdBody = new SoapEnvelope(cmd, this.SoapUsername, this.SoapPassword, docType);

            //  Command execution (where assignment occurs in this case)
            this.session.SetSoapRequestEnvelope(cmdBody.GetSoapEnvelope());
            SoapCommandResponse cmdResponse = DoSoapRequest(Resources.SoapContentType, Encoding.UTF8.GetBytes(this.session.SoapRequestEnvelope), true);
            
            // If the result status is not positive, return the session object
            if (this.session.ResultStatus <= 0) {
                return this.session;
            }
            
            if (cmdResponse.Attachments == null) {
            	this.session.error = Utility.GetError(ErrNo.SoapResponseNoAttach);
            	return this.session;
            }
            
            // Check TotalDocsAvailable in the SOAP response (if set) and convert it to a boolean value
            int totalDocs = 0;
            // A missing or non-numeric TotalDocsAvailable parses to 0, so it reports that no more
            // documents are available.
            int.TryParse(cmdResponse.HttpHeaders.GetHeaderValue(Resources.KEY_ResponseParam_TotalDocsAvailable, true), out totalDocs);
            this.session.SetHasMoreDocuments(totalDocs > 0);
                    
            /**
             * Extract available XML documents
             */
            bool extractStatus   = true;
            int  iterCounter     = 0; // Iteration counter
            // History tracking is turned off while each received document is validated and turned
            // back on afterwards. Any exception thrown inside the loop would skip the restore
            // line.
            this.dv.TrackHistory = false;   // No need to log history for each iteration
            
            foreach (SoapMimeAttachment rxDoc in cmdResponse.Attachments)
            {
                iterCounter++;
                // Validate required element values
                if (Utility.IsEmpty(rxDoc.TType) || Utility.IsEmpty(rxDoc.TID)) {
                    this.session.error = Utility.GetError(ErrNo.MimeAttachNoTTypeOrTID, iterCounter);
                    extractStatus           = false;
                    break;
                }
                    
                
                EvroriaDocument T = new EvroriaDocument(rxDoc.TType);
                int docTID = 0;
                // The document id must parse as an int. A value such as "12a" or one beyond Int32
                // range stops extraction with message 221, which reports the 1-based position of
                // the document.
                if (!int.TryParse(rxDoc.TID, out docTID)) {
                    this.session.error = Utility.GetError(ErrNo.MimeAttachBadTID, rxDoc.TID, iterCounter);
                    extractStatus           = false;
                    break;
                }
                T.SetDocId(docTID);
                T.SetCharSet(rxDoc.Charset);
                T.SetFileContent(rxDoc.Content);
               	T.SetFileName(rxDoc.TFileName);
               	T.SetContentType(rxDoc.ContentType);
               	
                /**
                 * Validation (if enabled)
                 */
                if (this.ValidateReceivedDocuments) {
                    this.dv.ValidateEDocumentB(T.DocFileContent, T.DocCharSet, this.doSchemaVal);
                    T.SetValidationErrors(this.dv.LastValidationErrors);
                    T.SetValidationWarnings(this.dv.LastValidationWarnings);
                }
                // Add additional message if validation errors are found
                if (T.HasValidationErrors) {
                    this.session.AddWarning(string.Format(Resources.InvalidEdocumentFound, T.DocTID));
                }
                // Add the new document object to the session
                this.session.AddDocument(T);
            }
            this.dv.TrackHistory = true; // Done with iteration
            
            // Extraction is all or nothing. One bad document drops every document collected so
            // far, so callers never get a partial list.
            if (!extractStatus) { // If something went wrong during extraction, clear all collected documents and flag the session object
                this.session.ClearDocuments(); 
                this.session.ResultStatus = -1;
            }
            
            // Return session data
            return this.session;
        }


        /// <summary>
        /// MarkDocumentReceived
        /// Parameter variante 1: docID           The document ID(TransaksjonsId)
        /// </summary>
        public IEvroriaSession MarkDocumentReceived(int docID)
        {
            // If the SOAP cycle cannot be initialized, return the session object
            if (!BeginSoapCycle(SoapCommand.MarkReceived, null)) { return this.session; }
                        
            return DoMarkAsReceived(docID);
        }


        /**
         * Handle cleanup and MarkAsReceived request
         */
        private IEvroriaSession DoMarkAsReceived(int docID)
        {
            /**
             * Command init and execution
             */
            SoapEnvelope cmdBody = new SoapEnvelope(SoapCommand.MarkReceived, this.SoapUsername, this.SoapPassword, null);
            
            
            cmdBody.AddDocumentInfo(null, docID, null, null);
            
            this.session.SetSoapRequestEnvelope(cmdBody.GetSoapEnvelope());
            DoSoapRequest(Resources.SoapContentType, Encoding.UTF8.GetBytes(this.session.SoapRequestEnvelope), false);
            
            // Return session data
            return this.session;
        }


        /* ***********************************************
         * ***********************************************
         * ***********************************************
         * Begin SendDocument* method section
         *  
         * ***********************************************
         * ***********************************************
         * ***********************************************
         */

        /// <summary>
        /// SendDocumentFP
        /// Parameters: 
        /// variant 0: DocFilePath    Path/filename of the EDocument
        /// variant 0: Charset        One of the permitted charsets
        /// </summary>
        public IEvroriaSession SendDocumentFP(string docFilePath, string charSet)
        {
            // The validator keeps the last validated document. SendContent reads its type and
            // content, so validation must always come before sending on the same instance.
            if (this.dv.ValidateEDocumentFP(docFilePath, charSet, this.doSchemaVal)) {
                return SendContent(dv, Path.GetFileName(docFilePath));
            } else {
                return BuildLocalValidationErrorResponse();
            }
        }


        /// <summary>
        /// SendDocumentB
        /// Parameter variant 1:  DocContent   The content of the file as a byte array
        /// </summary>
        public IEvroriaSession SendDocumentB(byte[] docContent, string charSet, string fileName)
        {
            if (this.dv.ValidateEDocumentB(docContent, charSet, this.doSchemaVal)) {
                return SendContent(dv, fileName);
            } else {
                return BuildLocalValidationErrorResponse();
            }
        }



        /// <summary>
        /// SendDocumentT
        /// Parameter variant 3:  DocText      The content of the file as a string
        /// </summary>
        public IEvroriaSession SendDocumentT(string docText, string fileName)
        {
            if (this.dv.ValidateEDocumentT(docText, this.doSchemaVal)) {
                return SendContent(dv, fileName);
            } else {
                return BuildLocalValidationErrorResponse();
            }
        }


        /* 
         * Create IEvroriaSession object for the case where validation failed (no attempt on sending)
         */
        private IEvroriaSession BuildLocalValidationErrorResponse()
        {
            // A new session is created so no state is carried over from an earlier cycle. No
            // request is sent.
            this.session                       = new EvroriaSession();
            this.session.command               = SoapCommand.SendDocument;
            this.session.error                 = Utility.GetError(ErrNo.DocValidationFailed, dv.LastValidationErrors);
            return this.session;
        }


        private IEvroriaSession SendContent(EvroriaValidator TD, string fileName)
        {
            // If the SOAP cycle cannot be initialized, return the session object
            if (!BeginSoapCycle(SoapCommand.SendDocument, TD.LastValidationEDocType)) { return this.session; }
                        
            /**
             * Command init 
             */
            SoapEnvelope cmdBody = new SoapEnvelope(SoapCommand.SendDocument, this.SoapUsername, this.SoapPassword, TD.LastValidationEDocType);
            
            cmdBody.AddDocumentInfo(TD.LastValidationEDocType, 0, fileName, Resources.UploadCharSet);
            
            this.session.SetSoapRequestEnvelope(cmdBody.GetSoapEnvelope());
            
            /**
             * If the EDocument contained warnings upon validation, convert the warnings
             * to a string value and save them in the EvroriaSession object for later retrieval
             */
            if (TD.LastValidationHasWarnings) {
                this.session.AddWarning(string.Format(Resources.LocalEdocumentValidationWarningsFound, TD.LastValidationWarnings));
            }
            
            /**
             * Prepare the complete payload data for sending. A multipart/related message
             * is formed, containing one section holding the SOAP envelope (serialized) and
             * one section containing the EDocument as a MIME attachment.
             */
            string mimeBoundary = Resources.MIMESectionBoundaryPrefix + Guid.NewGuid().ToString(); 
            // The Content-Type header is built from the quoted boundary, and the same boundary
            // with leading dashes separates the parts. The GUID makes the boundary unique for each
            // request.
            string contentType  = string.Format(Resources.MultipartContentTypeFormat, mimeBoundary);
            mimeBoundary        = Resources.MIMESectionDashes + mimeBoundary;
            
            // The order matters: boundary, SOAP part headers, envelope, boundary, document part
            // headers, document, then the closing boundary. The receiving side splits the parts on
            // the boundary.
            StringBuilder T     = new StringBuilder(mimeBoundary);
            T.Append(Resources.LineBreak);
            T.Append(Resources.MIME_ContentTypeSOAP);
            T.Append(Resources.MIME_ContentTransferEncoding);
            T.Append(Resources.LineBreak);
            T.Append(this.session.SoapRequestEnvelope);
            T.Append(Resources.LineBreak);
            T.Append(mimeBoundary);
            T.Append(Resources.LineBreak);
            T.Append(Resources.MIME_ContentTypeEDoc);
            T.Append(Resources.MIME_ContentTransferEncoding);
            T.Append(Resources.LineBreak);
            T.Append(TD.DocFileContent);
            T.Append(Resources.LineBreak);
            T.Append(mimeBoundary);
            T.Append(Resources.MimeSectionFinishDashes);
            
            DoSoapRequest(contentType, Encoding.UTF8.GetBytes(T.ToString()), false);
            // Flag the session if the request succeeded with the expected receipt status
            if (this.session.ResultStatus == -1 && this.session.SoapResponseTStatus == Resources.SendDocument_RejectedReceiptStatus) {
                this.session.SetDocumentRejected(true);
            }
            
            // Return session data
            return this.session;
        }


        /* ***********************************************
        * ***********************************************
        * ***********************************************
        * End SendDocument* method section
        *  
        * ***********************************************
        * ***********************************************
        * ***********************************************
        */


        private SoapCommandResponse DoSoapRequest(string contentType, byte[] requestBody, bool doParseBody)
        {
            // ResultStatus walks through stages: -4 means no connection was made, -3 means some
            // HTTP response arrived, -1 means a SOAP receipt was parsed, and 0 or 1 is the final
            // outcome. Each early return leaves the last stage reached, and callers test these
            // values.
            this.session.ResultStatus = -4; // Assume we cannot get a connection
            HttpWebRequest req;
            try {
                req = (HttpWebRequest) WebRequest.Create(SoapEndpoint);
            } catch (Exception e) {
                this.session.error = Utility.GetError(ErrNo.HttpErrCreateRequest, e.GetType(), e.Message); 
                return null;
            }
            req.ClientCertificates.Add(this.ClientCertificate);
            req.UserAgent        = HttpUserAgent;
            req.Method           = Resources.HTTP_Method;
            req.ContentType      = contentType;
            req.ContentLength    = requestBody.Length;
            // The properties hold seconds and HttpWebRequest expects milliseconds. For example,
            // the default of 30 becomes 30000.
            req.Timeout          = this.httpTimeout * 1000;
            req.ReadWriteTimeout = this.rwTimeout   * 1000;
            // Keep-Alive and Expect: 100-continue are both turned off, so each request opens a
            // fresh connection and sends its body at once without waiting for an interim reply.
            req.KeepAlive        = false;
            req.ServicePoint.Expect100Continue = false;
            
            // Additional step: Collect HTTP request headers
            foreach (string key in req.Headers.AllKeys) {
                this.session.SetHttpRequestHeaders(this.session.HttpRequestHeaders + string.Format(Resources.HTTP_RequestHeader_NameValuePair, key, req.Headers[key]));
            }
            this.session.SetHttpRequestText(Encoding.UTF8.GetString(requestBody));
            
            /**
             * Write request
             */
            Stream stream = null;
            try {
                stream = req.GetRequestStream(); 
                stream.Write(requestBody, 0, requestBody.Length); 
                
                // Additional step: Collect HTTP request headers
                this.session.SetHttpRequestHeaders(null);  // Clean up (if we have requestion header values from a previous cycle)
                foreach (string key in req.Headers.AllKeys) {
                    this.session.SetHttpRequestHeaders(this.session.HttpRequestHeaders + string.Format(Resources.HTTP_RequestHeader_NameValuePair, key, req.Headers[key]));
                }
            } catch (Exception e) {
                this.session.error = Utility.GetError(ErrNo.HttpErrWriteStream, e.GetType(), e.Message); 
                return null;
            } finally { if (stream != null) { stream.Dispose(); } }

            /**
             * Read response
             */
            HttpWebResponse res = null;
            try { res = (HttpWebResponse) req.GetResponse(); }
            catch (Exception e) {
                this.session.error = Utility.GetError(ErrNo.HttpErrGetResponse, e.GetType(), e.Message);
                // Headers and body are captured only when the server really answered. The status
                // is raised to -3 only if both were read, and otherwise stays -4.
                if (e is WebException && req.HaveResponse) { 
                    WebException we = (WebException) e;
                    if (we.Response != null) {
                        // Additional step: Collect HTTP response headers
                        if (we.Response.Headers != null) {
                            foreach (string key in we.Response.Headers.AllKeys) {
                                this.session.SetHttpResponseHeaders(this.session.HttpResponseHeaders + string.Format(Resources.HTTP_ResponseHeader_NameValuePair, key, we.Response.Headers[key]));
                            }
                        }
                        try {
                            // Only a declared positive Content-Length is read. A chunked or
                            // unknown length (-1) leaves the response text unset.
                            if (we.Response.ContentLength > 0) {
                                this.session.SetHttpResponseText(Encoding.UTF8.GetString(Utility.GetData(we.Response.GetResponseStream(), 8)));
                            }
                            we.Response.Close();
                        } catch {} // If an error occurs (most probable reason is that the response is empty): Proceed with the original exception

                        if (this.session.HttpResponseHeaders != null && this.session.HttpResponseText != null) { // If we really read any content
                            this.session.ResultStatus = -3; // Mark the error code
                        }
                    }
                }
                return null;
            }

            // If we reach this point... 
            this.session.ResultStatus = -3; // Assume we have some sort of response from the server

            // Additional step: Collect HTTP response headers
            foreach (string key in res.Headers.AllKeys) {
                this.session.SetHttpResponseHeaders(this.session.HttpResponseHeaders + string.Format(Resources.HTTP_ResponseHeader_NameValuePair, key, res.Headers[key]));
            }

            if (res.StatusCode != HttpStatusCode.OK) { // OK = 200
                this.session.error = Utility.GetError(ErrNo.HttpBadResponseStatus, res.StatusCode, res.StatusDescription);
                try {
                    this.session.SetHttpResponseText(Encoding.UTF8.GetString(Utility.GetData(res.GetResponseStream(), 8)));
                } catch {}
                res.Close();
                return null;
            }
            
            SoapCommandResponse T = new SoapCommandResponse(res);
            res.Close();
            
            this.session.SetHttpResponseText(T.HttpResponseText);
            this.session.SetSoapResponseEnvelope(T.EnvelopeText);
            
            /**
             * Finalize
             */
            if (T.IsParseFailed) {
            	this.session.error = Utility.GetError(ErrNo.HttpParseResponseFailed, T.ParseError);
            	return null;
            }
            
            this.session.ResultStatus = -1;
            this.session.SetSoapResponseStatus(T.Envelope.TStatus);
            this.session.SetSoapResponseMessage(T.Envelope.TMessage);
            
            int tStatus = 0;
            if (!int.TryParse(this.session.SoapResponseTStatus, out tStatus)) {
            	this.session.error = Utility.GetError(ErrNo.SoapBadStatusCode, 
            	    this.session.SoapResponseTStatus, this.session.SoapResponseTMessage);
            } else {
            	// A receipt status of 0 only counts as success (ResultStatus 0) when the body is
            	// parsed, as in GetDocuments. For other commands 0 and -1 are both reported as
            	// message 251, and only 1 counts as success.
            	if (tStatus == -1 || tStatus == 0) {
            		if (tStatus == 0 && doParseBody) {
            			this.session.ResultStatus = 0;
            		} else {
                		this.session.error = Utility.GetError(ErrNo.SoapStatusFailed, 
                		    tStatus, this.session.SoapResponseTMessage);	
            		}
            	} else if (tStatus == 1) {
            		this.session.ResultStatus = 1;
            	} else {
                	this.session.error = Utility.GetError(ErrNo.SoapBadStatusCode, 
                	    tStatus, this.session.SoapResponseTMessage);
            	}
            }
            
            return T;
        }


        /// <summary>
        /// RejectDocument method
        /// Parameter variant 1: docID            The document ID
        /// Parameter variant 2: reason           The rejection reason
        /// Parameter variant 3: attachPath       (Optional) Path to rejection attachment
        /// </summary>
        public IEvroriaSession RejectDocument(int docID, string reason, string attachPath)
        {
            return RejectDocument(docID, reason, attachPath, null, null);
        }
        
        /// <summary>
        /// RejectDocumentT
        /// Parameter variant 3: attachName       (Optional) Attachment filename
        /// Parameter variant 3: attach           (Optional) Attachment contents (a string)
        /// </summary>
        public IEvroriaSession RejectDocumentT(int docID, string reason, string attachName, string attachContent)
        {
            return RejectDocument(docID, reason, null, attachName, attachContent);
        }        
        
        /// <summary>
        /// Finalization and the overloaded version
        /// </summary>
        private IEvroriaSession RejectDocument(int docID, string reason, string attachPath, string attachName, string attachContent)
        {
            // If the SOAP cycle cannot be initialized, return the session object
            if (!BeginSoapCycle(SoapCommand.RejectDocument, null)) { return this.session; }
            
            if (Utility.IsEmpty(reason)) { // Reason cannot be empty
                this.session.error = Utility.GetError(ErrNo.DocRejectNoReason);
                return this.session;
            }
            
            // An attachment path takes precedence over attachName and attachContent, and the file
            // is read as text. Content given without a name gets the default filename.
            if (!Utility.IsEmpty(attachPath)) {
                if (File.Exists(attachPath)) { 
                    attachContent = File.ReadAllText(attachPath);
                    attachName    = Path.GetFileName(attachPath);
                } else {
                    this.session.error = Utility.GetError(ErrNo.DocRejectNoAttach, attachPath);
                    return this.session;
                }
            
            } else if (!string.IsNullOrEmpty(attachContent)) {
                if (Utility.IsEmpty(attachName)) {
                    attachName = Resources.DefaultDocumentFilename;
                }
            
            } else { // With no valid attachment, ignore the values set for attachPath, attachName and attachContent
                // A null attachName is the signal checked later when the notice is sent: no
                // attachment is added and no AttachName row is written.
                attachName = null; // Signal that all attachment elements should be omitted
            }
                        
            // The document is marked received on the server before the e-mail notice is sent. If
            // the mail then fails, the mark is not undone, and the session reports -1 with the
            // SMTP message.
            DoMarkAsReceived(docID);
            
            // Success here is exactly 1. MarkReceived never parses the body, so a receipt status
            // of 0 does not count as success.
            if (this.session.ResultStatus != 1) { // If something went wrong during rejection, return the session object
                return this.session;
            }            
            
            if (!SendDocumentRejectionNotice(docID, reason, attachName, attachContent)) { // The component message is already added
                this.session.ResultStatus = -1;
            }
            
            return this.session;
        }


        /// <summary>
        /// Send document rejection notification by SMTP
        /// </summary>
        private bool SendDocumentRejectionNotice(int docID, string reason, string attachName, string attachContent)
        {
            MemoryStream mStr = null;
            try {
                // Disposing the message disposes its attachments. mStr is disposed again in
                // finally so it is released even if building the message throws.
                using (MailMessage M = new MailMessage()) {
                    M.To.Add(this.SmtpDocRejectAddress);
                    M.From = new MailAddress(this.SmtpFromAddress, this.SmtpFromName, Encoding.UTF8); 
                    M.ReplyTo = new MailAddress(this.SmtpReplyAddress);
                    M.Subject = string.Format(Resources.SMTP_Header_Subject, this.SoapUsername, docID);
                    M.Body = BuildSmtpDocumentRejectionNoticeBody(docID, reason, attachName);
                    M.IsBodyHtml = true;
                    M.BodyEncoding = Encoding.UTF8;
                    M.Priority = MailPriority.High;
                    
                    if (attachName != null) {
                        string fileName   = Path.GetFileName(attachName);
                        mStr = new MemoryStream(Encoding.UTF8.GetBytes(attachContent));
                        M.Attachments.Add(new Attachment(mStr, fileName));
                    }
                    using SmtpClient S = new SmtpClient(SmtpHost, SmtpPort);
                    // Explicit credentials are used only when a non-empty username and a non-null
                    // password are both set. Otherwise the client's default credential behavior
                    // applies.
                    if (!Utility.IsEmpty(SmtpUsername) && SmtpPassword != null) {
                        NetworkCredential AC = new NetworkCredential(SmtpUsername, SmtpPassword);
                        S.UseDefaultCredentials = false;
                        S.Credentials = AC;
                    }
                    // The timeout is in milliseconds. It is fixed here and does not depend on
                    // HttpTimeout.
                    S.Timeout = 20000; // 20 seconds
                    S.Send(M);
                }
            }
            catch (SmtpException SE) {
                this.session.error = Utility.GetError(ErrNo.SendDocRejectErrSmtp, SE.StatusCode, SE.Message);
                return false;
            }
            catch (Exception e) {
                this.session.error = Utility.GetError(ErrNo.SendDocRejectErr, e.GetType(), e.Message);
                return false;
            }
            finally {
                if (mStr != null) { mStr.Dispose(); }
            }
            
            return true;
        }


        /// <summary>
        /// Build the SMTP message body
        /// </summary>
        private string BuildSmtpDocumentRejectionNoticeBody(int docID, string reason, string attachName)
        {
            StringBuilder T = new StringBuilder();
            
            T.Append(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">");
            T.Append(@"<html xmlns=""http://www.w3.org/1999/xhtml"">");
            T.Append(@"<head><title>");
            T.Append(@"Evroria.IxraRix.EvroriaChannel::RejectDocument(...)");
            T.Append(@"</title>");
            T.Append("<style>");
            T.Append("body { font-family: Consolas, monospace; font-size:18px; }");
            T.Append("</style>");
            T.Append("</head>");
            T.Append(@"<body>");

            T.Append(string.Format(@"Application ""EvroriaChannel.RejectDocument"" accessed from <a href=""{0}"">{0}</a><table cellpadding=""3"">", "http://vendor.example"));
            // The values are inserted into the HTML without encoding, so markup characters in the
            // reason or username become part of the body.
            T.Append(@"<tr><td><b>SoapUsername</b></td><td>" + this.SoapUsername + @"</td></tr>");
            T.Append(@"<tr><td><b>DocTid</b></td><td>" + docID + @"</td></tr>");            
            T.Append(@"<tr><td><b>AttchContent</b></td><td><pre>" + reason + @"</pre></td></tr>");
            if (attachName != null) {
                T.Append(@"<tr><td><b>AttachName</b></td><td>" + Path.GetFileName(attachName) + @"</td></tr>");
            }
            T.Append(@"</table>");
            T.Append(@"</body>");
            T.Append(@"</html>");
            return T.ToString();
        }
        
        /**
         * Always validate server certificates
         */
        private static bool MyRemoteCertValidation(object o, X509Certificate X, X509Chain C, SslPolicyErrors E) {
            // The certificate is accepted only when the platform found no chain, name or
            // availability errors.
            return E == SslPolicyErrors.None;
        }
    }
    #endregion
}
