namespace LANDETRO.Common.Win.Localization
{
	public partial class LocalizationProvider
	{
		/// <summary>
		/// The URL prefix of a product's notification templates, "http://templates.landetro.com/", the
		/// prefix that the product's plug-ins also write their template URLs with (".../notifymanager",
		/// ".../quaractionform"). A template URL is this prefix plus the template id, the name of the
		/// template's folder under the TemplatePath app setting.
		/// </summary>
		public static string GetLocalizedTemplateName(string product)
		{
			return "http://templates.landetro.com/";
		}
	}
}
