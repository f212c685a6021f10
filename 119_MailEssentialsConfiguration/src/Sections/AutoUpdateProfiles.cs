/*
 * Gives access to auto-update profiles by id. The indexer builds a new AutoUpdateProfile for any
 * id without checking that the row exists, so a missing id only fails on the first property read
 * or write.
 */
namespace MailEssentials.Configuration.Sections
{
    public class AutoUpdateProfiles
    {
        private readonly IConfiguration _configuration;

        public AutoUpdateProfiles(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public AutoUpdateProfile this[string id]
        {
            get
            {
                return new AutoUpdateProfile(id, _configuration);
            }
        }
    }
}
