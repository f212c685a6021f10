using FenvoDex;

namespace MEC.Configuration
{
	/// <summary>The reporting database password's encryption, for callers outside the back end (same key as RemotingHelper.SimpleDecrypt).</summary>
	public static class SimpleEncryption
	{
		public static string SimpleDecrypt(string szData)
		{
			return LANDETROCrypto.SimpleDecrypt(RemotingHelper.SimpleKey, szData ?? string.Empty);
		}
	}
}
