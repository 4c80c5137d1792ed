// Stand-in for the mail server: hands on to netDumbster's SMTP server, bound to 127.0.0.1, and
// prints each mail it receives (from, to, subject, attachment names).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MimeKit;
using netDumbster.smtp;

namespace Evroria.IxraRix.Stubs
{
    public sealed class MailStub : IDisposable
    {
        public SimpleSmtpServer Server { get; private set; }

        public static MailStub Start(int port, TextWriter log)
        {
            MailStub stub = new MailStub();
            stub.Server = Configuration.Configure().WithAddress(IPAddress.Loopback).WithPort(port).Build();
            stub.Server.MessageReceived += (sender, e) =>
            {
                MimeMessage mail = Parse(e.Message);
                log.WriteLine("Mail from {0} to {1}: {2} [attachments: {3}]", mail.From, mail.To, mail.Subject,
                    string.Join(", ", mail.Attachments.Select(a => a.ContentDisposition?.FileName ?? a.ContentType.Name)));
            };
            return stub;
        }

        /// <summary>A received mail as a MIME message</summary>
        public static MimeMessage Parse(SmtpMessage message)
        {
            return MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(message.Data)));
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }
}
