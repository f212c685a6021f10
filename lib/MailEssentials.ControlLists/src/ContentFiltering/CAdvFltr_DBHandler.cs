namespace MailEssentials.ControlLists.ContentFiltering.AdvancedFiltering
{
	/// <summary>The advanced content-filtering rules.</summary>
	public class CAdvFltr_DBHandler : CContentRule_DBHandler<MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering>
	{
		protected override string TableName { get { return "AdvancedFilteringRules"; } }

		protected override string IdOf(MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering rule) { return rule.ID; }

		protected override int PriorityOf(MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering rule) { return rule.Priority; }

		protected override string DisplayNameOf(MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering rule) { return rule.DisplayName; }

		public int GetNumberOfAdvancedFilteringRules()
		{
			return Count();
		}

		public MEC.Configuration.Base.ContentFilteringRules.AdvancedFiltering GetAdvancedFilteringRule(int pageNumber, int pageSize)
		{
			return Get(pageNumber, pageSize);
		}
	}
}
