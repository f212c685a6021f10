/*
 * Backs the general tab of the trojan scanner settings: an enable checkbox, inbound and outbound
 * scan checkboxes, and high, medium and low security-level radio buttons with their descriptions.
 * InitPage copies these values from the shared TrojanInfo into the controls. SavePage writes them
 * back onto the same object for the hosting page to save. Page_Load draws the container header and
 * footer and registers client script that greys out the dependent controls while scanning is
 * disabled.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration
{
    public class TrojanOptions : TabPage
    {
        protected CheckBox CHK_Inbound;
        protected CheckBox CHK_Outbound;
	    protected MEStringsProvider StringsProvider1;
        protected Label LBL_Desc1;
        protected RadioButton RB_High;
        protected RadioButton RB_Medium;
        protected RadioButton RB_Low;
        protected Label LBL_DescHigh;
        protected Label LBL_DescMedium;
        protected Label LBL_DescLow;
        protected Label PrefixContainer;
        protected Label SuffixContainer;
        protected CheckBox CHK_Enable;

        private void Page_Load(object sender, EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/trojanoptions_ascx.Title"), "~/Img/email_trojan_scanner.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // setEnabled enables or disables the scan checkboxes, the level radios, their
            // description labels and any label element whose for attribute points at one of those
            // inputs, all following the enable checkbox. enableAll switches the five inputs back
            // on without looking at that checkbox. This matters because browsers do not post
            // disabled form controls, and ASP.NET reads an unposted CheckBox as unchecked.
            string script = @"<script language=""javascript"" type=""text/javascript"">
function setEnabled()
{
	var chkenabled = document.getElementById(""" + CHK_Enable.ClientID + @""");
	var chkinbound = document.getElementById(""" + CHK_Inbound.ClientID + @""");
	var chkoutbound = document.getElementById(""" + CHK_Outbound.ClientID + @""");
	var lbldesc1 = document.getElementById(""" + LBL_Desc1.ClientID + @""");
	var lbldeschigh = document.getElementById(""" + LBL_DescHigh.ClientID + @""");
	var lbldescmedium = document.getElementById(""" + LBL_DescMedium.ClientID + @""");
	var lbldesclow = document.getElementById(""" + LBL_DescLow.ClientID + @""");
	var rbhigh = document.getElementById(""" + RB_High.ClientID + @""");
	var rbmedium = document.getElementById(""" + RB_Medium.ClientID + @""");
	var rblow = document.getElementById(""" + RB_Low.ClientID + @""");

	EnableDisableControl(chkinbound, chkenabled.checked);
	EnableDisableControl(chkoutbound, chkenabled.checked);	
	EnableDisableControl(lbldesc1, chkenabled.checked);
	EnableDisableControl(lbldeschigh, chkenabled.checked);
	EnableDisableControl(lbldescmedium, chkenabled.checked);
	EnableDisableControl(lbldesclow, chkenabled.checked);
	EnableDisableControl(rbhigh, chkenabled.checked);
	EnableDisableControl(rbmedium, chkenabled.checked);
	EnableDisableControl(rblow, chkenabled.checked);
	
	var labels = document.getElementsByTagName(""label"");
	for (i=0; i<labels.length; i++)
	{
		if (labels[i].htmlFor == """ + CHK_Inbound.ClientID + @""" || labels[i].htmlFor == """ + CHK_Outbound.ClientID + @""" || labels[i].htmlFor == """ + RB_High.ClientID + @""" || labels[i].htmlFor == """ + RB_Medium.ClientID + @""" || labels[i].htmlFor == """ + RB_Low.ClientID + @""")
			EnableDisableControl(labels[i], chkenabled.checked);
	}
}
function enableAll()
{
	var chkinbound = document.getElementById(""" + CHK_Inbound.ClientID + @""");
	var chkoutbound = document.getElementById(""" + CHK_Outbound.ClientID + @""");
	var rbhigh = document.getElementById(""" + RB_High.ClientID + @""");
	var rbmedium = document.getElementById(""" + RB_Medium.ClientID + @""");
	var rblow = document.getElementById(""" + RB_Low.ClientID + @""");
	
	EnableDisableControl(chkinbound, true);
	EnableDisableControl(chkoutbound, true);	
	EnableDisableControl(rbhigh, true);
	EnableDisableControl(rbmedium, true);
	EnableDisableControl(rblow, true);

}
</script>";

            // Registered under its own type and key, so it does not collide with the actions tab
            // script on the same page.
            Page.ClientScript.RegisterClientScriptBlock(GetType(), "trojanoptionsscript", script); 
        }
	    /// <summary>
	    /// Each radio is set from its own flag, so how many appear checked depends on how many
	    /// flags the info object carries.
	    /// </summary>
	    public override void InitPage(string tabId, object obj, bool postback )
            {
            TrojanInfo Info = (TrojanInfo) obj;

            CHK_Inbound.Checked = Info.checkinbound;
            CHK_Outbound.Checked = Info.checkoutbound;
            RB_High.Checked = Info.securityhigh;
            RB_Medium.Checked = Info.securitymedium;
            RB_Low.Checked = Info.securitylow;

            CHK_Enable.Checked = Info.enabled;
		}

            /// <summary>
            /// All three level flags are copied. SaveSettings turns them into 100, 500 or 2000,
            /// with low taking precedence over medium and medium over high.
            /// </summary>
            public override object SavePage(object obj)
            {
            TrojanInfo Info = (TrojanInfo) obj;

            Info.enabled = CHK_Enable.Checked;
            Info.checkinbound = CHK_Inbound.Checked;
            Info.checkoutbound = CHK_Outbound.Checked;
            Info.securityhigh = RB_High.Checked;
            Info.securitylow = RB_Low.Checked;
            Info.securitymedium = RB_Medium.Checked;

            return Info;	
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent hooks Page_Load to the Load event; without it the header, footer and
		/// client script are never produced.
		/// </summary>
		override protected void OnInit(EventArgs e)
			{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
			{
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
