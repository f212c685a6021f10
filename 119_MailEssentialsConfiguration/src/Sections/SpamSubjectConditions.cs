/*
 * Supplies the subject column name, the operand column name and the update statement that
 * SpamConditionsBase reads through its overridden members. The statement writes the subject and
 * subjectoperand columns of the antispam row with id 1, using two positional ? placeholders in
 * that order. Load logs a message and then delegates to the base class.
 */
namespace MailEssentials.Configuration.Sections
{
    public class SpamSubjectConditions : SpamConditionsBase
    {
        public SpamSubjectConditions(IConfiguration configuration)
            : base(configuration)
        {
        }

        protected override string OperandName
        {
            get { return "subjectoperand"; }
        }

        protected override string PartName
        {
            get { return "subject"; }
        }

        protected override string UpdateQuery
        {
            get { return "UPDATE [antispam] SET [subject]=?, [subjectoperand]=? WHERE [id]=1"; }
        }

        public override void Load()
        {
            ConfigurationElement.Log.Info("Loading spam subject keywords and operands");
            base.Load();
        }
    }
}
