/*
 * Edits the body-keyword and attachment-extension part of a content rule as one tab of a tabbed
 * editor. InitPage copies a ContentRuleInfo into the checkboxes, radio buttons and two list boxes.
 * It also writes each list into a hidden field as a string with a ';' after every item. On
 * postback the lists travel in the hidden fields rather than the list boxes: PreRender rebuilds
 * the boxes from them, and SavePage parses them back into the rule. Whatever changes the hidden
 * values must keep the form "item;item;" with a trailing ';' after every entry, or the last item
 * is lost.
 */
namespace SelraNix.Configuration
{
	using System;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using MailEssentials.StringsProvider;

	public class ContentCheckingAdd5 : TabPage
	{
		protected Label LBL_Title;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		/// <summary>
		/// Extensions of the rule, each followed by ';', for example "exe;bat;"; SavePage and
		/// PreRender read the posted value back.
		/// </summary>
		protected HtmlInputHidden hiddenInput2;
		protected CheckBox CHK_CCBody;
		protected ListBox LB_Conditions;
		protected TextBox TXB_Condition;
		protected CheckBox CHK_WholeWords;
		protected CheckBox CHK_AttChk;
		protected RadioButton RB_ThisList;
		protected RadioButton RB_AllExcept;
		protected ListBox LB_Ext;
		protected TextBox TXB_AddExtension;
		protected Label LBL_Rules;
		/// <summary>
		/// Body conditions, in the same ';'-terminated form as hiddenInput2.
		/// </summary>
		protected HtmlInputHidden hiddenInput3;

		/// <summary>
		/// Appends to the hidden fields with +=, so each call adds the lists again. Every item gets
		/// a trailing ';', which the readers in SavePage and PreRender depend on.
		/// </summary>
		public override void InitPage(string tabId, object obj, bool postback)
		{
			ContentRuleInfo c = (ContentRuleInfo)obj;
			this.CHK_CCBody.Checked = c.checkbody;
			this.CHK_WholeWords.Checked = c.bodywholewords;
			this.CHK_AttChk.Checked = c.attchk;
			this.RB_ThisList.Checked = c.attchkthislist;
			this.RB_AllExcept.Checked = c.attchkallexceptthislist;
			for (int i=0; i < c.extensions.Count; i++)
			{
				LB_Ext.Items.Add(c.extensions[i].ToString());
				this.hiddenInput2.Value += c.extensions[i].ToString() + ";";
			}
			for (int i=0; i < c.bodyconditions.Count; i++)
			{
				LB_Conditions.Items.Add(c.bodyconditions[i].ToString());
				this.hiddenInput3.Value += c.bodyconditions[i].ToString() + ";";
			}
		}

		public override object SavePage(object obj)
		{
			ContentRuleInfo c = (ContentRuleInfo)obj;
			c.checkbody = this.CHK_CCBody.Checked;
			c.bodywholewords = this.CHK_WholeWords.Checked;
			c.attchk = this.CHK_AttChk.Checked;
			c.attchkthislist = this.RB_ThisList.Checked;
			c.attchkallexceptthislist = this.RB_AllExcept.Checked;
			string[] exts = this.hiddenInput2.Value.Split(';');
			// Split leaves an empty last piece after the final ';', so the loop stops at Length-1.
			// "exe;bat;" gives ["exe","bat",""] and adds exe and bat; an empty field gives [""]
			// and adds nothing.
			for (int i=0; i<exts.Length-1; i++)
			{
				// Entries are added to the existing c.extensions list, which is not cleared in
				// this method; the same holds for c.bodyconditions below.
				c.extensions.Add(exts[i]);
			}
			string[] conds = this.hiddenInput3.Value.Split(';');
			for (int k=0; k<conds.Length-1; k++)
			{
				c.bodyconditions.Add(conds[k]);
			}
			return c;
		}

		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.PreRender += new System.EventHandler(this.ContentCheckingAdd5_PreRender);
		}

		private void ContentCheckingAdd5_PreRender(object sender, System.EventArgs e)
		{
			// Runs after postback events, so the list boxes show whatever the hidden fields hold
			// at render time.
			if (this.Page.IsPostBack)
			{
				string[] conditions = this.hiddenInput3.Value.Split(';');
				for (int i=0; i < conditions.Length-1; i++)
				{
					// ListItem equality compares Text and Value, so an entry already in the box is
					// skipped. This step only adds items; it never removes any.
					if (!LB_Conditions.Items.Contains(new ListItem(conditions[i], conditions[i])))
						LB_Conditions.Items.Add(conditions[i]);
				}
				string[] extensions = this.hiddenInput2.Value.Split(';');
				for (int k=0; k < extensions.Length-1; k++)
				{
					if (!LB_Ext.Items.Contains(new ListItem(extensions[k], extensions[k])))
						LB_Ext.Items.Add(extensions[k]);
				}
			}
		}
	}
}
