using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using MailEssentials.Configuration.Sections;
using MailEssentials.Utilities.Net;
using Xunit;

namespace BackEnd.Tests.MailEssentialsConfiguration
{
    public class AntispamRulesTests
    {
        [Fact]
        public void AuthorizedIpRangeBecomesCidrBlocks()
        {
            // Antispoofing.AddAuthorizedIp stores range.ToAddressWithCIDR() for each block of an imported range.
            List<string> blocks = IPRange.Parse(IPAddress.Parse("10.0.0.1"), IPAddress.Parse("10.0.0.6")).Select(r => r.ToAddressWithCIDR()).ToList();
            Assert.Equal(new[] { "10.0.0.1/32", "10.0.0.2/31", "10.0.0.4/31", "10.0.0.6/32" }, blocks);

            Assert.Equal(new[] { "192.168.0.0/16" }, IPRange.Parse(IPAddress.Parse("192.168.0.0"), IPAddress.Parse("192.168.255.255")).Select(r => r.ToAddressWithCIDR()));
            Assert.Equal(new[] { "0.0.0.0/0" }, IPRange.Parse(IPAddress.Parse("0.0.0.0"), IPAddress.Parse("255.255.255.255")).Select(r => r.ToAddressWithCIDR()));
        }

        [Fact]
        public void SubnetMaskGivesCidrNetwork()
        {
            uint bits = IPAddress.Parse("255.255.254.0").GetConsecutiveSignificantBits();
            Assert.Equal(23u, bits);
            Assert.Equal("172.16.2.0/23", IPRange.Parse(IPAddress.Parse("172.16.3.9"), (int)bits).ToAddressWithCIDR());
            Assert.Throws<System.ArgumentException>(() => IPRange.Parse(IPAddress.Parse("10.0.0.9"), IPAddress.Parse("10.0.0.1")).ToList());
        }

        [Fact]
        public void SpamKeywordBlobsAreDecoded()
        {
            // Keyword blob: UTF-16 keywords each closed by 00 00; operand blob: little-endian uint per keyword.
            MemoryStream words = new MemoryStream();
            foreach (string w in new[] { "cheap", "pills", "viagra" })
            {
                byte[] b = Encoding.Unicode.GetBytes(w);
                words.Write(b, 0, b.Length);
                words.WriteByte(0);
                words.WriteByte(0);
            }
            MemoryStream operands = new MemoryStream();
            foreach (uint op in new uint[] { 0x20000000, 0x11000001, 0x30000002 })
            {
                operands.Write(new[] { (byte)op, (byte)(op >> 8), (byte)(op >> 16), (byte)(op >> 24) }, 0, 4);
            }

            Assert.Equal(new[] { "cheap", "pills", "viagra" }, SpamKeyCheckSettings.ParseStringListFromStream(words));
            Assert.Equal(new uint[] { 0x20000000, 0x11000001, 0x30000002 }, SpamKeyCheckSettings.ParseUintListFromStream(operands));
        }
    }
}
