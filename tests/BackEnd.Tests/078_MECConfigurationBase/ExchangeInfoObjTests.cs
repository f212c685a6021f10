using MEC.Configuration.Base;
using Xunit;

namespace BackEnd.Tests.MECConfigurationBase
{
    public class ExchangeInfoObjTests
    {
        [Theory]
        [InlineData(0, ExchangeVersion.None)]
        [InlineData(1, ExchangeVersion.e2000)]
        [InlineData(4, ExchangeVersion.e2010)]
        [InlineData(8, ExchangeVersion.e2025)]
        [InlineData(9, ExchangeVersion.Unknown)]
        [InlineData(-1, ExchangeVersion.Unknown)]
        public void ModExch_SetsTheExchangeVersion(int code, ExchangeVersion expected)
        {
            var info = new ExchangeInfoObj { ModExch = code };
            Assert.Equal(expected, info.ExchangeVersion);
            Assert.Equal(code, info.ModExch);
        }
    }
}
