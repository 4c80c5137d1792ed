// Starts the stand-ins for the tax authority's web service and for the mail server, both bound to
// 127.0.0.1, and runs until it is stopped (Ctrl+C).
using System;
using System.Threading;

namespace Evroria.IxraRix.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            StubSettings settings = StubSettings.FromArgs(args);
            using (WebServiceStub service = WebServiceStub.Start(settings, Console.Out))
            using (MailStub mail = MailStub.Start(settings.SmtpPort, Console.Out))
            {
                Console.WriteLine("Web service stand-in: {0} (T-Username {1}, T-Password {2}, {3} documents a reply)",
                    service.Endpoint, settings.Username, settings.Password, settings.MaxDocumentsPerReply);
                Console.WriteLine("SMTP stand-in: 127.0.0.1:{0}", settings.SmtpPort);
                new ManualResetEvent(false).WaitOne();
            }
        }
    }
}
