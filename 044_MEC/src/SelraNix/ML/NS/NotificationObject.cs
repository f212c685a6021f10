using System;
using LANDETRO.Common.Win.Localization;

namespace SelraNix.ML.NS
{
	/// <summary>
	/// The notification client under its older name: the same notification services
	/// (MEC.NotificationServices). The older template URLs ("http://templates.landetro.com/selranix/&lt;id&gt;")
	/// name the template by their last segment, the template's folder under TemplatePath.
	/// </summary>
	public class NotificationObject : MEC.NotificationServices.NotificationObject
	{
		public NotificationObject(string templateUrl)
			: base(LocalizationProvider.GetLocalizedTemplateName("MEComplete") + templateUrl.Substring(templateUrl.LastIndexOf('/') + 1))
		{
		}
	}

	/// <summary>Sender and recipients of a notification.</summary>
	[Serializable]
	public class MessageEnvelope : MEC.NotificationServices.MessageEnvelope
	{
	}
}

namespace SelraNix.ML.NS.Base
{
	// Imported by the older callers next to SelraNix.ML.NS; they use nothing from it.
	internal static class NamespaceMarker
	{
	}
}

namespace MailEssentials.NotificationServices
{
	// The notification client's namespace in the newer callers, which import it and use MEC.NotificationServices.
	internal static class NamespaceMarker
	{
	}
}
