/*
 * Holds the per-message state for subject tagging: the flags that decide how and whether to tag,
 * and the subject strings before and after the change.
 */
namespace SelraNix.ML.QAS.Plugins
{
	internal class TaggingContext
	{
		public TaggingContext(string initialMailSubject, int currentAction)
		{
			IsTaggingDisabled = false;
			CurrentAction = currentAction;
			PrependTag = true;
			UseXHeaderInsteadOfTag = false;
			AddBlockReport = false;
			FwSubject = false;
			BlockReport = string.Empty;
			OldFwSubject = string.Empty;
			NewFwSubject = string.Empty;
			// Old and new subject both start as the incoming subject, so they stay equal until
			// tagging rewrites NewSubject.
			OldSubject = initialMailSubject;
			NewSubject = initialMailSubject;
		}

		public bool IsTaggingDisabled { get; set; }
		/// <summary>
		/// IsTaggingSet and RawDataFilePath are not set by the constructor, so they start as false
		/// and null.
		/// </summary>
		public bool IsTaggingSet { get; set; }
		public string RawDataFilePath { get; set; }
		public int CurrentAction { get; set; }
		public bool PrependTag { get; set; }
		public bool UseXHeaderInsteadOfTag { get; set; }
		public bool AddBlockReport { get; set; }
		public bool FwSubject { get; set; }
		public string BlockReport { get; set; }
		public string OldSubject { get; set; }
		public string NewSubject { get; set; }
		public string OldFwSubject { get; set; }
		public string NewFwSubject { get; set; }
	}
}
