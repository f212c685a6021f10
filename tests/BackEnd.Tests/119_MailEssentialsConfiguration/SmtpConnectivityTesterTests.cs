using System;
using System.IO;
using System.Security.Cryptography;
using MailEssentials.Configuration.Sections;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace BackEnd.Tests.MailEssentialsConfiguration
{
    public class SmtpConnectivityTesterTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "smtpcert_" + Guid.NewGuid().ToString("N"));

        public SmtpConnectivityTesterTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        static AsymmetricCipherKeyPair NewKey()
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
                return DotNetUtilities.GetRsaKeyPair(rsa);
        }

        string WritePem(string name, object obj)
        {
            string path = Path.Combine(_dir, name);
            using (StreamWriter writer = new StreamWriter(path))
                new PemWriter(writer).WriteObject(obj);
            return path;
        }

        // The relay's TLS listener files: a self-signed PEM certificate and its PEM (PKCS#1) private key.
        string WriteCertificate(AsymmetricCipherKeyPair key, DateTime notAfter)
        {
            X509V3CertificateGenerator gen = new X509V3CertificateGenerator();
            X509Name name = new X509Name("CN=mx.example.com");
            gen.SetSerialNumber(BigInteger.One);
            gen.SetIssuerDN(name);
            gen.SetSubjectDN(name);
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(notAfter);
            gen.SetPublicKey(key.Public);
            return WritePem("cert.pem", gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", key.Private)));
        }

        [Fact]
        public void MatchingPairReportsSubjectAndExpiryAsTheAdminPageCutsThem()
        {
            AsymmetricCipherKeyPair key = NewKey();
            string certPath = WriteCertificate(key, new DateTime(2040, 6, 30, 12, 0, 0, DateTimeKind.Utc));
            string keyPath = WritePem("key.pem", key);

            SmtpConnectivityTester.TestResult result = new SmtpConnectivityTester().TestCertificate(certPath, keyPath);

            Assert.True(result.Success, result.Message + " " + result.Details);
            Assert.Contains("Subject: CN=mx.example.com\n", result.Details);
            Assert.Contains("Valid until: 2040-06-30\n", result.Details);
        }

        [Fact]
        public void KeyOfAnotherCertificateIsRejected()
        {
            string certPath = WriteCertificate(NewKey(), DateTime.UtcNow.AddYears(1));
            string keyPath = WritePem("key.pem", new Pkcs8Generator(NewKey().Private));   // PKCS#8 "PRIVATE KEY" of another pair

            SmtpConnectivityTester.TestResult result = new SmtpConnectivityTester().TestCertificate(certPath, keyPath);

            Assert.False(result.Success);
            Assert.Equal("Private key does not match the certificate", result.Message);
        }
    }
}
