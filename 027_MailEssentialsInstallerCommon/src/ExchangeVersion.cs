/*
 * Exchange versions the installer detects, plus NotInstalled, Any and Unknown. The numbers do not
 * follow release order: Any and Unknown sit between 2013 and 2016.
 */
namespace MailEssentials.Installer.Common
{
    public enum ExchangeVersion
    {
        NotInstalled = 0,
        Exchange2003 = 1,
        Exchange2007 = 2,
        Exchange2010 = 3,
        Exchange2013 = 4,
        Exchange2016 = 7,
        Exchange2019 = 8,
        Exchange2025 = 9,
        Any = 5,
        Unknown = 6
    }

    public interface IExchangeInformation
    {
        bool IsPresent { get; }
        ExchangeVersion Version { get; }

        string ServerName { get; }

        ExchangeFeatures InstalledFeatures { get; }
    }
}
