/*
 * Edits the language blocking settings of a LanguageDetectionObj: whether blocking is on, whether
 * listed languages are blocked or all others are, and which languages are listed. InitPage builds
 * the checkbox list from an XML locale file, with one item per group id whose value joins that
 * group's locale ids with '|', and ticks each item from theObj.LocaleIDs. SavePage splits each
 * item's value back into ids and adds one LanguageDetectionLocale per id, carrying the item's
 * selection. Page_Load registers the client check isAnyLanguageChecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using MEC.ConfigurationServices.Base;

namespace SelraNix.Configuration
{

	public class LanguageDetectionGeneral : SelraNix.Configuration.TabPage
	{
		protected Label PrefixContainer;
		protected Label lblLanguagesHeader;
		protected CheckBox chkBlockLanguages;
		protected RadioButton rdbBlockList;
		protected RadioButton rdbBlockAllExceptList;
		protected Label lblLanguagesTitle;
		protected CheckBoxList cblLanguages;
		protected Label SuffixContainer;
		protected MEStringsProvider StringsProvider1;

		/// <summary>
		/// The registered function returns true when blocking is unticked or any checkbox inside
		/// the list is checked, found by using the list's ClientID as a CSS id selector.
		/// </summary>
		protected void Page_Load(System.Object sender, System.EventArgs e)
		{
			
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/LanguageDetectionGeneral_ascx.Header"), "~/Img/language_detection_module.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();
			
			
			// Apply of LanguageDetection.aspx asks this tab whether a language is chosen when blocking is on
			Page.ClientScript.RegisterClientScriptBlock(GetType(), "languages", "<script type=\"text/javascript\">\r\n" +
				"function isAnyLanguageChecked()\r\n{\r\n" +
				"\tif (!document.getElementById(\"" + chkBlockLanguages.ClientID + "\").checked || document.querySelector(\"#" + cblLanguages.ClientID + " input:checked\") != null)\r\n\t\treturn true;\r\n" +
				"\talert('" + StringsProvider1.GetString("/HeaderCheckingLanguage_ascx.ChooseLanguageMessage") + "');\r\n\treturn false;\r\n}\r\n</script>");
		}

		public override void InitPage(string tabId, Object obj, bool postback)
		{
			
			LanguageDetectionObj theObj = (LanguageDetectionObj) obj;

			chkBlockLanguages.Checked = theObj.IsEnabled;

			// Set the blocking option.
			rdbBlockList.Checked = (theObj.LanguageListBlockingType == LanguageListBlockingType.LIST);
			// Any blocking type other than LIST selects the block-all-except option.
			if (!rdbBlockList.Checked)
			{
				rdbBlockAllExceptList.Checked = true;
			}

			// The list is cleared first because InitPage rebuilds every item each time it runs.
			cblLanguages.Items.Clear();

			string xmlFilePath = Server.MapPath("../../settings/LanguageDetection_Locales.xml");

			Dictionary<string, string> localeGroupIdEntries = new Dictionary<string, string>();
			
			XDocument doc = XDocument.Load(xmlFilePath);
			// doc.Elements() yields only the root, so entries are its children. A localeid is
			// filed under the groupid read before it in the same entry, and a group id repeated
			// across entries merges into one item. For example, groupid A with localeids 10 and 11
			// yields key A and value '10|11'.
			foreach (XElement element in doc.Elements())
			{
				foreach (XElement subElement in element.Elements())
				{
					String localeName = string.Empty;
					String localeId = string.Empty;
					foreach (XElement item in subElement.Elements())
					{
						if (item.Name.LocalName.ToLowerInvariant() == "groupid")
						{
							localeId = item.Value;
						}
						else if (item.Name.LocalName.ToLowerInvariant() == "localeid")
						{
							if (localeGroupIdEntries.ContainsKey(localeId))
							{
								localeGroupIdEntries[localeId] = localeGroupIdEntries[localeId] + "|" + item.Value;
							}
							else
							{
								localeGroupIdEntries.Add(localeId, item.Value);
							}
						}
					}
				}
			}

			foreach (string localeText in localeGroupIdEntries.Keys)
			{
				string localeIds = localeGroupIdEntries[localeText];
				ListItem item = new ListItem(localeText, localeGroupIdEntries[localeText]);
				string[] localeIdsSplit = localeIds.Split('|');
				foreach (var localeId in localeIdsSplit)
				{
					if (!string.IsNullOrWhiteSpace(localeId))
					{
						// FirstOrDefault gives false when no stored locale matches, and
						// Int32.Parse throws on a non-numeric id; Selected is overwritten on each
						// pass, so the group's last id decides the tick.
						bool isSelected = theObj.LocaleIDs
							.Where(locale => locale.LocaleID == Int32.Parse(localeId))
							.Select(locale => locale.IsEnabled)
							.FirstOrDefault();
						item.Selected = isSelected;
					}
				}

				cblLanguages.Items.Add(item);
			}
		}

		public override object SavePage(Object obj)
		{

			LanguageDetectionObj theObj = (LanguageDetectionObj)obj;

			theObj.IsEnabled = chkBlockLanguages.Checked;

			if (rdbBlockList.Checked)
			{
				theObj.LanguageListBlockingType = LanguageListBlockingType.LIST;
			}
			else
			{
				theObj.LanguageListBlockingType = LanguageListBlockingType.NOT_LIST;
			}

			foreach (ListItem item in cblLanguages.Items)
			{
				string localeText = item.Value;
				string[] localeTextSplit = localeText.Split('|');
				foreach (var localeId in localeTextSplit)
				{
					if (!string.IsNullOrWhiteSpace(localeId))
					{
						// One entry per id is appended to theObj.LocaleIDs, each carrying the
						// group's single selection state.
						theObj.LocaleIDs.Add(new LanguageDetectionLocale(Int32.Parse(localeId), item.Selected));
					}
				}
			}

			return theObj;
		}

        protected override void OnInit(EventArgs e)
        {
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();
            base.OnInit(e);
        }
    }
	
}
