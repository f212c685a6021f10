/*
 * Tab page for the automatic update settings of the Trojan scanning component: whether to check
 * for updates, how often in hours, the download option, and whether to notify on success. InitPage
 * and SavePage move these values between the controls and a TrojanInfo. A remoting helper, fetched
 * in Page_Load and again by the timer if needed, reports update status and starts manual downloads
 * for component id SED. Client scripts check the frequency and enable or disable the schedule
 * controls with the checkbox.
 */
using System;
using System.Web;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public class TrojanUpdates : TabPage
    {
        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Literal LtAutomaticUpdateOptions;
        protected System.Web.UI.WebControls.Label LbConfigureUpOpt;
        protected System.Web.UI.WebControls.CheckBox CHK_CheckForUpdates;
        protected System.Web.UI.WebControls.Label LBL_Table1;
        protected System.Web.UI.WebControls.DropDownList DDL_DLOption;
        protected System.Web.UI.WebControls.Label LBL_Table2;
        protected System.Web.UI.WebControls.Label LBL_Hrs;
        protected System.Web.UI.WebControls.TextBox TXB_Frequency;
        protected System.Web.UI.WebControls.Label LBL_Table3;
        protected System.Web.UI.WebControls.Label LBL_LastUpdate;
        protected System.Web.UI.WebControls.Literal LtUpdateOptions;
        protected System.Web.UI.WebControls.CheckBox CHK_NotifyOnSuccess;
        protected System.Web.UI.WebControls.Label lblDownloadDsec;
        protected System.Web.UI.WebControls.Button BTN_DownloadNow;
        protected System.Web.UI.WebControls.Literal LtUpdateStatus;
        protected System.Web.UI.WebControls.Label lbUpdateStatus;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected System.Web.UI.Timer tmrUpdateStatus;
        protected MEStringsProvider StringsProvider1;
        /// <summary>
        /// Component id passed to every status and update call on the remoting helper.
        /// </summary>
        private const string ComponentidTrojan = "SED";
        /// <summary>
        /// Set again on every request in Page_Load; the timer handler also fetches one if it is
        /// still null.
        /// </summary>
        private IRemotingHelper _serverClass;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            _serverClass = MasterClass.GetRemotingHelperInstance();
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/TrojanUpdates_ascx.Title"), "~/Img/patch_checking.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // checkfreqInput rejects non-numbers and decimals only while checking is on, and
            // resets the box to 1 when checking is off, so a disabled field still posts a valid
            // number. checkUpdatesInterval also requires at least 1 hour. The localized alert
            // texts are placed inside single-quoted JavaScript strings.
            string script = "<script type=\"text/javascript\">\r\n" +
                "function checkfreqInput()\r\n" +
                "{\r\n" +
                "\tvar valuebox = document.getElementById(\"" + TXB_Frequency.ClientID + "\");\r\n" +
                "\tvar chkCheckForUpdates = document.getElementById(\"" + CHK_CheckForUpdates.ClientID + "\");\r\n" +
                "\tif (valuebox != null)\r\n" +
                "\t{\r\n" +
                "\t\tif(chkCheckForUpdates.checked)\r\n" +
                "\t\t{\r\n" +
                "\t\t\tif (isNaN(valuebox.value))\r\n" +
                "\t\t\t{\r\n" +
                "\t\t\t\talert(\"Invalid input\");\r\n" +
                "\t\t\t\treturn false;\r\n" +
                "\t\t\t}\r\n" +
                "\t\t\telse\r\n" +
                "\t\t\t{\r\n" +
                "\t\t\t\tif (valuebox.value.indexOf(\".\")!=-1)\r\n" +
                "\t\t\t\t{\r\n" +
                "\t\t\t\t\talert('" + StringsProvider1.GetString("/VirusUpdates_ascx.JsOnlyIntegers") + "');\r\n" +
                "\t\t\t\t\treturn false;\r\n" +
                "\t\t\t\t}\r\n" +
                "\t\t\t\telse\r\n" +
                "\t\t\t\t{\r\n" +
                "\t\t\t\t\treturn true;\r\n" +
                "\t\t\t\t}\r\n" +
                "\t\t\t}\r\n" +
                "\t\t}\r\n" +
                "\t\telse\r\n" +
                "\t\t{\r\n" +
                "\t\t\tvaluebox.value = '1'; \r\n" +
                "\t\t\treturn true; \r\n" +
                "\t\t}\r\n" +
                "\t}\r\n" +
                "}\r\n" +
                "function checkUpdatesInterval()\r\n" +
                "{\r\n" +
                "\tvar freqBox = document.getElementById(\"" + TXB_Frequency.ClientID + "\");\r\n" +
                "\tvar chkCheckForUpdates = document.getElementById(\"" + CHK_CheckForUpdates.ClientID + "\");\r\n" +
                "\tif ((isNaN(freqBox.value) || freqBox.value<1) && chkCheckForUpdates.checked)\r\n" +
                "\t{\r\n" +
                "\t\talert('" + StringsProvider1.GetString("/VirusUpdates_ascx.JsIntervalAtLeast1Hr") + "');\r\n" +
                "\t\treturn false;\r\n" +
                "\t}\r\n" +
                "\telse\r\n" +
                "\t{\r\n" +
                "\t\treturn true;\r\n" +
                "\t} \t\r\n" +
                "}\r\n" +
                "function SetAutomaticUpdatesEnabled()\r\n" +
                "{\r\n" +
                "\tvar cboOption = document.getElementById(\"" + DDL_DLOption.ClientID + "\");\r\n" +
                "\tvar txtFrequency = document.getElementById(\"" + TXB_Frequency.ClientID + "\");\r\n" +
                "\tvar lblTable1 = document.getElementById(\"" + LBL_Table1.ClientID + "\");\r\n" +
                "\tvar lblTable2 = document.getElementById(\"" + LBL_Table2.ClientID + "\");\r\n" +
                "\tvar chkCheckForUpdates = document.getElementById(\"" + CHK_CheckForUpdates.ClientID + "\");\r\n" +
                "\tEnableDisableControl(cboOption, chkCheckForUpdates.checked);\r\n" +
                "\tEnableDisableControl(txtFrequency, chkCheckForUpdates.checked);\r\n" +
                "\tEnableDisableControl(lblTable1, chkCheckForUpdates.checked);\r\n" +
                "\tEnableDisableControl(lblTable2, chkCheckForUpdates.checked);\r\n" +
                "}\r\n" +
                "</script>";
            // The fixed type and key let ASP.NET emit this script only once per page.
            Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "trupdatescript", script);

            // Status text and dropdown labels are filled only on the first request; later requests
            // rely on the controls' retained state and on the timer and download handlers to
            // update the status.
            if (!IsPostBack)
            {
                lbUpdateStatus.Text = MasterClass.ConvertUpdateStatusConstToString(_serverClass.GetVSEngineUpdates(ComponentidTrojan), StringsProvider1);
                // The dropdown must already hold items with values 0 and 1, because FindByValue
                // returns null for a missing value and setting Text on null would throw.
                DDL_DLOption.Items.FindByValue("0").Text = StringsProvider1.GetString("/TrojanUpdates_ascx.ddlOp0");
                DDL_DLOption.Items.FindByValue("1").Text = StringsProvider1.GetString("/TrojanUpdates_ascx.ddlOp1");
            }
        }

        /// <summary>
        /// Initializes controls from saved data
        /// </summary>
        /// <param name="tabid"></param>
        /// <param name="obj"></param>
        /// <param name="postback"></param>
        public override void InitPage(string tabid, object obj, bool postback)
        {
            // nodownload is shown through SelectedValue, so it must be 0 or 1 to match a dropdown
            // item; ASP.NET throws when the value is not in the list.
            TrojanInfo ti = (TrojanInfo)obj;
            CHK_CheckForUpdates.Checked = ti.enablechecks;
            TXB_Frequency.Text = ti.dlfrequency.ToString();
            DDL_DLOption.SelectedValue = ti.nodownload.ToString();
            LBL_LastUpdate.Text = ti.lastdownload.ToString();
            CHK_NotifyOnSuccess.Checked = ti.enablenotifyonsuccess;
            // Manual download is disabled when the evaluation has expired, or when updates are not
            // allowed and the grace period is over; nothing here turns it back on.
            if (ti.isevalexpired || (ti.isavupdateable == false && ti.isavgraceperiodexpired == true))
            {
                BTN_DownloadNow.Enabled = false;
            }
        }

        /// <summary>
        /// Saves UI into object
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override object SavePage(object obj)
        {
            TrojanInfo ti = (TrojanInfo)obj;
            ti.enablechecks = CHK_CheckForUpdates.Checked;
            try
            {
                // Non-numeric or empty text falls back to 1, so abc is saved as 1. A numeric 0 or
                // a negative number parses and is saved as it stands, since only the client script
                // checks the minimum.
                ti.dlfrequency = int.Parse(TXB_Frequency.Text);
            }
            catch (Exception)
            {
                ti.dlfrequency = 1;
            }
            // The dropdown values are 0 and 1, so this parse succeeds.
            ti.nodownload = int.Parse(DDL_DLOption.SelectedValue);
            ti.enablenotifyonsuccess = CHK_NotifyOnSuccess.Checked;


            return ti;
        }

        /// <summary>
        /// Additional checks
        /// </summary>
        /// <returns></returns>
        public override bool ValidatePage()
        {
            // No server-side checks are made here; the frequency limits rely on the client script
            // and on the fallback in SavePage.
            return true;
        }

        #region Web Form Designer generated code

        /// <summary>
        /// The strings provider is initialized before base.OnInit, so it is ready before Page_Load
        /// builds the scripts and labels from its texts.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {

            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

        }

        #endregion

        /// <summary>
        /// Asks the server to update SED now, then reads the status back at once so the label
        /// reflects the request.
        /// </summary>
        protected void BTN_DownloadNow_Click(object sender, System.EventArgs e)
        {
            _serverClass.UpdateComponent(ComponentidTrojan);
            lbUpdateStatus.Text = MasterClass.ConvertUpdateStatusConstToString(_serverClass.GetVSEngineUpdates(ComponentidTrojan), StringsProvider1);
        }

        /// <summary>
        /// Polling handler for the timer that refreshes the status label, fetching the helper first
        /// if it has not been set.
        /// </summary>
        protected void tmrUpdateStatus_Tick(object sender, System.EventArgs e)
        {
            if (_serverClass == null)
            {
                _serverClass = MasterClass.GetRemotingHelperInstance();
            }
            lbUpdateStatus.Text = MasterClass.ConvertUpdateStatusConstToString(_serverClass.GetVSEngineUpdates(ComponentidTrojan), StringsProvider1);
        }
    }
}
