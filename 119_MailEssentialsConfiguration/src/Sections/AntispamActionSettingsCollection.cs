/*
 * Hands out settings objects for rows of the actions table, looked up by string id.
 */
namespace MailEssentials.Configuration.Sections
{
    public class AntispamActionSettingsCollection
    {
        private readonly IConfiguration _configuration;

        public AntispamActionSettingsCollection(IConfiguration configuration)
        {
            this._configuration = configuration;
        }

        /// <summary>
        /// Each access builds a new object bound to the id. Nothing is cached, so two lookups of
        /// the same id return two distinct objects.
        /// </summary>
        public AntispamActionSettings this[string id]
        {
            get
            {
                return new AntispamActionSettings(this._configuration) {Id = id};
            }
        }
    }
}
