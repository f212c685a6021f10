using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using MEC.TicketManager.Base;

namespace MEC.TicketManager.Core
{
    /// <summary>
    /// Ticket Manager key store and signing. Every certificate (RSA key pair plus properties) is one
    /// file "&lt;Signee&gt;.tmc" in the store folder. This server signs tickets with its own private key;
    /// tickets are verified with the public key of the signee, which is one of this server's
    /// certificates or one received from another server through the synch methods.
    /// </summary>
    public class Factory
    {
        private const string CERT_EXT = ".tmc";
        private const int KEY_SIZE = 2048;
        private const char SEPARATOR = '.';

        private readonly string storePath;
        private readonly object storeLock = new object();
        private readonly Dictionary<string, TMCertificate> certificates = new Dictionary<string, TMCertificate>(StringComparer.OrdinalIgnoreCase);
        private TMCertificate activeCertificate;

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(TMCertificate));

        public Factory(string path)
        {
            this.storePath = path;
        }

        /// <summary>
        /// Loads the store and makes sure this server has a certificate to sign with (creates one if not).
        /// </summary>
        public void ValidateCertificates()
        {
            lock (storeLock)
            {
                certificates.Clear();
                activeCertificate = null;

                foreach (string file in Directory.GetFiles(storePath, "*" + CERT_EXT))
                {
                    TMCertificate cert;
                    try
                    {
                        using (FileStream fs = File.OpenRead(file))
                        {
                            cert = (TMCertificate)serializer.Deserialize(fs);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(string.Format("Error: certificate file {0} cannot be read: {1}", file, ex.Message), "TicketManagerCore");
                        continue;
                    }

                    certificates[cert.Signee] = cert;
                    if (IsOwn(cert) && (activeCertificate == null || cert.Properties.CreationDate > activeCertificate.Properties.CreationDate))
                    {
                        activeCertificate = cert;
                    }
                }

                if (activeCertificate == null)
                {
                    activeCertificate = CreateCertificate();
                    certificates[activeCertificate.Signee] = activeCertificate;
                    Save(activeCertificate);
                }
            }
        }

        /// <summary>
        /// Signs the document with this server's certificate.
        /// </summary>
        public TMPayload Encrypt(string signature)
        {
            TMCertificate cert;
            lock (storeLock)
            {
                cert = activeCertificate;
            }
            if (cert == null)
                throw new InvalidOperationException("No certificate to sign with: ValidateCertificates was not run");

            byte[] data = Encoding.UTF8.GetBytes(signature);
            byte[] signed;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(cert.RSAParameters);
                signed = rsa.SignData(data, CryptoConfig.MapNameToOID("SHA256"));
            }

            return new TMPayload
            {
                Signee = cert.Signee,
                Signature = Convert.ToBase64String(data) + SEPARATOR + Convert.ToBase64String(signed)
            };
        }

        /// <summary>
        /// True when the payload was signed by a known certificate and carries the same subject hash as verifySignature.
        /// </summary>
        public bool Verify(TMSignature verifySignature, TMPayload tmPayload)
        {
            if (tmPayload == null || string.IsNullOrEmpty(tmPayload.Signee) || string.IsNullOrEmpty(tmPayload.Signature))
                return false;

            TMCertificate cert;
            lock (storeLock)
            {
                if (!certificates.TryGetValue(tmPayload.Signee, out cert))
                    return false;
            }

            string[] parts = tmPayload.Signature.Split(SEPARATOR);
            if (parts.Length != 2)
                return false;

            byte[] data = Convert.FromBase64String(parts[0]);
            byte[] signed = Convert.FromBase64String(parts[1]);

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportParameters(PublicPart(cert.RSAParameters));
                if (!rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signed))
                    return false;
            }

            TMSignature signedSignature = new TMSignature(Encoding.UTF8.GetString(data));
            return signedSignature.SubjectHash == verifySignature.SubjectHash;
        }

        /// <summary>
        /// Public keys of this server's certificates that were not yet synched.
        /// </summary>
        public List<string> GetCertificatesForSynch()
        {
            return Export(false);
        }

        /// <summary>
        /// Public keys of all this server's certificates.
        /// </summary>
        public List<string> GetAllCertificatesForSynch()
        {
            return Export(true);
        }

        /// <summary>
        /// Marks the listed certificates synched: this server's own ones are flagged, the ones from other servers are added to the store.
        /// </summary>
        public bool SetCertificatesSynched(List<string> certList)
        {
            if (certList == null)
                return false;

            lock (storeLock)
            {
                foreach (string certText in certList)
                {
                    TMCertificate received;
                    using (StringReader reader = new StringReader(certText))
                    {
                        received = (TMCertificate)serializer.Deserialize(reader);
                    }

                    TMCertificate known;
                    if (certificates.TryGetValue(received.Signee, out known))
                    {
                        known.Properties.MultiSiteSynched = true;
                        Save(known);
                    }
                    else
                    {
                        received.RSAParameters = PublicPart(received.RSAParameters);
                        received.Properties.MultiSiteSynched = true;
                        certificates[received.Signee] = received;
                        Save(received);
                    }
                }
            }
            return true;
        }

        private List<string> Export(bool all)
        {
            List<string> list = new List<string>();
            lock (storeLock)
            {
                foreach (TMCertificate cert in certificates.Values)
                {
                    if (!IsOwn(cert) || (!all && cert.Properties.MultiSiteSynched))
                        continue;

                    TMCertificate pub = new TMCertificate
                    {
                        Signee = cert.Signee,
                        RSAParameters = PublicPart(cert.RSAParameters),
                        Properties = cert.Properties
                    };
                    using (StringWriter writer = new StringWriter())
                    {
                        serializer.Serialize(writer, pub);
                        list.Add(writer.ToString());
                    }
                }
            }
            return list;
        }

        private static bool IsOwn(TMCertificate cert)
        {
            return cert.RSAParameters.D != null && string.Equals(cert.Properties.Server, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        private static RSAParameters PublicPart(RSAParameters p)
        {
            return new RSAParameters { Modulus = p.Modulus, Exponent = p.Exponent };
        }

        private static TMCertificate CreateCertificate()
        {
            RSAParameters keys;
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(KEY_SIZE))
            {
                rsa.PersistKeyInCsp = false;
                keys = rsa.ExportParameters(true);
            }

            string signee;
            using (SHA256 sha = SHA256.Create())
            {
                signee = BitConverter.ToString(sha.ComputeHash(keys.Modulus), 0, 16).Replace("-", "");
            }

            return new TMCertificate
            {
                Signee = signee,
                RSAParameters = keys,
                Properties = new TMCertificateProps
                {
                    CreationDate = DateTime.UtcNow,
                    Server = Environment.MachineName,
                    HasPassiveCertificate = false,
                    MultiSiteSynched = false
                }
            };
        }

        private void Save(TMCertificate cert)
        {
            string file = Path.Combine(storePath, cert.Signee + CERT_EXT);
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
            {
                serializer.Serialize(fs, cert);
            }
        }
    }
}
