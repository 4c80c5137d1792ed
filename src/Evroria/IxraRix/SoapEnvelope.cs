/*
 * Builds the XML text of an outgoing SOAP request and reads the status from a SOAP response. For a
 * request, the four-argument constructor fixes the command, credentials and document type.
 * AddDocumentInfo may queue document details, and GetSoapEnvelope then writes only the body
 * elements that command needs. For a response, the parameterless constructor is used and
 * ParseResponseEnvelope fills TStatus, TMessage and ParsedText, or sets ParseError.
 * EnvelopeDocument carries the type, ID, file name and charset of one document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Evroria.IxraRix
{
    /// <summary>Request SOAP envelope</summary>
    internal class SoapEnvelope
    {
        /// <summary>
        /// The soapenv prefix bound to this namespace is used both when building elements and in
        /// the XPath queries of ParseResponseEnvelope.
        /// </summary>
        const string uri_soapenv = "http://schemas.xmlsoap.org/soap/envelope/";
        const string uri_xsi = "http://www.w3.org/2001/XMLSchema-instance";
        const string uri_xsd = "http://www.w3.org/2001/XMLSchema";

        SoapCommand _command = SoapCommand.NA;
        string _TUsername;
        string _TPassword;
        string _TType;
        /// <summary>
        /// Any command other than the four listed gives null. GetSoapEnvelope stops early only for
        /// NA.
        /// </summary>
        private string _TCommand
        {
            get
            {
                switch (_command)
                {
                    case SoapCommand.GetDocuments:
                        return "getData";
                    case SoapCommand.GetDocumentsOfType:
                        return "getSpecialData";
                    case SoapCommand.MarkReceived:
                        return "markReceived";
                    case SoapCommand.SendDocument:
                        return "putData";
                    default:
                        return null;
                }
            }
        }

        /// <summary>Whether request is one of GetData? types</summary>
        bool _isGetDataRequest
        {
            get { return _command == SoapCommand.GetDocuments || _command == SoapCommand.GetDocumentsOfType; }
        }

        /// <summary>
        /// Only element [0] is ever written into the envelope, however many documents are added.
        /// </summary>
        List<EnvelopeDocument> _documents = new List<EnvelopeDocument>();
        public string TStatus { get; private set; }
        public string TMessage { get; private set; }

        /// <summary>Envelope text passed to or parsed by ParseResponseEnvelope method</summary>
        public string ParsedText { get; private set; }
        /// <summary>
        /// Null means no failure. It is set only at the first failing step of
        /// ParseResponseEnvelope.
        /// </summary>
        public string ParseError { get; private set; }
        public bool IsParseError { get { return ParseError != null; } }

        public SoapEnvelope()
        { }
        
        /// <summary>
        /// docType is written only for GetDocumentsOfType, as the body's T-Type element.
        /// </summary>
        public SoapEnvelope(SoapCommand command, string username, string password, string docType)
        {
            _command = command;
            _TUsername = username;
            _TPassword = password;
            _TType = docType;
        }

        /// <summary>For SendDocument and MarkReceived commands</summary>
        public void AddDocumentInfo(string docType, int docID, string fileName, string charSet)
        {
            _documents.Add(new EnvelopeDocument(docType, docID, fileName, charSet));
        }

        /// <summary>
        /// Creates a fresh xsi:type="xsd:string" attribute owned by xdoc on every call, so each
        /// body element gets its own instance.
        /// </summary>
        XmlAttribute GetXmlStrAttr(XmlDocument xdoc)
        {
            XmlAttribute xa = xdoc.CreateAttribute("xsi", "type", uri_xsi);
            xa.Value = "xsd:string";
            return xa;
        }

        /// <summary>Create text of SOAP envelope to be sent in HTTP request</summary>
        public string GetSoapEnvelope()
        {
            // An envelope made with the parameterless constructor keeps NA and produces no request
            // text.
            if (_command == SoapCommand.NA) return null;
            XmlDocument xd = new XmlDocument();
            xd.AppendChild(xd.CreateXmlDeclaration("1.0", "UTF-8", null));
            XmlElement xEnv = (XmlElement)xd.AppendChild(xd.CreateElement("soapenv", "Envelope", uri_soapenv));
            // Declares the xsi and xsd prefixes on the root so that the xsi:type attributes and
            // their xsd:string values resolve.
            xEnv.SetAttribute("xmlns:xsi", uri_xsi);
            xEnv.SetAttribute("xmlns:xsd", uri_xsd);
            // Username, password and command are always written, in this order, as unqualified
            // children of Body. Command-specific elements follow after them.
            XmlNode xBody = xEnv.AppendChild(xd.CreateElement("soapenv", "Body", uri_soapenv));
            //
            XmlNode xCur = xBody.AppendChild(xd.CreateElement("T-Username"));
            xCur.Attributes.Append(GetXmlStrAttr(xd));
            xCur.InnerText = _TUsername;
            //
            xCur = xBody.AppendChild(xd.CreateElement("T-Password"));
            xCur.Attributes.Append(GetXmlStrAttr(xd));
            xCur.InnerText = _TPassword;
            //
            xCur = xBody.AppendChild(xd.CreateElement("T-Command"));
            xCur.Attributes.Append(GetXmlStrAttr(xd));
            xCur.InnerText = _TCommand;
            //
            if (_command == SoapCommand.GetDocumentsOfType)
            {
                xCur = xBody.AppendChild(xd.CreateElement("T-Type"));
                xCur.Attributes.Append(GetXmlStrAttr(xd));
                xCur.InnerText = _TType;
            }
            //
            if(_command == SoapCommand.SendDocument)
            {
                xCur = xBody.AppendChild(xd.CreateElement("T-Content-Type"));
                xCur.Attributes.Append(GetXmlStrAttr(xd));
                xCur.InnerText = "text/xml";
            }
            //
            if(_command==SoapCommand.SendDocument || _isGetDataRequest)
            {
                // The charset element goes out for SendDocument and both GetData kinds, but not
                // for MarkReceived.
                xCur = xBody.AppendChild(xd.CreateElement("T-Char-Set"));
                xCur.Attributes.Append(GetXmlStrAttr(xd));
                xCur.InnerText = "utf-8";
            }
            //
            if ((_command == SoapCommand.SendDocument || _command == SoapCommand.MarkReceived) && _documents.Count > 0)
            {
                // T-Documents appears only if a document was queued. MarkReceived writes just the
                // first document's T-ID, while SendDocument writes its type, file name and charset
                // but no ID.
                xCur = xBody.AppendChild(xd.CreateElement("T-Documents"));
                XmlNode xDoc = xCur.AppendChild(xd.CreateElement("T-Document"));
                if (_command == SoapCommand.MarkReceived)
                {
                    xCur = xDoc.AppendChild(xd.CreateElement("T-ID"));
                    xCur.Attributes.Append(GetXmlStrAttr(xd));
                    xCur.InnerText = _documents[0].TID.ToString();
                }
                if (_command == SoapCommand.SendDocument)
                {
                    xCur = xDoc.AppendChild(xd.CreateElement("T-Type"));
                    xCur.Attributes.Append(GetXmlStrAttr(xd));
                    xCur.InnerText = _documents[0].TType;
                    xCur = xDoc.AppendChild(xd.CreateElement("T-Filename"));
                    xCur.Attributes.Append(GetXmlStrAttr(xd));
                    xCur.InnerText = _documents[0].TFilename;
                    xCur = xDoc.AppendChild(xd.CreateElement("T-Charset"));
                    xCur.Attributes.Append(GetXmlStrAttr(xd));
                    xCur.InnerText = _documents[0].TCharset;
                }
            }
            return Utility.GetXmlText(xd);
        }

        /// <summary>Validate response envelope</summary>
        public bool ParseResponseEnvelope(string envelopeText)
        {
            // The raw input is stored first, so a failed load still leaves the received text
            // available. On success it is replaced by the re-serialised document.
            ParsedText = envelopeText;
            XmlDocument xd = new XmlDocument();
            // No external resources such as DTDs are fetched while loading the response.
            xd.XmlResolver = null;
            try
            {
                xd.LoadXml(envelopeText);
                ParsedText = Utility.GetXmlText(xd);
            }
            catch (Exception ex)
            {
                // TStatus and TMessage stay unset on this path.
                ParseError = string.Format("Failed to parse SOAP response envelope: [{0}]{1}", ex.GetType(), ex.Message);
                return false;
            }
            // Only soapenv is bound. T-Status and T-Message carry no prefix, so they match only
            // children of Body that have no namespace.
            XmlNamespaceManager xns = new XmlNamespaceManager(xd.NameTable);
            xns.AddNamespace("soapenv", uri_soapenv);
            XmlNode xCurr = xd.SelectSingleNode("/soapenv:Envelope/soapenv:Body/T-Status", xns);
            if (xCurr == null)
            {
                ParseError = "Missing [T-Status] node in SOAP response envelope";
                return false;
            }
            else
            {
                // Any T-Status value counts as success here; judging the status is left to the
                // caller. TMessage, unlike TStatus, is not trimmed.
                TStatus = xCurr.InnerText.Trim();
            }
            XmlNode xMsg = xd.SelectSingleNode("/soapenv:Envelope/soapenv:Body/T-Message", xns);
            if (xMsg != null)
            {
                TMessage = xMsg.InnerText;
            }
            return true;
        }
    }

    /// <summary>
    /// Carries one document's type, ID, file name and charset. GetSoapEnvelope writes only some of
    /// these, depending on the command.
    /// </summary>
    internal class EnvelopeDocument
    {
        public string TType { get; set; }
        public int TID { get; set; }
        public string TFilename { get; set; }
        public string TCharset { get; set; }
        public EnvelopeDocument(string docType, int docID, string fileName, string charSet)
        {
            this.TType = docType;
            this.TID = docID;
            this.TFilename = fileName;
            this.TCharset = charSet;
        }
    }
}
