/*
 * Supplies test inputs. These are a minimal EDoc text for a given type, and one self-signed RSA
 * client certificate with its private key, exported as password-protected PFX bytes and created
 * once per run. It also gives paths in new temporary directories, optionally filled with given
 * bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Evroria.IxraRix.Tests
{
    /// <summary>Sample EDocs, client certificates and temporary files for the tests.</summary>
    internal static class TestData
    {
        internal const string CertPassword = "test-pass";

        internal static string EDoc(string docType)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<EDoc>\r\n  <TipoDocumento>" + docType
                + "</TipoDocumento>\r\n  <Vigencia>2026</Vigencia>\r\n</EDoc>";
        }

        /// <summary>
        /// Lazy builds the certificate on first use only, so every test in the run shares the same
        /// PFX bytes.
        /// </summary>
        private static readonly Lazy<byte[]> pfx = new Lazy<byte[]>(MakePfx);

        /// <summary>A self-signed client certificate with its private key, as PFX bytes</summary>
        internal static byte[] Pfx()
        {
            return pfx.Value;
        }

        private static byte[] MakePfx()
        {
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=IxraRix test client", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // Validity runs from one day before now to thirty days after, so the certificate
                // is current whenever the tests run.
                using (X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30)))
                {
                    return cert.Export(X509ContentType.Pfx, CertPassword);
                }
            }
        }

        internal static string TempFile(string name, byte[] content)
        {
            // Each call uses a new GUID-named directory, so several tests can reuse a file name
            // without clashing. With null content no file is written and only the path is
            // returned.
            string dir = Path.Combine(Path.GetTempPath(), "ixrarix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            if (content != null) { File.WriteAllBytes(path, content); }
            return path;
        }
    }
}
