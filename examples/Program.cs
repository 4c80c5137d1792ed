// Runs each exchange of EvroriaChannel against the stand-ins in stubs/ (start them first, see
// README): send a document twice, get the documents, save one, mark one received, reject one.
// Arguments: [endpoint] [SMTP port], by default those of the stand-ins.
using System;
using System.IO;
using Evroria.IxraRix;

namespace Evroria.IxraRix.Example
{
    /// <summary>
    /// Runs each exchange in turn and prints every session it returns. It exits with 1 if the
    /// channel fails to initialize or fewer than two documents come back, and with 0 otherwise.
    /// Print logs a session and then hands the same session back, so its result can be used
    /// straight away, as GetDocuments' result is below.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string endpoint = args.Length > 0 ? args[0] : "http://127.0.0.1:8085/";
            string dir = AppContext.BaseDirectory;
            EvroriaChannel channel = new EvroriaChannel();
            if (!channel.InitializeCFP(Path.Combine(dir, "client.pfx"), "demo-cert", endpoint, "demo", "demo"))
            {
                Console.WriteLine(channel.InitializationErrors);
                return 1;
            }
            channel.SmtpHost = "127.0.0.1";
            // int.Parse throws on a non-numeric second argument, so the program ends with an
            // exception rather than exit code 1.
            channel.SmtpPort = args.Length > 1 ? int.Parse(args[1]) : 2525;
            channel.SmtpFromAddress = "erp@example.com";
            channel.SmtpDocRejectAddress = "rejects@example.com";

            string sample = Path.Combine(dir, "sample-edoc.xml");
            Print(channel.SendDocumentFP(sample, "utf-8"));
            // The same content goes out a second time, read as text and sent under its own file
            // name.
            Print(channel.SendDocumentT(File.ReadAllText(sample), "sample-edoc-copy.xml"));

            // Print has already walked this session with GetNextDocument and then reset it, so a
            // later GetNextDocument would start again from the first document.
            IEvroriaSession received = Print(channel.GetDocuments(null));
            IEvroriaDocument first = received.GetDocument(0);
            IEvroriaDocument second = received.GetDocument(1);
            // A null from either call is treated as a missing document and stops the run before
            // anything is saved, marked or rejected.
            if (first == null || second == null)
            {
                Console.WriteLine("Fewer than two documents are waiting.");
                return 1;
            }
            // The path of the saved copy is passed again to RejectDocument below.
            string saved = Path.Combine(Path.GetTempPath(), "received-" + first.DocFileName);
            Console.WriteLine("SaveToFile {0}: {1} {2}", saved, first.SaveToFile(saved, "iso-8859-1", true), first.SaveToFileError);

            Print(channel.MarkDocumentReceived(first.DocTID));
            Print(channel.RejectDocument(second.DocTID, "The totals do not match the order.", saved));
            return 0;
        }

        private static IEvroriaSession Print(IEvroriaSession session)
        {
            Console.WriteLine("{0}: ResultStatus {1}, ErrorCode {2}, ErrorMessage [{3}]",
                session.CmdName, session.ResultStatus, session.ErrorCode, session.ErrorMessage);
            // The loop ends at the first null, then the enumeration is reset so the caller gets
            // the session back with its cursor at the start.
            for (IEvroriaDocument doc = session.GetNextDocument(); doc != null; doc = session.GetNextDocument())
            {
                Console.WriteLine("  document T-ID {0}, {1}, {2}, {3} bytes", doc.DocTID, doc.DocTType, doc.DocFileName, doc.DocFileContent.Length);
            }
            session.ResetDocumentEnum();
            return session;
        }
    }
}
