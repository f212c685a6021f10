/*
 * Edits the general part of an advanced filtering rule: its name, which part of a message to test,
 * how the search text matches, and which mail directions it applies to. InitPage maps the rule's
 * boolean flags onto two drop-down selections, and SavePage maps the selections back to flags on
 * the same AdvancedRuleInfo. Page_Load localizes the drop-down texts and registers CheckRuleName
 * and IsRegexValid, which the actions tab's validateInput calls.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
	public class AdvancedFilteringGeneral : TabPage
	{
		protected Label PrefixContainer;
		protected Literal LtRuleName;
		protected Literal LtSpecigyFirendlyRuleName;
		protected TextBox txtRuleName;
		protected Literal ltCondition;
		protected Literal LtChooseCondition;
		protected DropDownList ddlEmailPart;
		protected DropDownList ddlTextPart;
		protected TextBox txtFreeText;
		protected Literal LtEmailChecking;
		protected Literal LtRuleCanBeApplied;
		protected CheckBox chkInbound;
		protected CheckBox chkOutbound;
		protected CheckBox chkInternal;
		protected Label SuffixContainer;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

		protected void Page_Load(object sender, EventArgs e)
		{
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.Title"), "~/Img/advanced_content.gif");
			SuffixContainer.Text = MasterClass.getLowContainerHeader();

			// Outside Exchange mode the internal checkbox is unchecked and hidden, so SavePage
			// stores isCheckInternal as false.
			if (!MasterClass.IsMEInstalledInExchangeMode())
			{
				chkInternal.Checked = false;
				chkInternal.Visible = false;
			}
			// CheckRuleName passes the name through trm, writes it back and rejects an empty
			// result. IsRegexValid compares the drop-down value, not its display text, with
			// "Matches Regex". It then lets the browser's RegExp constructor compile the search
			// text and shows the error message on failure; for example "a(" fails.
			string script = "<script type=\"text/javascript\">\r\n" +
							"function CheckRuleName()\r\n" +
							"{\r\n" +
							"\tvar rulename = document.getElementById(\"" + txtRuleName.ClientID + "\");\t\r\n" +
							"\trulename.value = trm(rulename.value);\r\n" +
							"\tif (rulename.value == \"\")\r\n" +
							"\t{\r\n" +
							"\t\talert('" + StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.RuleCannotBeEmpty") + "');\r\n" +
							"\t\treturn false;\r\n" +
							"\t}\r\n" +
							"\telse\r\n" +
							"\t\treturn true;\r\n" +
							"}\r\n" +
							"\r\n" +
							"function IsRegexValid()\r\n" +
							"{\r\n" +
							"\tif (document.getElementById(\"" + ddlTextPart.ClientID + "\").value != \"Matches Regex\")\r\n" +
							"\t\treturn true;\r\n" +
							"\ttry { new RegExp(document.getElementById(\"" + txtFreeText.ClientID + "\").value); return true; }\r\n" +
							"\tcatch (e) { alert('" + StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.RegexError") + " ' + e.message); return false; }\r\n" +
							"}\r\n" +
							"</script>";
		

			
			this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "script", script);
			// Items are found by their fixed values and only their display text is localized, so
			// SelectedValue and the client regex check keep working in any language. A value
			// missing from the markup makes FindByValue return null and throws here.
			ddlEmailPart.Items.FindByValue("Headers").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlEmailPartHeaders");
			ddlEmailPart.Items.FindByValue("Subject").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlEmailPartSubject");
			ddlEmailPart.Items.FindByValue("Body").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlEmailPartBody");
			ddlEmailPart.Items.FindByValue("Attachment Name").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlEmailPartAttachmentName");
			ddlEmailPart.Items.FindByValue("Attachment Content").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlEmailPartAttachmentContent");
			ddlTextPart.Items.FindByValue("Starts With").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlTextPartStartsWith");
			ddlTextPart.Items.FindByValue("Ends With").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlTextPartEndsWith");
			ddlTextPart.Items.FindByValue("Contains").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlTextPartContains");
			ddlTextPart.Items.FindByValue("Matches Exactly").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlTextPartMatchesExactly");
			ddlTextPart.Items.FindByValue("Matches Regex").Text = StringsProvider1.GetString("/AdvancedFilteringGeneral_ascx.ddlTextPartMatchesRegex");
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			AdvancedRuleInfo info = (AdvancedRuleInfo)obj;
			txtRuleName.Text = info.displayName;
			chkInbound.Checked = info.isCheckInbound;
			chkOutbound.Checked = info.isCheckOutbound;
			chkInternal.Checked = info.isCheckInternal;

			// Flags are tested in a fixed order and the first true one wins, so a rule with both
			// isCheckSubject and isCheckBody set shows Subject. With no flag set, the drop-down
			// keeps its markup default.
			if (info.isCheckHeaders)
			{
				ddlEmailPart.SelectedValue = "Headers";
			}
			else if (info.isCheckSubject)
			{
				ddlEmailPart.SelectedValue = "Subject";
			}
			else if (info.isCheckBody)
			{
				ddlEmailPart.SelectedValue = "Body";
			}
			else if (info.isCheckAttachmentName)
			{
				ddlEmailPart.SelectedValue = "Attachment Name";
			}
			else if (info.isCheckAttachmentContent)
			{
				ddlEmailPart.SelectedValue = "Attachment Content";
			}


			// Uses the same first-match order for the match type, starting with isStartsWith.
			if (info.isStartsWith)
			{
				ddlTextPart.SelectedValue = "Starts With";
			}
			else if (info.isEndsWith)
			{
				ddlTextPart.SelectedValue = "Ends With";
			}
			else if (info.isContains)
			{
				ddlTextPart.SelectedValue = "Contains";
			}
			else if (info.isMatchExactly)
			{
				ddlTextPart.SelectedValue = "Matches Exactly";
			}
			else if (info.isMatchRegex)
			{
				ddlTextPart.SelectedValue = "Matches Regex";
			}
			txtFreeText.Text = info.searchString;
		}

		public override object SavePage(object obj)
		{
			AdvancedRuleInfo info = (AdvancedRuleInfo)obj;
			info.displayName = txtRuleName.Text;
			info.isCheckInbound = chkInbound.Checked;
			info.isCheckOutbound = chkOutbound.Checked;
			info.isCheckInternal = chkInternal.Checked;

			// Only the flag for the chosen value is set to true and no flag is cleared, so the
			// other flags keep whatever values info arrived with.
			switch (ddlEmailPart.SelectedValue)
			{ 
				case "Headers":
					info.isCheckHeaders = true;
					break;
				case "Subject":
					info.isCheckSubject = true;
					break;
				case "Body":
					info.isCheckBody = true;
					break;
				case "Attachment Name":
					info.isCheckAttachmentName = true;
					break;
				case "Attachment Content":
					info.isCheckAttachmentContent  = true;
					break;
			}

			// Sets the match-type flags the same way: only the chosen one becomes true.
			switch (ddlTextPart.SelectedValue)
			{
				case "Starts With":
					info.isStartsWith = true;
					break;
				case "Ends With":
					info.isEndsWith = true;
					break;
				case "Contains":
					info.isContains = true;
					break;
				case "Matches Exactly":
					info.isMatchExactly = true;
					break;
				case "Matches Regex":
					info.isMatchRegex = true;
					break;
			}
			info.searchString = txtFreeText.Text;

			return info;
		}

		protected override void OnInit(EventArgs e)
		{
			StringsProvider1.BeginInit();
			StringsProvider1.EndInit();
			base.OnInit(e);
		}
	}
}
