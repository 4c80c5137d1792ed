/*
 * Maps numeric error codes to message templates and builds Error objects holding the code and the
 * final text. ErrNo holds the codes in ranges: 1xx for channel and document checks, 2xx for HTTP,
 * MIME and SOAP, and 3xx for rejection notices. ErrorDictionary registers every code with its
 * template and expected argument count when it is constructed. GetError then looks up a code,
 * checks the argument count and formats the text. For an unknown code or mismatched arguments it
 * does not throw; it falls back to a marked message instead.
 */
using System;
using System.Collections.Generic;

namespace Evroria.IxraRix
{
    /// <summary>
    /// Only a container of constants. Each value is a key in ErrorDictionary, so a new code needs a
    /// matching Add there, or GetError returns the "No definition" text for it.
    /// </summary>
    internal struct ErrNo
    {
        public const int ChannelNotInit     = 100;
        public const int InvalidDocType     = 101;
        public const int DocValidationFailed = 102;

        public const int HttpErrCreateRequest = 200;
        public const int HttpErrWriteStream = 201;
        public const int HttpErrGetResponse = 202;
        public const int HttpBadResponseStatus = 203;
        public const int HttpParseResponseFailed = 210;

        public const int MimeAttachNoTTypeOrTID  = 220;
        public const int MimeAttachBadTID = 221;

        public const int SoapBadStatusCode     = 250;
        public const int SoapStatusFailed      = 251;
        public const int SoapResponseNoAttach  = 252;

        public const int DocRejectNoSetEMail = 300;
        public const int DocRejectNoReason   = 301;       
        public const int DocRejectNoAttach   = 302;
        public const int SendDocRejectErrSmtp = 310;
        public const int SendDocRejectErr    = 311;
    }

    /// <summary>
    /// Pairs a string.Format template with the number of arguments GetError must receive before it
    /// formats the template.
    /// </summary>
    internal class ErrItemDef
    {
        public string MessageTemplate { get; private set; }
        public int ParameterCount { get; private set; }
        public ErrItemDef(string messageTemplate, int parameterCount)
        {
            MessageTemplate = messageTemplate;
            ParameterCount = parameterCount;
        }
    }

    /// <summary>
    /// Immutable result: the requested code plus the text GetError produced for it.
    /// </summary>
    internal class Error
    {
        public int Number { get; private set; }
        public string Message { get; private set; }
        public Error(int number, string message)
        {
            Number = number;
            Message = message;
        }
    }

    internal class ErrorDictionary
    {
        /// <summary>
        /// Keyed by ErrNo value. Dictionary.Add throws ArgumentException on a repeated key, so two
        /// constants sharing a value would make the constructor throw.
        /// </summary>
        private Dictionary<int, ErrItemDef> errDictList = new Dictionary<int, ErrItemDef>();

        public ErrorDictionary()
        {
            errDictList.Add(ErrNo.ChannelNotInit, new ErrItemDef("Channel not initialized for communication:\r\n{0}", 1));
            errDictList.Add(ErrNo.InvalidDocType, new ErrItemDef("Invalid document type [{0}]", 1));
            errDictList.Add(ErrNo.DocValidationFailed, new ErrItemDef("Document validation failed:\r\n[{0}]", 1));

            errDictList.Add(ErrNo.HttpErrCreateRequest, new ErrItemDef("Failed to create HTTP request: [{0}]{1}", 2));
            errDictList.Add(ErrNo.HttpErrWriteStream, new ErrItemDef("Error writing to HTTP request stream: [{0}]{1}", 2));
            errDictList.Add(ErrNo.HttpErrGetResponse, new ErrItemDef("Failed to get HTTP response: [{0}]{1}", 2));
            errDictList.Add(ErrNo.HttpBadResponseStatus, new ErrItemDef("Invalid HTTP response status [{0}]: {1}", 2));
            errDictList.Add(ErrNo.HttpParseResponseFailed, new ErrItemDef("Failed to parse SOAP HTTP response:\r\n{0}", 1));

            errDictList.Add(ErrNo.MimeAttachNoTTypeOrTID, new ErrItemDef("SOAP response MIME attachment #{0} headers does not contain T-Type and/or T-ID", 1));            
            errDictList.Add(ErrNo.MimeAttachBadTID, new ErrItemDef("Can not parse document ID [{0}] as integer number in SOAP response MIME attachment #{1} (T-ID header field)", 2));            
            
            errDictList.Add(ErrNo.SoapBadStatusCode, new ErrItemDef("Invalid SOAP response status code [{0}]\r\nSOAP message: [{1}]", 2));
            errDictList.Add(ErrNo.SoapStatusFailed, new ErrItemDef("SOAP status code [{0}]: {1}", 2));
            errDictList.Add(ErrNo.SoapResponseNoAttach, new ErrItemDef("SOAP response has no document attachments", 0));

            errDictList.Add(ErrNo.DocRejectNoSetEMail, new ErrItemDef("Properties not set for rejected document email notification: {0}", 1));
            errDictList.Add(ErrNo.DocRejectNoReason, new ErrItemDef("Document rejection reason not provided", 0));
            errDictList.Add(ErrNo.DocRejectNoAttach, new ErrItemDef("Attachment file [{0}] for rejected document not found", 1));
            errDictList.Add(ErrNo.SendDocRejectErrSmtp, new ErrItemDef("Error sending document rejection notification, SMTP status [{0}]: {1}", 2));
            errDictList.Add(ErrNo.SendDocRejectErr, new ErrItemDef("Error sending document rejection notification: [{0}]{1}", 2));
        }

        /// <summary>
        /// The default text already holds the code, so an unregistered number still yields a usable
        /// Error carrying that same number.
        /// </summary>
        public Error GetError(int errorNo, params object[] errorPrm)
        {
            string errMsg = string.Format("No definition for error # [{0}]", errorNo);
            ErrItemDef errItem;
            if (errDictList.TryGetValue(errorNo, out errItem))
            {
                try
                {
                    // With params, this is null only when a caller passes null explicitly. A call
                    // with no arguments gives an empty array, which matches the zero-count
                    // templates, e.g. GetError(ErrNo.DocRejectNoReason).
                    if (errorPrm != null)
                    {
                        // For example, SoapStatusFailed expects 2 arguments. Passing only one
                        // returns the raw template with the marker appended, rather than letting
                        // string.Format fail on the missing {1}.
                        if (errItem.ParameterCount == errorPrm.Length)
                        {
                            errMsg = string.Format(errItem.MessageTemplate, errorPrm);
                        }
                        else
                        {
                            errMsg = errItem.MessageTemplate + " [!WRONG NUMBER OF ERROR MESSAGE PARAMETERS!]";
                        }
                    }
                    else
                    {
                        errMsg = errItem.MessageTemplate;
                    }
                }
                catch
                {
                    // string.Format can still throw FormatException when the template and
                    // arguments disagree in other ways. The unformatted template is kept so that
                    // building an error message never throws itself.
                    errMsg = errItem.MessageTemplate + " [!PROBLEM IN ERROR MESSAGE CONSTRUCT!]";
                }
            }
            return new Error(errorNo, errMsg);
        }
    }
}
