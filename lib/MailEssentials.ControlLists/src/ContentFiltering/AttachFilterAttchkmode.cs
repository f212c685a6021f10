namespace MailEssentials.ControlLists.ContentFiltering.AttachmentFiltering
{
	/// <summary>The attachment checking modes of an attachment-filtering rule (its ATTACHFILTER value).</summary>
	public static class AttachFilterAttchkmode
	{
		/// <summary>Every attachment (1: the listed file types, 2: all but those).</summary>
		public const int CHECK_ALL_ATTACHMENTS = 0;
	}
}
