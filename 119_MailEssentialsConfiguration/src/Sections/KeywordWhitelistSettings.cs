/*
 * Keyword whitelist settings backed by the kwhitebody and kwhitesubject tables of the antispam
 * configuration database. KeywordWhitelistSettings creates one collection per table in its
 * constructor and hands them out through the base class properties, so Refresh reloads these same
 * instances. Each collection's Load turns every stored word into a one-keyword condition, and
 * AddCondition writes a new word to its table before adding it in memory, leaving SaveChanges with
 * nothing to do.
 */
using System.Data.OleDb;

namespace MailEssentials.Configuration.Sections
{
    public sealed class KeywordWhitelistSettings : KeyCheckSettingsBase
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so callers that keep a reference see
        /// later loads and adds.
        /// </summary>
        private KWhiteBodyConditions _bodyConditions;
        private KWhiteSubjectConditions _subjectConditions;

        public KeywordWhitelistSettings(IConfiguration configuration) : base(configuration)
        {
            _bodyConditions = new KWhiteBodyConditions(configuration);
            _subjectConditions = new KWhiteSubjectConditions(configuration);
        }

        public override ConditionsCollectionBase BodyConditions
        {
            get { return _bodyConditions; }
        }

        public override ConditionsCollectionBase SubjectConditions
        {
            get { return _subjectConditions; }
        }
    }

    public class KWhiteBodyConditions : ConditionsCollectionBase
    {
        public KWhiteBodyConditions(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Reads every row of kwhitebody and adds it as a condition marked Unmodified, since it
        /// already matches the table.
        /// </summary>
        public override void Load()
        {
            Log.Info("Loading KWhite Body conditions");

            var connection = Configuration.GetAntispamConfDb();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT [word] FROM [kwhitebody]";
                using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    KeyCheckCondition condition = new KeyCheckCondition();
                    // The single-argument AddKeyword gives the stored word the Or operator, which
                    // is never rendered for a first keyword, so the condition's text is just the
                    // word.
                    condition.AddKeyword(reader["word"].ToString());
                    Conditions.Add(condition, EntryState.Unmodified);
                }
            }
        }

        public override void AddCondition(KeyCheckCondition condition)
        {
            // A condition already present is skipped before any database write, so adding the same
            // word twice leaves the table unchanged.
            if (Conditions.ContainsKey(condition))
                return;

            Log.Info("Storing body condition [{0}]", condition.ToString());
            var connection = Configuration.GetAntispamConfDb();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "INSERT INTO [kwhitebody]([word]) VALUES (?)";
                // Only the first keyword's text is stored; the table has a single word column,
                // matching how Load rebuilds one-keyword conditions.
                command.Parameters.Add("?", OleDbType.VarChar).Value = condition.Keywords[0].Keyword;
                // A zero row count throws, so base.AddCondition is reached only after the row is
                // in the table.
                if (command.ExecuteNonQuery() == 0)
                {
                    throw ConfigurationException.Create("Failed to add keyword whitelist body condition");
                }
            }

            base.AddCondition(condition);
        }

        /// <summary>
        /// Nothing to save: AddCondition writes each condition to the table as soon as it is added.
        /// </summary>
        protected override void SaveChanges()
        {
        }
    }

    public class KWhiteSubjectConditions : ConditionsCollectionBase
    {
        public KWhiteSubjectConditions(IConfiguration configuration)
            : base(configuration)
        {
        }

        /// <summary>
        /// Same steps as the body collection, reading from kwhitesubject.
        /// </summary>
        public override void Load()
        {
            Log.Info("Loading KWhite Subject conditions");

            var connection = Configuration.GetAntispamConfDb();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT [word] FROM [kwhitesubject]";
                using (var reader = command.ExecuteReader())
                while (reader.Read())
                {
                    KeyCheckCondition condition = new KeyCheckCondition();
                    condition.AddKeyword(reader["word"].ToString());
                    Conditions.Add(condition, EntryState.Unmodified);
                }
            }
        }

        public override void AddCondition(KeyCheckCondition condition)
        {
            if (Conditions.ContainsKey(condition))
                return;

            Log.Info("Storing subject condition [{0}]", condition.ToString());
            var connection = Configuration.GetAntispamConfDb();

            using (var command = connection.CreateCommand())
            {
                command.CommandText = "INSERT INTO [kwhitesubject]([word]) VALUES (?)";
                // As for body conditions, only the first keyword's text goes into the word column.
                command.Parameters.Add("?", OleDbType.VarChar).Value = condition.Keywords[0].Keyword;
                if (command.ExecuteNonQuery() == 0)
                {
                    throw ConfigurationException.Create("Failed to add keyword whitelist subject condition");
                }
            }

            base.AddCondition(condition);
        }

        /// <summary>
        /// Empty for the same reason as the body collection: additions are written immediately.
        /// </summary>
        protected override void SaveChanges()
        {
        }
    }
}
