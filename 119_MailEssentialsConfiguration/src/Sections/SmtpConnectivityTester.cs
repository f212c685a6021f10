using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

namespace MailEssentials.Configuration.Sections
{
    /// <summary>
    /// Checks the settings of the SMTP relay before they are saved: the TLS listener's
    /// PEM certificate (local_cert) and PEM private key (local_key).
    /// </summary>
    public class SmtpConnectivityTester
    {
        public class TestResult
        {
            public bool Success { get; set; }
            public string Message { get; set; }
            public string Details { get; set; }
        }

        /// <summary>
        /// Loads the PEM certificate and the PEM private key and checks that the key belongs to the certificate.
        /// On success Details holds "Subject: ...\n" and "Valid until: ...\n".
        /// </summary>
        public TestResult TestCertificate(string certPath, string keyPath)
        {
            if (!File.Exists(certPath))
                return new TestResult { Success = false, Message = "Certificate file not found", Details = certPath };
            if (!File.Exists(keyPath))
                return new TestResult { Success = false, Message = "Private key file not found", Details = keyPath };

            Org.BouncyCastle.X509.X509Certificate cert = null;
            try
            {
                using (StreamReader reader = File.OpenText(certPath))
                {
                    PemReader pem = new PemReader(reader);
                    object obj;
                    while (cert == null && (obj = pem.ReadObject()) != null)
                        cert = obj as Org.BouncyCastle.X509.X509Certificate;
                }
            }
            catch (Exception ex)
            {
                return new TestResult { Success = false, Message = "Cannot load certificate", Details = ex.Message };
            }
            if (cert == null)
                return new TestResult { Success = false, Message = "Cannot load certificate", Details = "No PEM certificate in " + certPath };

            AsymmetricKeyParameter publicKey = null;
            try
            {
                using (StreamReader reader = File.OpenText(keyPath))
                {
                    PemReader pem = new PemReader(reader);
                    object obj;
                    while (publicKey == null && (obj = pem.ReadObject()) != null)
                    {
                        // "RSA PRIVATE KEY" / "EC PRIVATE KEY" give the pair, PKCS#8 "PRIVATE KEY" gives the private part only
                        AsymmetricCipherKeyPair pair = obj as AsymmetricCipherKeyPair;
                        RsaPrivateCrtKeyParameters rsa = obj as RsaPrivateCrtKeyParameters;
                        if (pair != null)
                            publicKey = pair.Public;
                        else if (rsa != null)
                            publicKey = new RsaKeyParameters(false, rsa.Modulus, rsa.PublicExponent);
                    }
                }
            }
            catch (Exception ex)
            {
                return new TestResult { Success = false, Message = "Cannot load private key", Details = ex.Message };
            }
            if (publicKey == null)
                return new TestResult { Success = false, Message = "Cannot load private key", Details = "No PEM private key in " + keyPath };

            if (!publicKey.Equals(cert.GetPublicKey()))
                return new TestResult { Success = false, Message = "Private key does not match the certificate" };

            X509Certificate2 netCert = new X509Certificate2(cert.GetEncoded());
            return new TestResult
            {
                Success = true,
                Message = "Certificate and private key match",
                Details = "Subject: " + netCert.Subject + "\n"
                        + "Valid until: " + netCert.NotAfter.ToString("yyyy-MM-dd") + "\n"
            };
        }
    }
}
