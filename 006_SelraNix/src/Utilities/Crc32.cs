/*
 * Abstract type deriving from HashAlgorithm, with only a protected constructor.
 */
using System.Security.Cryptography;

namespace SelraNix.Utilities
{
	public abstract class Crc32 : HashAlgorithm
	{
		protected Crc32() {}
	}
}
