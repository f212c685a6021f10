using System.Collections.Generic;
using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.MECConfigurationBase
{
    public class Ms365GatewayPublicIpsTests
    {
        [Fact]
        public void Check_SplitsEntriesAndDropsRepeats()
        {
            List<string> ranges;
            string invalid;
            var status = Ms365GatewayPublicIps.Check("203.0.114.7, 198.51.99.0/24;\n203.0.114.7  8.8.8.8/32", out ranges, out invalid);

            Assert.Equal(Ms365GatewayIpsStatus.Valid, status);
            Assert.Equal(new[] { "203.0.114.7", "198.51.99.0/24", "8.8.8.8/32" }, ranges);
            Assert.Null(invalid);
        }

        [Theory]
        [InlineData("")]
        [InlineData(" ;, \r\n")]
        [InlineData(null)]
        public void Check_NothingEntered_IsMissing(string entry)
        {
            string invalid;
            Assert.Equal(Ms365GatewayIpsStatus.Missing, Ms365GatewayPublicIps.Check(entry, out invalid));
        }

        [Theory]
        [InlineData("10.1.2.3")]
        [InlineData("172.20.0.1")]
        [InlineData("192.168.1.0/24")]
        [InlineData("127.0.0.1")]
        [InlineData("169.254.10.10")]
        [InlineData("100.64.0.1")]
        [InlineData("224.0.0.1")]
        [InlineData("8.8.8.0/23")]
        [InlineData("8.8.8.8/33")]
        [InlineData("8.8.8")]
        [InlineData("::1")]
        [InlineData("mail.example.com")]
        public void Check_RefusesEntriesThatAreNotPublicIPv4RangesFrom24To32(string bad)
        {
            List<string> ranges;
            string invalid;
            var status = Ms365GatewayPublicIps.Check("8.8.4.4, " + bad, out ranges, out invalid);

            Assert.Equal(Ms365GatewayIpsStatus.Invalid, status);
            Assert.Equal(bad, invalid);
            Assert.Empty(ranges);
        }

        [Fact]
        public void CheckQuarantineSettings_RequiresTheEntryInMicrosoft365ModeToo()
        {
            string invalid;
            Assert.Equal(Ms365GatewayIpsStatus.MailEssentialsRequiredMissing,
                Ms365GatewayPublicIps.CheckQuarantineSettings(Ms365QuarantineMode.Microsoft365, "", out invalid));
            Assert.Equal(Ms365GatewayIpsStatus.Valid,
                Ms365GatewayPublicIps.CheckQuarantineSettings(Ms365QuarantineMode.MailEssentials, "8.8.8.8", out invalid));
        }
    }
}
