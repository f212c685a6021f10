 /*
  * Shows the details of one scanned email, chosen by the numeric Id in the query string. Page_Load
  * fetches the EmailLog through the remoting helper and turns its scan result and action into
  * coloured HTML, adding a quarantine link where one applies. It then copies the fields into
  * labels and adds a DKIM row for incoming mail. With no Id in the query string nothing is fetched
  * and the labels keep their markup values.
  */
 using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MEC.Configuration.Base;
using MailEssentials.StringsProvider;
using SelraNix.Configuration;



namespace SelraNix.Configuration
{
    public class DashboardItemPreview : System.Web.UI.Page
    {
        private const string _cat = "DashboardUI";

        protected Label lblMessageIdTitle;
        protected Label lblMessageId;
        protected Label lblScanDateTitle;
        protected Label lblScanDate;
        protected Label lblReceivedDateTitle;
        protected Label lblReceivedDate;
        protected Label lblSenderTitle;
        protected Label lblSender;
        protected Label lblRecipientTitle;
        protected Label lblRecipient;
        protected Label lblSubjectTitle;
        protected Label lblSubject;
        protected Label lblScanDirectTitle;
        protected Label lblScanDirect;
        protected Label lblScanResultTitle;
        protected Label lblScanResult;
        protected HtmlTableRow trDkimStatus;
        protected Label lblDkimStatusTitle;
        protected Label lblDkimStatus;
        protected MEStringsProvider StringsProvider1;

        protected void Page_Load(object sender, EventArgs e)
        {
            MasterClass.LogDebug("DashboardItemDetail::Page_Load...", _cat);
            MasterClass.SetCultureForCurrentThreads();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).BeginInit();
            ((System.ComponentModel.ISupportInitialize)StringsProvider1).EndInit();

            MasterClass.LogDebug("DashboardItemDetail::String Provider Initialiazed", _cat);


            // A non-numeric Id makes Convert.ToInt32 throw a FormatException before any lookup.
            if (Request.QueryString["Id"] != null)
            {
                int eID = Convert.ToInt32(Request.QueryString["Id"]);


                IRemotingHelper rh = MasterClass.GetRemotingHelperInstance();
                MasterClass.LogDebug("DashboardItemDetail::RemotingHelper retrieved", _cat);


                EmailLog eLog = rh.GetEmailLog(eID);

                MasterClass.LogDebug("DashboardItemDetail::Email log retrieved from DB", _cat);


                // Results not listed in this switch leave ScanResultString as it came back in the
                // log.
                switch (eLog.ScanResult)
                {
                    case (SCANRESULT.Failed):
                    case (SCANRESULT.MalwareFailed):
                    case (SCANRESULT.SelraNixFailed):
                        // Failed results are red, and the module name in brackets is added only
                        // when ScanModule is not NONE.
                        eLog.ScanResultString = eLog.ScanModule == SCANMODULE.NONE ? string.Format("<FONT style=\"COLOR: red\">{0}</FONT>", StringsProvider1.GetString("/DashboardLogs_ascx.Failed")) :
                            string.Format("<FONT style=\"COLOR: red\">{0} [{1}]</FONT>", StringsProvider1.GetString("/DashboardLogs_ascx.Failed"), GetScanModule(eLog));
                        break;

                    case (SCANRESULT.Clean):
                    case (SCANRESULT.Spam):
                    case (SCANRESULT.Malware):
                        // ScanAction is a bit mask. The QUARANTINED bit is tested first, so a
                        // value with both QUARANTINED and PASSED set shows as quarantined, and a
                        // value with neither bit falls through to orange Blocked. A quarantined
                        // Clean result matches neither inner branch and keeps its existing string.
                        if ((eLog.ScanAction & (int)SCANACTION.QUARANTINED) != 0)
                        {
                            if (eLog.ScanResult == SCANRESULT.Malware)
                            {
                                // When the helper returns true, the link below is not written. The
                                // braces around the GUID are passed in as arguments {2} and {3},
                                // so the format string needs no escaping; a Guid of ab12 gives
                                // longID={AB12}.
                                if (!DashboardHelper.HandleMs365PassthroughtQuarantine(eLog, StringsProvider1))
                                    eLog.ScanResultString = string.Format("<a href='../quarantine/MalwareEmailView.aspx?longID={2}{0}{3}&pfrom=dashboard' target='_blank'> <FONT style=\"COLOR: blue\">{4} [{1}]</FONT> </a>", eLog.Guid.ToUpper(), GetScanModule(eLog), "{", "}", StringsProvider1.GetString("/DashboardLogs_ascx.Quarantined"));

                            }
                            else if (eLog.ScanResult == SCANRESULT.Spam)
                            {
                                // Spam links use the uppercased GUID, without braces, as emailID.
                                if (!DashboardHelper.HandleMs365PassthroughtQuarantine(eLog, StringsProvider1))
                                    eLog.ScanResultString = string.Format("<a href='../quarantine/SpamEmailView.aspx?emailID={0}&pfrom=dashboard' target='_blank'> <FONT style=\"COLOR: blue\">{2} [{1}]</FONT> </a>", eLog.Guid.ToUpper(), GetScanModule(eLog), StringsProvider1.GetString("/DashboardLogs_ascx.Quarantined"));
                            }
                        }//end of quarantined
                        else if ((eLog.ScanAction & (int)SCANACTION.PASSED) != 0)
                            eLog.ScanResultString = string.Format("<FONT style=\"COLOR: green\">{0} [{1}]</FONT>", StringsProvider1.GetString("/DashboardLogs_ascx.Ok"), GetScanModule(eLog));
                        else
                            eLog.ScanResultString = string.Format("<FONT style=\"COLOR: orange\">{0} [{1}]</FONT>", StringsProvider1.GetString("/DashboardLogs_ascx.Blocked"), GetScanModule(eLog));
                        break;

                    case (SCANRESULT.Passed):
                        eLog.ScanResultString = string.Format("<FONT style=\"COLOR: green\">{0}</FONT>", StringsProvider1.GetString("/DashboardLogs_ascx.Ok"));
                        break;
                }


                MasterClass.LogDebug("DashboardItemDetail::Email parsed", _cat);



                // Each field is treated differently before reaching its label. Angle brackets in
                // the message ID become entities, sender and recipient are fully HTML-encoded, and
                // the subject has its angle brackets removed rather than encoded.
                lblMessageId.Text = eLog.MessageId.Replace("<", "&lt;").Replace(">", "&gt;");
                lblReceivedDate.Text = eLog.ReceivedDateTime.ToString();
                lblRecipient.Text = HttpUtility.HtmlEncode(eLog.Recipient);
                lblScanDate.Text = eLog.ScanDateTime.ToString();
                // The resource key is built from the enum name, so INCOMING looks up
                // /DashboardLogs_ascx.INCOMING; every direction value needs a matching string.
                lblScanDirect.Text = StringsProvider1.GetString("/DashboardLogs_ascx." + eLog.ScanDirection.ToString());
                // ScanResultString holds the HTML built above and is assigned without encoding.
                lblScanResult.Text = eLog.ScanResultString;
                lblSender.Text = HttpUtility.HtmlEncode(eLog.Sender);
                lblSubject.Text = eLog.Subject.Replace("<", "").Replace(">", "");

                // The DKIM row is made visible and filled only for incoming mail, with green
                // marking a signed message and orange an unsigned one.
                if (eLog.ScanDirection == SCANDIRECTION.INCOMING)
                {
                    trDkimStatus.Visible = true;
                    lblDkimStatusTitle.Text = StringsProvider1.GetString("/DashboardItemPreview_aspx.lblDkimStatusTitle");
                    lblDkimStatus.Text = eLog.IsDkimSigned ? "<FONT style=\"COLOR: green\">" + StringsProvider1.GetString("/DashboardItemPreview_aspx.DkimSigned") + "</FONT>" : "<FONT style=\"COLOR: orange\">" + StringsProvider1.GetString("/DashboardItemPreview_aspx.DkimNotSigned") + "</FONT>";
                }

                Title = "Dashboard Item View";
                MasterClass.LogDebug("DashboardItemDetail::Page_Load...ok", _cat);
            }

        }

        #region MyRegion

        /// <summary>
        /// Turns the log's ScanModule into its localized name through DashboardHelper, using this
        /// page's strings provider.
        /// </summary>
        private string GetScanModule(EmailLog emailLog)
        {
            return DashboardHelper.GetScanModuleString(emailLog.ScanModule, StringsProvider1);
        }

        #endregion MyRegion
    }
}
