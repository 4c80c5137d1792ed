/*
 * Checks how an EvroriaChannel reaches, or fails to reach, the initialized state. It covers the
 * three ways of giving it the PFX client certificate (bytes, file path, constructor), the charset
 * list it reports, and the error text it builds for each kind of bad input. In the error test one
 * channel is reused, so each assertion also shows that a later call replaces the errors and state
 * left by the earlier one.
 */
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Evroria.IxraRix.Tests
{
    public class ChannelInitTests
    {
        private const string Endpoint = "http://127.0.0.1:9/service";

        [Fact]
        public void ChannelInitializesWithAClientCertificate()
        {
            byte[] pfx = TestData.Pfx();

            EvroriaChannel byBytes = new EvroriaChannel();
            Assert.False(byBytes.IsInitialized);
            // The error text is passed as the assert message, so a failing run shows why
            // initialization was refused.
            Assert.True(byBytes.InitializeCB(pfx, TestData.CertPassword, Endpoint, "user", "pass"), byBytes.InitializationErrors);
            Assert.True(byBytes.IsInitialized);
            Assert.True(byBytes.ClientCertificate.HasPrivateKey);

            EvroriaChannel byFile = new EvroriaChannel();
            Assert.True(byFile.InitializeCFP(TestData.TempFile("client.pfx", pfx), TestData.CertPassword, Endpoint, "user", "pass"), byFile.InitializationErrors);
            Assert.True(byFile.IsInitialized);

            EvroriaChannel byConstructor = new EvroriaChannel(pfx, TestData.CertPassword, Endpoint, "user", "pass");
            Assert.True(byConstructor.IsInitialized);
            Assert.Equal(string.Empty, byConstructor.InitializationErrors);
        }

        [Fact]
        public void SupportedCharsetsListsThePlatformCharsets()
        {
            // SupportedCharsets is one pipe-separated string, so it is split before membership is
            // checked.
            string[] charsets = new EvroriaChannel().SupportedCharsets.Split('|');
            Assert.Contains("utf-8", charsets);
            Assert.True(charsets.Length > 1);
        }

        [Fact]
        public void InitializationErrorsNameWhatIsWrong()
        {
            byte[] pfx = TestData.Pfx();

            EvroriaChannel channel = new EvroriaChannel();
            Assert.False(channel.InitializeCFP("  ", TestData.CertPassword, Endpoint, "user", "pass"));
            Assert.False(channel.IsInitialized);
            Assert.Contains("No certificate file path", channel.InitializationErrors);

            string missing = TestData.TempFile("none.pfx", null);
            Assert.False(channel.InitializeCFP(missing, TestData.CertPassword, Endpoint, "user", "pass"));
            Assert.Contains(missing, channel.InitializationErrors);

            Assert.False(channel.InitializeCB(pfx, "wrong", Endpoint, "user", "pass"));
            Assert.Contains("could not be opened", channel.InitializationErrors);
            Assert.False(channel.IsInitialized);

            // Exporting as X509ContentType.Cert keeps only the public certificate, so these bytes
            // carry no private key.
            byte[] publicOnly = X509CertificateLoader.LoadPkcs12(pfx, TestData.CertPassword).Export(X509ContentType.Cert);
            Assert.False(channel.InitializeCB(publicOnly, TestData.CertPassword, Endpoint, "user", "pass"));
            Assert.Contains("no private key", channel.InitializationErrors);
            Assert.False(channel.IsInitialized);

            // InitializeCB returns true here yet IsInitialized stays false. The certificate part
            // succeeds, while the empty endpoint and null password are reported as two errors,
            // CRLF-joined in that order.
            Assert.True(channel.InitializeCB(pfx, TestData.CertPassword, "", "user", null));
            Assert.False(channel.IsInitialized);
            Assert.Equal("No SOAP endpoint is set.\r\nNo SOAP password is set.", channel.InitializationErrors);
        }
    }
}
