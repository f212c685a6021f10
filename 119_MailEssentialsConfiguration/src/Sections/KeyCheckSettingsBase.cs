/*
 * Base for keyword settings that own a body and a subject condition collection; Refresh reloads
 * both from storage through their Load methods, body first and then subject.
 */
namespace MailEssentials.Configuration.Sections
{
    public abstract class KeyCheckSettingsBase : ConfigurationElement
    {
        protected KeyCheckSettingsBase(IConfiguration configuration) : base(configuration)
        {
        }

        public abstract ConditionsCollectionBase BodyConditions { get; }
        public abstract ConditionsCollectionBase SubjectConditions { get; }

        public virtual void Refresh()
        {
            Log.Info("Refreshing body and subject conditions");
            BodyConditions.Load();
            SubjectConditions.Load();
        }
    }
}
