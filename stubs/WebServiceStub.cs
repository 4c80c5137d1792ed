// Stand-in for the tax authority's SOAP web service, bound to 127.0.0.1. It speaks the protocol of
// EvroriaChannel over HTTP (putData, getData, getSpecialData, markReceived) and keeps the
// documents in memory: an upload is stored under a new T-ID and waits until it is marked received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace Evroria.IxraRix.Stubs
{
    /// <summary>
    /// Serves requests one at a time on a single background thread. Answer takes the whole request
    /// body; if the Content-Type names a boundary, the first part is the SOAP envelope and any
    /// second part the uploaded document. Handle checks the credentials, then dispatches under a
    /// lock on the in-memory list. New T-IDs are the list count plus one, and a repeated T-Filename
    /// is refused. Replies carry T-Status 1, 0 or -1 and a message in a multipart/related body,
    /// followed by any listed documents. The T-Total-Docs-Available header counts the waiting
    /// documents left out of the reply. Any exception while answering gives HTTP 500.
    /// </summary>
    public sealed class WebServiceStub : IDisposable
    {
        private const string SoapNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private readonly StubSettings settings;
        private readonly TextWriter log;
        private readonly HttpListener listener = new HttpListener();
        private readonly List<StoredDocument> documents = new List<StoredDocument>();

        public string Endpoint { get; private set; }

        private WebServiceStub(StubSettings settings, TextWriter log)
        {
            this.settings = settings;
            this.log = log;
            this.Endpoint = "http://127.0.0.1:" + settings.Port + "/";
        }

        public static WebServiceStub Start(StubSettings settings, TextWriter log)
        {
            WebServiceStub stub = new WebServiceStub(settings, log);
            stub.listener.Prefixes.Add(stub.Endpoint);
            stub.listener.Start();
            new Thread(stub.Serve) { IsBackground = true }.Start();
            return stub;
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // the listener was closed
                try { Answer(context); }
                catch (Exception e)
                {
                    log.WriteLine("Request failed: {0}", e.Message);
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            MemoryStream request = new MemoryStream();
            context.Request.InputStream.CopyTo(request);
            byte[] envelope = request.ToArray();
            byte[] document = null;
            Match boundary = Regex.Match(context.Request.ContentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (boundary.Success)
            {
                List<byte[]> parts = SplitParts(envelope, boundary.Groups[1].Value);
                envelope = parts[0];
                document = parts.Count > 1 ? parts[1] : null;
            }
            Reply reply = Handle(Encoding.UTF8.GetString(envelope), document);
            log.WriteLine("{0} -> T-Status {1}: {2}", reply.Command, reply.Status, reply.Message);
            Write(context.Response, reply);
        }

        private Reply Handle(string envelopeText, byte[] document)
        {
            XmlDocument envelope = new XmlDocument();
            envelope.LoadXml(envelopeText);
            XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
            ns.AddNamespace("soapenv", SoapNamespace);
            XmlNode body = envelope.SelectSingleNode("/soapenv:Envelope/soapenv:Body", ns);
            Func<string, string> value = path => body.SelectSingleNode(path)?.InnerText;
            string command = value("T-Command");
            if (value("T-Username") != settings.Username || value("T-Password") != settings.Password)
            {
                return new Reply(command, -1, "Wrong T-Username or T-Password");
            }
            lock (documents)
            {
                switch (command)
                {
                    case "putData":
                        return Put(value("T-Documents/T-Document/T-Type"), value("T-Documents/T-Document/T-Filename"),
                            value("T-Documents/T-Document/T-Charset"), document);
                    case "getData":
                        return Get(command, null);
                    case "getSpecialData":
                        return Get(command, value("T-Type"));
                    case "markReceived":
                        return Mark(value("T-Documents/T-Document/T-ID"));
                    default:
                        return new Reply(command, -1, "Unknown T-Command");
                }
            }
        }

        private Reply Put(string type, string fileName, string charset, byte[] content)
        {
            if (content == null || string.IsNullOrEmpty(type) || string.IsNullOrEmpty(fileName))
            {
                return new Reply("putData", -1, "putData needs T-Type, T-Filename and a document part");
            }
            if (documents.Any(d => d.FileName == fileName))
            {
                return new Reply("putData", -1, "T-Filename " + fileName + " was already received. The document was rejected by the tax authority.");
            }
            StoredDocument stored = new StoredDocument
            {
                Id = documents.Count + 1, Type = type, FileName = fileName, Charset = charset ?? "utf-8", Content = content
            };
            documents.Add(stored);
            return new Reply("putData", 1, "Document stored as T-ID " + stored.Id);
        }

        private Reply Get(string command, string type)
        {
            List<StoredDocument> waiting = documents.Where(d => !d.Received && (type == null || d.Type == type)).ToList();
            if (waiting.Count == 0)
            {
                return new Reply(command, 0, "No documents waiting");
            }
            Reply reply = new Reply(command, 1, waiting.Count + " documents waiting");
            reply.Documents = waiting.Take(settings.MaxDocumentsPerReply).ToList();
            reply.Remaining = waiting.Count - reply.Documents.Count;
            return reply;
        }

        private Reply Mark(string id)
        {
            StoredDocument stored = documents.FirstOrDefault(d => d.Id.ToString() == id);
            if (stored == null)
            {
                return new Reply("markReceived", -1, "Unknown T-ID " + id);
            }
            stored.Received = true;
            return new Reply("markReceived", 1, "T-ID " + id + " marked received");
        }

        private static void Write(HttpListenerResponse response, Reply reply)
        {
            XNamespace soap = SoapNamespace;
            XElement envelope = new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soapenv", SoapNamespace),
                new XElement(soap + "Body", new XElement("T-Status", reply.Status), new XElement("T-Message", reply.Message)));
            string boundary = "StubBoundary_" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            Append(body, "--" + boundary + "\r\nContent-Type: text/xml; charset=utf-8\r\n\r\n" + envelope);
            foreach (StoredDocument d in reply.Documents)
            {
                Append(body, "\r\n--" + boundary + "\r\nContent-Type: text/xml; charset=" + d.Charset + "\r\nT-Type: " + d.Type
                    + "\r\nT-ID: " + d.Id + "\r\nT-Filename: " + d.FileName + "\r\n\r\n");
                body.Write(d.Content, 0, d.Content.Length);
            }
            Append(body, "\r\n--" + boundary + "--\r\n");
            response.ContentType = "multipart/related; boundary=\"" + boundary + "\"";
            response.AddHeader("T-Total-Docs-Available", reply.Remaining.ToString());
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
            response.Close();
        }

        private static void Append(MemoryStream stream, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The contents of a multipart body's parts, without their headers and the line break before each boundary</summary>
        private static List<byte[]> SplitParts(byte[] body, string boundary)
        {
            string raw = Encoding.Latin1.GetString(body);
            string delimiter = "--" + boundary;
            List<byte[]> parts = new List<byte[]>();
            int start = raw.IndexOf(delimiter, StringComparison.Ordinal);
            int next;
            while (start >= 0 && (next = raw.IndexOf(delimiter, start + delimiter.Length, StringComparison.Ordinal)) >= 0)
            {
                int content = raw.IndexOf("\r\n\r\n", start, next - start, StringComparison.Ordinal) + 4;
                int end = next >= 2 && raw[next - 2] == '\r' && raw[next - 1] == '\n' ? next - 2 : next;
                if (content >= 4 && end >= content)
                {
                    parts.Add(Encoding.Latin1.GetBytes(raw.Substring(content, end - content)));
                }
                start = next;
            }
            return parts;
        }

        private sealed class StoredDocument
        {
            public int Id;
            public string Type;
            public string FileName;
            public string Charset;
            public byte[] Content;
            public bool Received;
        }

        private sealed class Reply
        {
            public readonly string Command;
            public readonly int Status;
            public readonly string Message;
            public List<StoredDocument> Documents = new List<StoredDocument>();
            public int Remaining;

            public Reply(string command, int status, string message)
            {
                Command = command;
                Status = status;
                Message = message;
            }
        }
    }
}
