/*
 * Supplies the body column name, the operand column name and the update statement that
 * SpamConditionsBase reads through its overridden members. The statement writes the body and
 * bodyoperand columns of the antispam row with id 1, using two positional ? placeholders in that
 * order. Load logs a message and then delegates to the base class.
 */
namespace MailEssentials.Configuration.Sections
{
    public class SpamBodyConditions : SpamConditionsBase
    {
        public SpamBodyConditions(IConfiguration configuration)
            : base(configuration)
        {
        }

        protected override string OperandName
        {
            get { return "bodyoperand"; }
        }

        protected override string PartName
        {
            get { return "body"; }
        }

        protected override string UpdateQuery
        {
            get { return "UPDATE [antispam] SET [body]=?, [bodyoperand]=? WHERE [id]=1"; }
        }

        public override void Load()
        {
            ConfigurationElement.Log.Info("Loading spam body keywords and operands");
            base.Load();
        }
    }
}
