using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace MailEssentials.Utilities.Net
{
    /// <summary>
    /// An IPv4 network: a base address and a CIDR prefix length.
    /// </summary>
    public class IPRange
    {
        private readonly uint network;
        private readonly int bits;

        private IPRange(uint network, int bits)
        {
            this.network = network;
            this.bits = bits;
        }

        /// <summary>The network of the given address with the given prefix length (host bits are cleared).</summary>
        public static IPRange Parse(IPAddress address, int bits)
        {
            if (bits < 0 || bits > 32)
            {
                throw new ArgumentOutOfRangeException("bits");
            }
            return new IPRange(ToUInt32(address) & Mask(bits), bits);
        }

        /// <summary>The smallest list of CIDR networks that covers exactly start..end (inclusive).</summary>
        public static IEnumerable<IPRange> Parse(IPAddress start, IPAddress end)
        {
            ulong first = ToUInt32(start);
            ulong last = ToUInt32(end);
            if (first > last)
            {
                throw new ArgumentException("The start address is above the end address.");
            }

            List<IPRange> ranges = new List<IPRange>();
            while (first <= last)
            {
                int bits = 32;
                // widen the block while it stays aligned on first and inside last
                while (bits > 0)
                {
                    ulong size = 1UL << (33 - bits);
                    if ((first & (size - 1)) != 0 || first + size - 1 > last)
                    {
                        break;
                    }
                    bits--;
                }
                ranges.Add(new IPRange((uint)first, bits));
                first += 1UL << (32 - bits);
            }
            return ranges;
        }

        /// <summary>"a.b.c.d/n"</summary>
        public string ToAddressWithCIDR()
        {
            return string.Concat(ToAddress(network).ToString(), "/", bits.ToString());
        }

        internal static uint ToUInt32(IPAddress address)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("Only IPv4 addresses are supported.");
            }
            byte[] b = address.GetAddressBytes();
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }

        private static IPAddress ToAddress(uint value)
        {
            return new IPAddress(new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }

        private static uint Mask(int bits)
        {
            return bits == 0 ? 0u : uint.MaxValue << (32 - bits);
        }
    }

    public static class IPAddressExtensions
    {
        /// <summary>The number of leading one bits of a subnet mask (255.255.255.0 gives 24).</summary>
        public static uint GetConsecutiveSignificantBits(this IPAddress mask)
        {
            uint value = IPRange.ToUInt32(mask);
            uint count = 0;
            while (count < 32 && (value & (0x80000000u >> (int)count)) != 0)
            {
                count++;
            }
            return count;
        }
    }
}
