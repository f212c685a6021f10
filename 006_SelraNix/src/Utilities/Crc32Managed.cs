using System;

namespace SelraNix.Utilities
{
	/// <summary>
	/// CRC-32 (the IEEE 802.3 polynomial, reflected, 0xEDB88320) as a hash algorithm: the hash is the four
	/// bytes of the checksum, lowest first.
	/// </summary>
	public class Crc32Managed : Crc32
	{
		static readonly uint[] table = MakeTable();
		uint crc;

		public Crc32Managed()
		{
			HashSizeValue = 32;
			Initialize();
		}

		static uint[] MakeTable()
		{
			uint[] t = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				t[n] = c;
			}
			return t;
		}

		public override void Initialize()
		{
			crc = 0xFFFFFFFFu;
		}

		protected override void HashCore(byte[] array, int ibStart, int cbSize)
		{
			for (int i = ibStart; i < ibStart + cbSize; i++)
				crc = table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
		}

		protected override byte[] HashFinal()
		{
			return BitConverter.GetBytes(~crc);
		}
	}
}
