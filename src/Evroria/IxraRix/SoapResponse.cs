/*
 * Turns an HttpWebResponse whose body is a multipart/related MIME message into a parsed SOAP
 * envelope plus raw attachments. The constructor copies the headers and buffers the whole body. It
 * then runs ParseHeader to find the boundary, ParseMimeParts to split the parts, and
 * VerifyEnvelope to parse the first part with SoapEnvelope. Any failing step sets ParseError and
 * stops, leaving later properties null. SoapMimeAttachment derives its content type, charset and
 * T- fields from its own header block. HeadersCollection stores header pairs and supports
 * case-insensitive lookup.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;

namespace Evroria.IxraRix
{
    internal class SoapCommandResponse
    {
        string _envelopeText;
        string _mimeBoundary;
        public HeadersCollection HttpHeaders { get; private set; }
        public string ContentType { get; private set; }
        public string EnvelopeHeaders { get; private set; }
        public SoapEnvelope Envelope { get; private set; }
        public string ParseError { get; private set; }
        /// <summary>
        /// Stays null unless at least one part follows the envelope, so callers must check for null
        /// before using it.
        /// </summary>
        public List<SoapMimeAttachment> Attachments { get; private set; }

        byte[] _responseContent;
        /// <summary>
        /// Decodes the raw body as UTF-8 whatever charset was declared. It is null if reading the
        /// stream failed.
        /// </summary>
        public string HttpResponseText {  get { return (_responseContent==null ? null:Encoding.UTF8.GetString(_responseContent)); } }
        /// <summary>Envelope text from Response envelope or Envelope parsed from _envelopeText</summary>
        public string EnvelopeText  {  get { return (Envelope != null ? Envelope.ParsedText : _envelopeText); } }
        public bool IsParseFailed { get { return ParseError != null; } }

        public SoapCommandResponse(HttpWebResponse httpResponse)
        {            
            HttpHeaders = new HeadersCollection();
            foreach (string header in httpResponse.Headers.AllKeys)
            {
                HttpHeaders.AddHeader(header, httpResponse.Headers[header]);
            } 
            try
            {
                using (Stream sResp = httpResponse.GetResponseStream())
                {
                    // The whole body is buffered in memory because the boundary search runs over
                    // this byte array.
                    _responseContent = Utility.GetData(sResp, 8);
                }
            }
            catch (Exception ex)
            {
                ParseError = string.Format("Failed to read HTTP response stream: [{0}]{1}", ex.GetType(), ex.Message);
                return;
            }
            // HttpWebResponse reports ContentLength as -1 when no length was declared, so this
            // check only fires when a declared length was not reached.
            if (_responseContent.Length < httpResponse.ContentLength)
            {
                ParseError = "Incomplete HTTP response content received";
                return;
            }
            // Order matters: ParseMimeParts needs the boundary from ParseHeader, and
            // VerifyEnvelope needs the envelope text from ParseMimeParts.
            if (!ParseHeader())
            {                
                return;
            }
            if (!ParseMimeParts())
            {
                return;
            }
            VerifyEnvelope();
        }

        /// <summary>Parse and verify response HTTP Content-Type header and extract Boundary</summary>
        bool ParseHeader()
        {            
            // HTTP header names are matched ignoring case.
            if (!HttpHeaders.ContainsHeader("Content-Type", false))
            {
                ParseError = "HTTP response does not have [Content-Type] header";
                return false;
            }
            string[] chunks = Utility.SplitQuotedParts(HttpHeaders.GetHeaderValue("Content-Type", false), ';');            
            // The first chunk must be the media type itself, compared ignoring case.
            if (!chunks[0].Equals("multipart/related", StringComparison.OrdinalIgnoreCase))
            {
                ParseError = "HTTP response content is not declared as [multipart/related] MIME message";
                return false;
            }
            ContentType = chunks[0];
            foreach (string chunk in chunks)
            {
                if (chunk.ToLower().StartsWith("boundary=", StringComparison.OrdinalIgnoreCase) && chunk.Length > 9)
                {
                    // For example, the chunk boundary="b1" becomes "b1" once the 9-character
                    // prefix and quotes are removed. The Length > 9 test skips an empty value, and
                    // if several chunks match, the last one wins.
                    _mimeBoundary = chunk.Substring(9).Trim().TrimStart('"').TrimEnd('"').Trim();
                }
            }
            if (_mimeBoundary == null)
            {
                ParseError = "HTTP response [Content-Type] header does not contain MIME message boundery ID";
                return false;
            }
            return true;
        }

        /// <summary>Separate SOAP envelope and all attachments (if any)</summary>
        bool ParseMimeParts()
        {
            // The search pattern is "--" plus the boundary in ASCII. Every occurrence is recorded,
            // including the closing delimiter, whose first bytes are the same.
            List<byte> lSearch = new List<byte>();
            lSearch.AddRange(Encoding.ASCII.GetBytes("--"));
            lSearch.AddRange(Encoding.ASCII.GetBytes(_mimeBoundary));
            byte[] barrSearch = lSearch.ToArray();
            int bCntSrch = barrSearch.Length;
            List<int> lSrchPos = new List<int>();
            int retIndex = -1;
            int startIndex = 0;
            while (true)
            {
                retIndex = Utility.IndexOfBytes(_responseContent, barrSearch, startIndex);
                if (retIndex == -1)
                {
                    break;
                }
                lSrchPos.Add(retIndex);
                // The search resumes after the match, so occurrences never overlap.
                startIndex = retIndex + bCntSrch;
            }
            // n markers enclose n-1 parts. The first part is the envelope and the rest are
            // attachments, so at least two markers are required and the list is created only above
            // two.
            if (lSrchPos.Count < 2)
            {
                ParseError = "HTTP response does not contain valid MIME message";
                return false;
            }
            if (lSrchPos.Count > 2)
            {
                Attachments = new List<SoapMimeAttachment>();
            }
            byte[] headerTerminator = new byte[] { 13, 10, 13, 10 }; // <CR><LF><CR><LF>
            for (int i = 1; i < lSrchPos.Count; i++)
            {
                // The +2 skips the CRLF ending the delimiter line. With boundary "b1" (pattern
                // "--b1", 4 bytes) at offset 0, the part headers start at 6.
                int partStarts = lSrchPos[i - 1] + bCntSrch + 2;
                retIndex = Utility.IndexOfBytes(_responseContent, headerTerminator, partStarts);
                // A blank line found after the next marker belongs to a later part, so this part
                // has no header end of its own.
                if (retIndex == -1 || retIndex > lSrchPos[i])
                {
                    ParseError = "HTTP response does not contain valid MIME message";
                    return false;
                }
                if (i == 1)
                {                    
                    // Headers are read as ASCII. The body's charset comes from the envelope part's
                    // own Content-Type and falls back to utf-8 when missing or invalid.
                    EnvelopeHeaders = Encoding.ASCII.GetString(_responseContent, partStarts, retIndex - partStarts);
                    HeadersCollection hRespEnv = new HeadersCollection(EnvelopeHeaders);
                    string encodingName = Utility.ExtractCharset(hRespEnv.GetHeaderValue("Content-Type", false));
                    if (!Utility.IsValidCharset(encodingName))
                    {
                        encodingName = "utf-8";
                    }                    
                    // The body starts after the 4-byte CRLFCRLF, and the CRLF before the next
                    // delimiter is excluded. With the terminator at 20 and the next marker at 50,
                    // bytes 24 to 47 are decoded, a length of 24.
                    _envelopeText = Encoding.GetEncoding(encodingName).GetString(_responseContent, retIndex + 4, lSrchPos[i] - retIndex - 6);
                }
                else
                {
                    SoapMimeAttachment attach = new SoapMimeAttachment();
                    // Assigning HeaderBlock also parses the headers and fills every derived
                    // property of the attachment.
                    attach.HeaderBlock = Encoding.ASCII.GetString(_responseContent, partStarts, retIndex - partStarts);
                    int contentLength = lSrchPos[i] - retIndex - 6; // the CR LF before a boundary belongs to it
                    attach.Content = new byte[contentLength];
                    Array.Copy(_responseContent, retIndex + 4, attach.Content, 0, contentLength);
                    Attachments.Add(attach);
                }
            }
            return true;
        }

        /// <summary>
        /// Runs only after a successful MIME split. It copies the envelope's ParseError, so a
        /// parsed envelope with any T-Status leaves the response marked as not failed.
        /// </summary>
        void VerifyEnvelope()
        {
            Envelope = new SoapEnvelope();
            if (!Envelope.ParseResponseEnvelope(_envelopeText))
            {
                ParseError = Envelope.ParseError;
            }
        }
    }

    internal class SoapMimeAttachment
    {
        string _headerBlock;
        public string ContentType { get; private set; }
        public string Charset { get; private set; }
        public string TType { get; private set; }
        public string TID { get; private set; }
        public string TFileName { get; private set; }
        public HeadersCollection Headers { get; private set; }
        public byte[] Content { get; set; }
        /// <summary>
        /// The setter rebuilds Headers and all derived fields. Charset prefers the Content-Type
        /// charset parameter, then a T-Char-Set header matched case-sensitively, then utf-8. The T-
        /// fields are matched case-sensitively too, and a '?' in the file name becomes '_'.
        /// </summary>
        public string HeaderBlock
        {
            get { return _headerBlock; }
            set
            {
                _headerBlock = value;
                Headers = new HeadersCollection(value);
                ContentType = Utility.ExtractContentType(Headers.GetHeaderValue("Content-Type", false));
                Charset = Utility.ExtractCharset(Headers.GetHeaderValue("Content-Type", false));
                if (!Utility.IsValidCharset(Charset))
                {
                    Charset = Headers.GetHeaderValue("T-Char-Set", true);
                    if(!Utility.IsValidCharset(Charset))
                        Charset = "utf-8";
                }
                TType = Headers.GetHeaderValue("T-Type", true);
                TID = Headers.GetHeaderValue("T-ID", true);
                TFileName = Headers.GetHeaderValue("T-Filename", true);
                if (TFileName != null)
                {
                    TFileName = TFileName.Replace('?', '_');
                }
            }
        }
        /// <summary>
        /// Reports 0 when no content has been assigned.
        /// </summary>
        public int ContentLength
        {
            get { return (Content == null ? 0 : Content.Length); }
        }
    }

    /// <summary>Collection of HTTP headers with unique keys.<br/>
    /// Keys are compared case-sensitively unless requested otherwise</summary>
    internal class HeadersCollection
    {
        /// <summary>
        /// Keys are stored trimmed. Dictionary.Add throws ArgumentException if the same trimmed
        /// name arrives twice, whether through one block or through AddHeader.
        /// </summary>
        Dictionary<string, string> _collection = new Dictionary<string, string>();
        public HeadersCollection()
        {
        }

        public HeadersCollection(string headers /* raw headers with line breaks, like HeaderBlock */)
        {
            if (headers == null)
                return;
            // Empty lines are dropped, and lines without a colon are ignored. Splitting at the
            // first colon only keeps colons in values, so "T-Filename: a:b" gives key "T-Filename"
            // and value "a:b".
            string[] lheaders = headers.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lheaders)
            {
                string[] lh = line.Split(new char[] { ':' }, 2);
                if (lh.Length == 2)
                {
                    _collection.Add(lh[0].Trim(), lh[1].Trim());
                }
            }
        }

        public void AddHeader(string name, string value)
        {
            // A pair is silently skipped when either the name or the value is null.
            if ((name != null) && (value != null))
            {
                _collection.Add(name.Trim(), value.Trim());
            }
        }

        public bool ContainsHeader(string name, bool caseSensitive)
        {
            if (name == null)
                return false;
            name = name.Trim();
            if (caseSensitive)
            {
                return _collection.ContainsKey(name);
            }
            else
            {
                // The case-insensitive path scans every key and compares lower-cased forms.
                foreach (string key in _collection.Keys)
                {
                    if (key.ToLower() == name.ToLower())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Walks entries in enumeration order and returns the first exact match or, when
        /// caseSensitive is false, the first match ignoring case. It returns null when no entry
        /// matches.
        /// </summary>
        public string GetHeaderValue(string name, bool caseSensitive)
        {
            if (name == null)
                return null;
            name = name.Trim();
            foreach (KeyValuePair<string, string> kpr in _collection)
            {
                if (kpr.Key == name)
                {
                    return kpr.Value;
                }
                else 
                    if (!caseSensitive && kpr.Key.ToLower() == name.ToLower())
                    {
                        return kpr.Value;
                    }
            }
            return null;
        }
    }
}
