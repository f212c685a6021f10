namespace MailEssentials.ControlLists.ContentFiltering.AttachmentFiltering
{
	/// <summary>The attachment-filtering rules.</summary>
	public class CAttachFltr_DBHandler : CContentRule_DBHandler<MEC.Configuration.Base.ContentFilteringRules.AttachmentFiltering>
	{
		protected override string TableName { get { return "AttachmentFilteringRules"; } }

		protected override string IdOf(MEC.Configuration.Base.ContentFilteringRules.AttachmentFiltering rule) { return rule.ID; }

		protected override int PriorityOf(MEC.Configuration.Base.ContentFilteringRules.AttachmentFiltering rule) { return rule.Priority; }

		protected override string DisplayNameOf(MEC.Configuration.Base.ContentFilteringRules.AttachmentFiltering rule) { return rule.DisplayName; }

		public int GetNumberOfAttachmentFilteringRules()
		{
			return Count();
		}

		public MEC.Configuration.Base.ContentFilteringRules.AttachmentFiltering GetAttachmentFilteringRule(int pageNumber, int pageSize)
		{
			return Get(pageNumber, pageSize);
		}
	}
}
