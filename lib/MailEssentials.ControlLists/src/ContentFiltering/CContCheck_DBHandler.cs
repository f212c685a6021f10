namespace MailEssentials.ControlLists.ContentFiltering.ContentChecking
{
	/// <summary>The keyword-filtering rules.</summary>
	public class CContCheck_DBHandler : CContentRule_DBHandler<MEC.Configuration.Base.ContentFilteringRules.ContentChecking>
	{
		protected override string TableName { get { return "KeywordFilteringRules"; } }

		protected override string IdOf(MEC.Configuration.Base.ContentFilteringRules.ContentChecking rule) { return rule.ID; }

		protected override int PriorityOf(MEC.Configuration.Base.ContentFilteringRules.ContentChecking rule) { return rule.Priority; }

		protected override string DisplayNameOf(MEC.Configuration.Base.ContentFilteringRules.ContentChecking rule) { return rule.DisplayName; }

		public int GetNumberOfKeywordFilteringRules()
		{
			return Count();
		}

		public MEC.Configuration.Base.ContentFilteringRules.ContentChecking GetKeywordFilteringRule(int pageNumber, int pageSize)
		{
			return Get(pageNumber, pageSize);
		}
	}
}
