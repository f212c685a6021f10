using FenvoDex;
using Xunit;

namespace BackEnd.Tests.FenvoDexCrypto
{
	/// <summary>The crypto wrapper: size query, then the call with a buffer of that size.</summary>
	public class LandetroCryptoTests
	{
		const string Key = "reporting-db-key";

		[Fact]
		public void EncryptThenDecryptGivesTheTextBack()
		{
			string text = "Pässwörd für € 2026 \"quoted\"";
			string encrypted = LANDETROCrypto.SimpleEncrypt(Key, text);

			Assert.NotNull(encrypted);
			Assert.DoesNotContain("Pässwörd", encrypted);
			Assert.Equal(text, LANDETROCrypto.SimpleDecrypt(Key, encrypted));
		}

		[Fact]
		public void DecryptOfDataThatIsNotEncryptedReturnsNull()
		{
			Assert.Null(LANDETROCrypto.SimpleDecrypt(Key, "plain-password!"));
		}
	}
}
