/*
 * Base for objects bound to an IConfiguration, which supplies their database connections. The
 * configuration can be reassigned after construction, as the query helper does for each element it
 * fetches or initializes.
 */
using MailEssentials.Logger;

namespace MailEssentials.Configuration
{
    public abstract class ConfigurationElement
    {
        protected static readonly ILogger Log = LogManager.GetLogger("Configuration");

        private IConfiguration _configuration;

        protected ConfigurationElement(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        protected internal IConfiguration Configuration
        {
            get
            {
                return _configuration;
            }

            set
            {
                _configuration = value;
            }
        }
    }

}
