using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Mono.Security.X509.Extensions;
using X509CertificateBuilder = Mono.Security.X509.X509CertificateBuilder;
using PKCS12 = Mono.Security.X509.PKCS12;

namespace MEC.Configuration
{
	/// <summary>
	/// The product's own certificate (subject LANDETROMailEssentials) in the machine's certificate
	/// stores: the multi-node and Outlook client channels trust it.
	/// </summary>
	public partial class RemotingHelper
	{
		private const int CertificateYears = 20;

		public void RemoveCertificate(string findValue = "LANDETROMailEssentials",
			X509FindType type = X509FindType.FindBySubjectName,
			StoreName storeName = StoreName.My,
			StoreLocation location = StoreLocation.LocalMachine)
		{
			X509Store store = new X509Store(storeName, location);
			try
			{
				store.Open(OpenFlags.ReadWrite);
				foreach (X509Certificate2 cert in store.Certificates.Find(type, findValue, false))
				{
					Log.Info("RemoveCertificate: {0} from {1}/{2}", cert.Subject, location, storeName);
					store.Remove(cert);
				}
			}
			finally
			{
				store.Close();
			}
		}

		public List<X509Certificate2> GetCertificates(string subjectName = "LANDETROMailEssentials",
			X509FindType type = X509FindType.FindBySubjectName,
			StoreName storeName = StoreName.My,
			StoreLocation location = StoreLocation.LocalMachine)
		{
			List<X509Certificate2> result = new List<X509Certificate2>();
			X509Store store = new X509Store(storeName, location);
			try
			{
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				foreach (X509Certificate2 cert in store.Certificates.Find(type, subjectName, false))
					result.Add(cert);
			}
			catch (CryptographicException ex)
			{
				// a store that does not exist yet holds no certificate
				Log.Info("GetCertificates: {0}/{1}: {2}", location, storeName, ex.Message);
			}
			finally
			{
				store.Close();
			}
			return result;
		}

		/// <summary>
		/// Puts the given certificate, or a new self-signed one for the subject when none is given,
		/// into the store; an existing certificate of that subject is removed first when asked.
		/// </summary>
		public X509Certificate2 CreateCertificate(X509Certificate2 preDefinedCertificate = null,
			string findValue = "LANDETROMailEssentials",
			X509FindType type = X509FindType.FindBySubjectName,
			StoreName storeName = StoreName.My,
			StoreLocation location = StoreLocation.LocalMachine,
			bool isRemoveIfExist = true)
		{
			if (isRemoveIfExist)
				RemoveCertificate(findValue, type, storeName, location);

			X509Certificate2 certificate = preDefinedCertificate ?? NewSelfSignedCertificate(findValue);
			X509Store store = new X509Store(storeName, location);
			try
			{
				store.Open(OpenFlags.ReadWrite);
				store.Add(certificate);
				Log.Info("CreateCertificate: {0} in {1}/{2}", certificate.Subject, location, storeName);
			}
			finally
			{
				store.Close();
			}
			return certificate;
		}

		/// <summary>The product's certificate in the machine's personal store; null when there is none.</summary>
		public X509Certificate2 GetCertificate(string subjectName = "LANDETROMailEssentials")
		{
			List<X509Certificate2> certificates = GetCertificates(subjectName, X509FindType.FindBySubjectName, StoreName.My, StoreLocation.LocalMachine);
			X509Certificate2 latest = null;
			foreach (X509Certificate2 cert in certificates)
			{
				if (latest == null || cert.NotAfter > latest.NotAfter)
					latest = cert;
			}
			return latest;
		}

		/// <summary>
		/// A new self-signed certificate with its private key, built with Mono's certificate builder
		/// (Mono's class library has no CertificateRequest).
		/// </summary>
		private static X509Certificate2 NewSelfSignedCertificate(string subjectName)
		{
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
			{
				byte[] serial = Guid.NewGuid().ToByteArray();
				serial[0] &= 0x7F;
				DateTime now = DateTime.UtcNow;
				X509CertificateBuilder builder = new X509CertificateBuilder(3);
				builder.SerialNumber = serial;
				builder.IssuerName = "CN=" + subjectName;
				builder.SubjectName = "CN=" + subjectName;
				builder.NotBefore = now.AddDays(-1);
				builder.NotAfter = now.AddYears(CertificateYears);
				builder.SubjectPublicKey = rsa;
				builder.Hash = "SHA256";
				builder.Extensions.Add(new BasicConstraintsExtension { CertificateAuthority = true, PathLenConstraint = 0 });
				builder.Extensions.Add(new KeyUsageExtension { KeyUsage = KeyUsages.digitalSignature | KeyUsages.keyEncipherment | KeyUsages.keyCertSign });
				PKCS12 pfx = new PKCS12();
				// Mono's PKCS#12 import needs a password to check the file's MAC
				string password = Guid.NewGuid().ToString("N");
				pfx.Password = password;
				pfx.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(rsa)));
				pfx.AddPkcs8ShroudedKeyBag(rsa);
				// imported from the PKCS#12 so that the private key is kept with the certificate in the store
				return new X509Certificate2(pfx.GetBytes(), password,
					X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
			}
		}
	}
}
