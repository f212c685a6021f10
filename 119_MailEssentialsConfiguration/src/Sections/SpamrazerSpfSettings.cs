/*
 * Exposes the SPF scoring switch as a bool backed by the "spamscorespf" feature flag. It reads and
 * writes the flag through Configuration.Features and holds no stored value of its own.
 */
using System.Data.OleDb;

namespace MailEssentials.Configuration.Sections
{
    public class SpamrazerSpfSettings : ConfigurationElement
    {
        public SpamrazerSpfSettings(IConfiguration configuration)
            : base(configuration)
        {

        }


        public bool Enabled
        {
            get { return Configuration.Features.IsEnabled("spamscorespf"); }
            set { Configuration.Features.SetEnabled("spamscorespf", value); }
        }
    }
}
