/*
 * Starts the web-service and SMTP stubs on free loopback ports and initializes one EvroriaChannel
 * against them, including the SMTP settings that rejection mail needs; Dispose stops both stubs.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Evroria.IxraRix.Stubs;

namespace Evroria.IxraRix.Tests
{
    /// <summary>The web-service and SMTP stand-ins on free loopback ports, and a channel initialized against them.</summary>
    internal sealed class StandIns : IDisposable
    {
        /// <summary>
        /// Both ports are chosen when this field is initialized, before the constructor starts the
        /// stubs on them.
        /// </summary>
        internal readonly StubSettings Settings = new StubSettings { Port = FreePort(), SmtpPort = FreePort() };
        internal readonly WebServiceStub Service;
        internal readonly MailStub Mail;
        internal readonly EvroriaChannel Channel = new EvroriaChannel();

        internal StandIns()
        {
            Service = WebServiceStub.Start(Settings, TextWriter.Null);
            Mail = MailStub.Start(Settings.SmtpPort, TextWriter.Null);
            // The stub's own username and password are used, so calls pass its credential check.
            Channel.InitializeCB(TestData.Pfx(), TestData.CertPassword, Service.Endpoint, Settings.Username, Settings.Password);
            Channel.SmtpHost = "127.0.0.1";
            Channel.SmtpPort = Settings.SmtpPort;
            Channel.SmtpFromAddress = "erp@example.com";
            Channel.SmtpDocRejectAddress = "rejects@example.com";
        }

        internal static int FreePort()
        {
            // Binding to port 0 makes the system pick a free loopback port; the probe is stopped
            // so the stub can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            Mail.Dispose();
            Service.Dispose();
        }
    }
}
