/*
 * Names the six columns of a rules DataTable, so that row-editing code can work on tables whose
 * rule, status and priority columns are named differently. The enabled and up/down image columns
 * always get the fixed names IsEnabled, UpImg and DownImg, and every setter is private, so a
 * schema cannot change after construction.
 */
namespace SelraNix.Configuration.Utilities
{
    /// <summary>
    /// Schema of rules table of ContentFiltering.
    /// It is neccessary to be able to change RulesTableUtilitites
    /// for different tables with identical rule format (BC, etc)
    /// </summary>
    public class RulesTableSchema
    {
        public RulesTableSchema()
          : this(
                ColRule,
                ColStatus,
                ColPriority
            )
        { }


        public RulesTableSchema(
            string rule,
            string status,
            string priority
        )
        {
            this.ColumnIsEnabled = ColIsEnabled;
            this.ColumnRule = rule;
            this.ColumnStatus = status;
            this.ColumnPriority = priority;
            this.ColumnUpImage = "UpImg";
            this.ColumnDownImage = "DownImg";
        }

        public string ColumnIsEnabled { get; private set; }
        public string ColumnRule { get; private set; }
        public string ColumnStatus { get; private set; }
        public string ColumnPriority { get; private set; }
        public string ColumnUpImage { get; private set; }
        public string ColumnDownImage { get; private set; }


        /// <summary>
        /// Uses Rule, Status and Priority; it is the starting schema of every ListPageBase.
        /// </summary>
        public static readonly RulesTableSchema Default = new RulesTableSchema();

        private const string ColIsEnabled = "IsEnabled";
        private const string ColRule = "Rule";
        private const string ColStatus = "Status";
        private const string ColPriority = "Priority";

        private const string ColUpImage = "UpImg";
        private const string ColDownImage = "DownImg";
    }
}
