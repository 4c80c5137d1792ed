/*
 * Drives EvroriaChannel end to end against the StandIns web-service and mail stubs. Documents are
 * sent, listed, marked received, rejected by mail and saved. Each test then asserts on the
 * returned IEvroriaSession fields, the captured SOAP and HTTP text, and the mails the SMTP stub
 * received. xUnit builds a new ExchangeTests for each test, so each test gets its own StandIns
 * with no documents waiting, and Dispose stops both stubs. Several tests rely on the service
 * handing out T-IDs 1, 2, ... in send order.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Evroria.IxraRix.Stubs;
using MimeKit;
using Xunit;

namespace Evroria.IxraRix.Tests
{
    public sealed class ExchangeTests : IDisposable
    {
        private const string Type = "fe-solicitud-internet-client-v2";
        private const string OtherType = "fe-solicitud-internet";
        /// <summary>
        /// Created per test instance, so every test starts against newly started stubs on their own
        /// ports.
        /// </summary>
        private readonly StandIns standIns = new StandIns();
        private readonly EvroriaChannel channel;

        public ExchangeTests()
        {
            // StandIns has already initialized this channel and pointed it at the service and SMTP
            // stubs.
            channel = standIns.Channel;
        }

        public void Dispose()
        {
            standIns.Dispose();
        }

        /// <summary>
        /// Asserts a ResultStatus of 1, so a failed upload stops the test at this setup step rather
        /// than at a later count check.
        /// </summary>
        private void Send(string docType, string fileName)
        {
            Assert.Equal(1, channel.SendDocumentT(TestData.EDoc(docType), fileName).ResultStatus);
        }

        private MimeMessage[] Mails(int count)
        {
            // The SMTP stub receives mail asynchronously, so this polls up to 50 times at 20 ms
            // each (about one second) until count mails have arrived. It then returns whatever has
            // arrived, even if fewer, and leaves the count check to the caller.
            for (int i = 0; i < 50 && standIns.Mail.Server.ReceivedEmailCount < count; i++) { Thread.Sleep(20); }
            return standIns.Mail.Server.ReceivedEmail.Select(MailStub.Parse).ToArray();
        }

        [Fact]
        public void SendDocumentFromFileTextAndBytesIsAccepted()
        {
            byte[] bytes = Encoding.UTF8.GetBytes(TestData.EDoc(Type));
            // Covers the three send inputs: a file read with an explicit charset, a string, and
            // bytes with a null charset.
            IEvroriaSession[] sessions = {
                channel.SendDocumentFP(TestData.TempFile("a.xml", bytes), "utf-8"),
                channel.SendDocumentT(TestData.EDoc(Type), "b.xml"),
                channel.SendDocumentB(bytes, null, "c.xml"),
            };
            foreach (IEvroriaSession session in sessions)
            {
                Assert.Equal("SendDocument", session.CmdName);
                Assert.Equal(1, session.ResultStatus);
                Assert.Equal(1, session.DocumentStatusRecap);
                Assert.Equal(0, session.ErrorCode);
                Assert.False(session.DocumentRejected);
                // The angle brackets pin putData as element text inside the envelope.
                Assert.Contains(">putData<", session.SoapRequestEnvelope);
                // The envelope must appear verbatim inside the full HTTP request text, so the
                // session's two captured views agree.
                Assert.Contains(session.SoapRequestEnvelope, session.HttpRequestText);
                Assert.Contains("<TipoDocumento>" + Type + "</TipoDocumento>", session.HttpRequestText);
                Assert.Contains("encoding=\"utf-8\"", session.HttpRequestText);
                Assert.Equal("1", session.SoapResponseTStatus);
            }
            // For the path overload the file's own name appears in the envelope; for bytes it is
            // the name passed in.
            Assert.Contains(">a.xml<", sessions[0].SoapRequestEnvelope);
            Assert.Contains(">c.xml<", sessions[2].SoapRequestEnvelope);
        }

        [Fact]
        public void GetDocumentsAnswersTheWaitingDocumentsAllOrOfOneType()
        {
            Send(Type, "a.xml");
            Send(OtherType, "b.xml");
            Send(Type, "c.xml");

            // Three documents are waiting, but this answer holds two with HasMoreDocuments set, so
            // one call does not return them all.
            IEvroriaSession all = channel.GetDocuments(null);
            Assert.Equal("GetDocuments", all.CmdName);
            Assert.Equal(1, all.ResultStatus);
            Assert.Equal(2, all.DocumentCount);
            Assert.True(all.HasMoreDocuments);
            IEvroriaDocument first = all.GetDocument(0);
            Assert.Equal(1, first.DocTID);
            Assert.Equal(Type, first.DocTType);
            Assert.Equal("a.xml", first.DocFileName);
            Assert.Equal("text/xml", first.DocContentType);
            Assert.Equal("utf-8", first.DocCharSet);
            Assert.StartsWith("<?xml", first.DocFileContentText);
            Assert.Contains("<TipoDocumento>" + Type + "</TipoDocumento>", first.DocFileContentText);
            Assert.Equal("b.xml", all.GetDocument(1).DocFileName);

            // The type is padded with spaces. The channel trims it, records it as CmdDocTType and
            // uses GetDocumentsOfType, which answers only a.xml and c.xml.
            IEvroriaSession ofType = channel.GetDocuments(" " + Type + " ");
            Assert.Equal("GetDocumentsOfType", ofType.CmdName);
            Assert.Equal(Type, ofType.CmdDocTType);
            Assert.Equal(new[] { "a.xml", "c.xml" }, ofType.Documents.Select(d => d.DocFileName));
            Assert.False(ofType.HasMoreDocuments);
        }

        [Fact]
        public void MarkedDocumentIsNotAnsweredAgain()
        {
            Send(Type, "a.xml");
            // The T-ID is read back from the listing rather than assumed.
            int id = channel.GetDocuments(null).GetDocument(0).DocTID;

            IEvroriaSession marked = channel.MarkDocumentReceived(id);
            Assert.Equal("MarkReceived", marked.CmdName);
            Assert.Equal(1, marked.ResultStatus);
            Assert.Contains(">markReceived<", marked.SoapRequestEnvelope);

            // After marking, nothing is waiting. The empty answer has ResultStatus 0 and ErrorCode
            // 0, and GetNextDocument returns null.
            IEvroriaSession none = channel.GetDocuments(null);
            Assert.Equal(0, none.ResultStatus);
            Assert.Equal(0, none.ErrorCode);
            Assert.Equal(0, none.DocumentCount);
            Assert.Null(none.GetNextDocument());
        }

        [Fact]
        public void RejectDocumentMarksItReceivedAndMailsANotice()
        {
            Send(Type, "a.xml");
            Send(Type, "b.xml");
            string attachment = TestData.TempFile("reasons.txt", Encoding.UTF8.GetBytes("line 4: wrong total"));

            // Rejecting by path attaches that file. RejectDocumentT with a null attachment name
            // sends the text as an attachment named rejection.txt, as the textMail assertion
            // shows.
            IEvroriaSession byFile = channel.RejectDocument(1, "Totals do not match", attachment);
            IEvroriaSession byText = channel.RejectDocumentT(2, "Unknown buyer", null, "buyer 77 is unknown");
            Assert.Equal("RejectDocument", byFile.CmdName);
            Assert.Equal(1, byFile.ResultStatus);
            Assert.Equal(1, byText.ResultStatus);
            // Neither rejected document comes back from GetDocuments, so rejecting also marks it
            // received on the service.
            Assert.Equal(0, channel.GetDocuments(null).DocumentCount);

            MimeMessage[] mails = Mails(2);
            Assert.Equal(2, mails.Length);
            // The two mails may arrive in either order, so each is picked out by the document
            // number in its subject.
            MimeMessage fileMail = mails.Single(m => m.Subject.Contains("Document 1 "));
            Assert.Equal("rejects@example.com", fileMail.To.Mailboxes.Single().Address);
            Assert.Contains("Totals do not match", fileMail.HtmlBody);
            MimePart part = (MimePart)fileMail.Attachments.Single();
            Assert.Equal("reasons.txt", part.FileName);
            Assert.Equal("line 4: wrong total", new StreamReader(part.Content.Open()).ReadToEnd());

            MimeMessage textMail = mails.Single(m => m.Subject.Contains("Document 2 "));
            Assert.Contains("Unknown buyer", textMail.HtmlBody);
            Assert.Equal("rejection.txt", ((MimePart)textMail.Attachments.Single()).FileName);
        }

        [Fact]
        public void ReceivedDocumentIsWalkedAndSavedInAnotherCharset()
        {
            // The inserted comment holds ñ, so saving in iso-8859-1 must write it as the single
            // Latin-1 byte 0xF1, which is checked below.
            Assert.Equal(1, channel.SendDocumentT(TestData.EDoc(Type).Replace("<EDoc>", "<EDoc><!-- Año -->"), "a.xml").ResultStatus);
            Send(OtherType, "b.xml");
            IEvroriaSession session = channel.GetDocuments(null);

            Assert.Equal("a.xml", session.GetNextDocument().DocFileName);
            Assert.Equal("b.xml", session.GetNextDocument().DocFileName);
            // GetNextDocument walks the documents with a cursor and returns null past the end;
            // ResetDocumentEnum moves the cursor back to the first document.
            Assert.Null(session.GetNextDocument());
            session.ResetDocumentEnum();
            IEvroriaDocument doc = session.GetNextDocument();
            Assert.Equal("a.xml", doc.DocFileName);
            // An index past the last document yields null rather than an exception.
            Assert.Null(session.GetDocument(2));

            string path = TestData.TempFile("saved.xml", null);
            // With overwrite true the file is written. Its XML declaration names the target
            // charset, and the saved file still validates when read back as iso-8859-1.
            Assert.True(doc.SaveToFile(path, "iso-8859-1", true), doc.SaveToFileError);
            Assert.Equal(string.Empty, doc.SaveToFileError);
            byte[] saved = File.ReadAllBytes(path);
            Assert.Contains((byte)0xF1, saved);
            string text = Encoding.Latin1.GetString(saved);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>", text);
            Assert.Contains("<!-- Año -->", text);
            Assert.True(new EvroriaValidator().ValidateEDocumentFP(path, "iso-8859-1", true));
        }

        [Fact]
        public void UploadRejectedByTheServiceIsFlagged()
        {
            Send(Type, "a.xml");
            // The same document is sent again under the same name. The service refuses it with
            // ResultStatus -1, DocumentRejected set, recap 3 and ErrorCode 251, and
            // SoapResponseTStatus shows the raw -1.
            IEvroriaSession again = channel.SendDocumentT(TestData.EDoc(Type), "a.xml");

            Assert.Equal(-1, again.ResultStatus);
            Assert.True(again.DocumentRejected);
            Assert.Equal(3, again.DocumentStatusRecap);
            Assert.Equal(251, again.ErrorCode);
            Assert.Contains("already received", again.ErrorMessage);
            Assert.Equal("-1", again.SoapResponseTStatus);
        }

        [Fact]
        public void LocalValidationFailureSendsNothing()
        {
            // Local validation catches the unknown type, so HttpRequestText stays null and the
            // service holds no document afterwards.
            IEvroriaSession session = channel.SendDocumentT(TestData.EDoc("fe-unknown"), "a.xml");

            Assert.Equal("SendDocument", session.CmdName);
            Assert.Equal(102, session.ErrorCode);
            Assert.Contains("fe-unknown", session.ErrorMessage);
            Assert.Equal(2, session.DocumentStatusRecap);
            Assert.Null(session.HttpRequestText);
            Assert.Equal(0, channel.GetDocuments(null).DocumentCount);
        }

        [Fact]
        public void ExchangeOnAChannelNotInitializedStops()
        {
            // A channel that was never initialized puts its initialization error text into
            // ErrorMessage and sends no request.
            IEvroriaSession session = new EvroriaChannel().SendDocumentT(TestData.EDoc(Type), "a.xml");

            Assert.Equal(100, session.ErrorCode);
            Assert.Contains("No client certificate is set.", session.ErrorMessage);
            Assert.Null(session.HttpRequestText);
        }

        [Fact]
        public void UnreachableServiceLeavesTheUploadUnknown()
        {
            // FreePort returns a port whose probe listener has already been stopped, so the
            // channel finds no listener there.
            channel.SoapEndpoint = "http://127.0.0.1:" + StandIns.FreePort() + "/";
            IEvroriaSession session = channel.SendDocumentT(TestData.EDoc(Type), "a.xml");

            Assert.Equal(-4, session.ResultStatus);
            Assert.Equal(2, session.DocumentStatusRecap);
            Assert.Equal(202, session.ErrorCode);
        }

        [Fact]
        public void UnknownDocumentTypeIsNotAskedFor()
        {
            IEvroriaSession session = channel.GetDocuments("fe-unknown");

            Assert.Equal("GetDocumentsOfType", session.CmdName);
            Assert.Equal(101, session.ErrorCode);
            Assert.Null(session.HttpRequestText);
        }

        [Fact]
        public void ServiceRefusalsReportTheirMessage()
        {
            // No document has been sent, so the service does not know T-ID 99.
            IEvroriaSession unknown = channel.MarkDocumentReceived(99);
            Assert.Equal(-1, unknown.ResultStatus);
            Assert.Equal(251, unknown.ErrorCode);
            Assert.Contains("Unknown T-ID 99", unknown.ErrorMessage);

            // Changing SoapPassword after initialization takes effect on the next call, which the
            // service refuses with ErrorCode 251.
            channel.SoapPassword = "wrong";
            IEvroriaSession refused = channel.GetDocuments(null);
            Assert.Equal(-1, refused.ResultStatus);
            Assert.Equal(251, refused.ErrorCode);
            Assert.Contains("Wrong T-Username or T-Password", refused.ErrorMessage);
        }

        [Fact]
        public void ReceivedDocumentsAreValidatedWhenAsked()
        {
            // Schema validation is off for the send, so the document with the extra element is
            // accepted and uploaded.
            channel.EDocSchemaValidation = false;
            Send(Type, "good.xml");
            Assert.Equal(1, channel.SendDocumentT(TestData.EDoc(Type).Replace("</EDoc>", "<Extra/></EDoc>"), "extra.xml").ResultStatus);
            // Without ValidateReceivedDocuments, received documents carry no validation errors,
            // even the one the schema would reject.
            Assert.False(channel.GetDocuments(null).GetDocument(1).HasValidationErrors);

            channel.EDocSchemaValidation = true;
            channel.ValidateReceivedDocuments = true;
            // With both flags on, GetDocuments validates each received document. The failing one
            // does not fail the call; it gets its own ValidationErrors, and the session gets a
            // warning naming document 2.
            IEvroriaSession session = channel.GetDocuments(null);

            Assert.Equal(1, session.ResultStatus);
            Assert.False(session.GetDocument(0).HasValidationErrors);
            Assert.True(session.GetDocument(1).HasValidationErrors);
            Assert.Contains("Extra", session.GetDocument(1).ValidationErrors);
            Assert.True(session.HasWarnings);
            Assert.Contains("document 2 ", session.Warnings);
        }

        [Fact]
        public void RejectionNeedsSettingsReasonAttachmentAndMailServer()
        {
            Send(Type, "a.xml");
            // This second channel uses the same service but has no SMTP settings, so the error
            // lists each missing setting name, CRLF-separated.
            EvroriaChannel noSmtp = new EvroriaChannel(TestData.Pfx(), TestData.CertPassword, standIns.Service.Endpoint, "demo", "demo");
            IEvroriaSession session = noSmtp.RejectDocument(1, "reason", null);
            Assert.Equal(300, session.ErrorCode);
            Assert.Contains("SmtpHost\r\nSmtpFromAddress\r\nSmtpDocRejectAddress", session.ErrorMessage);

            // A blank reason gives 301 and a missing attachment file gives 302. The document is
            // still listed afterwards, so neither call marked it received.
            Assert.Equal(301, channel.RejectDocumentT(1, " ", "a.txt", "text").ErrorCode);
            Assert.Equal(302, channel.RejectDocument(1, "reason", TestData.TempFile("gone.txt", null)).ErrorCode);
            Assert.Equal(1, channel.GetDocuments(null).DocumentCount);

            // With the mail stub stopped the call fails, and either 310 or 311 is accepted. The
            // document no longer appears, so it was marked received even though the mail failed.
            standIns.Mail.Dispose();
            session = channel.RejectDocumentT(1, "reason", null, null);
            Assert.Equal(-1, session.ResultStatus);
            Assert.Contains(session.ErrorCode, new[] { 310, 311 });
            Assert.Equal(0, channel.GetDocuments(null).DocumentCount);
        }

        [Fact]
        public void SaveToFileRefusesAnUnknownCharsetAndAnExistingFile()
        {
            Send(Type, "a.xml");
            IEvroriaDocument doc = channel.GetDocuments(null).GetDocument(0);

            // An unknown charset name is refused with a message that quotes it.
            Assert.False(doc.SaveToFile(TestData.TempFile("x.xml", null), "no-such-charset", true));
            Assert.Contains("'no-such-charset' is not supported", doc.SaveToFileError);

            string existing = TestData.TempFile("existing.xml", Encoding.UTF8.GetBytes("old"));
            // With overwrite false, an existing file is left with its old content and the error
            // starts with Cannot create file.
            Assert.False(doc.SaveToFile(existing, "utf-8", false));
            Assert.StartsWith("Cannot create file", doc.SaveToFileError);
            Assert.Equal("old", File.ReadAllText(existing));
        }
    }
}
