// Stand-in for the exhibition's SIP conference server: the self-signed TLS certificate it serves.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Servers
{
    /// <summary>
    /// A certificate for "localhost" and 127.0.0.1 kept as a PEM file (which clients trust through
    /// SSL_CERT_FILE) with its key beside it in the same path plus ".key".
    /// </summary>
    public static class SipCertificate
    {
        /// <summary>
        /// Makes the PEM file and its key unless the PEM file exists already.
        /// </summary>
        public static void EnsurePem(string pemPath)
        {
            if (File.Exists(pemPath))
                return;

            using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));

                using (var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pemPath)));
                    File.WriteAllText(pemPath + ".key", key.ExportPkcs8PrivateKeyPem());
                    File.WriteAllText(pemPath, certificate.ExportCertificatePem());
                }
            }
        }

        public static X509Certificate2 Load(string pemPath)
        {
            EnsurePem(pemPath);
            return X509Certificate2.CreateFromPemFile(pemPath, pemPath + ".key");
        }
    }
}
