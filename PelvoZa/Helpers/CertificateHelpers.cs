/*
 * Holds no state, so every method works only on the path, password or certificate it is given. A
 * password from CreateRandomPassword protects the PFX built here and is stored in a file of its
 * own. That stored password is read back later to open the PFX. The password used to export must
 * be the one used to load, or the PFX will not open.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace PelvoZa.Helpers
{
    /// <summary>
    /// The self-signed HTTPS certificate the site makes on its first start, and the password that
    /// protects its file.
    /// </summary>
    public static class CertificateHelpers
    {
        public static bool CertificateExists(string path)
        {
            return File.Exists(path);
        }

        public static string CreateRandomPassword(int length)
        {
            // Each character is drawn uniformly by the cryptographic generator from the 62 letters
            // and digits. A negative length throws ArgumentOutOfRangeException.
            return RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", length);
        }

        /// <summary>
        /// A certificate for localhost and 127.0.0.1, valid for ten years, in a PFX protected by
        /// the password.
        /// </summary>
        public static X509Certificate2 GetSelfSignedCertificate(string password)
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var subjectAlternativeNames = new SubjectAlternativeNameBuilder();
            subjectAlternativeNames.AddDnsName("localhost");
            subjectAlternativeNames.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(subjectAlternativeNames.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            // Starting a day in the past lets a client whose clock runs slightly behind accept the
            // certificate at once.
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
            // Exporting and reloading the PFX yields a certificate that carries the private key
            // and outlives rsa and certificate, which are disposed when the method ends.
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx, password), password);
        }

        public static void SaveCertificateToFile(X509Certificate2 certificate, string password, string path)
        {
            File.WriteAllBytes(path, certificate.Export(X509ContentType.Pfx, password));
        }

        public static void SaveCertificatePasswordToFile(string password, string path)
        {
            File.WriteAllText(path, password);
        }

        public static string ReadCertificatePasswordFromFile(string path)
        {
            // Trim drops a trailing newline an editor may add. Generated passwords contain no
            // whitespace, so no password character is lost.
            return File.ReadAllText(path).Trim();
        }
    }
}
