/*
 * Hosts the POP3 download and dial-up settings page and exposes static web methods that client
 * script calls to read, write and trigger downloads. Page_Load checks the licence, disabling the
 * tab area when that check fails, then shows any expiry text and localizes the two tab captions.
 * Load returns the current settings object from the remoting helper. Save rebuilds a complete
 * settings object from URL-encoded flat strings, parsing comma- and pipe-delimited mailbox and
 * schedule lists, and hands it back to the remoting helper. Text fields pass through
 * SanitizePop2ExchangeText before they are stored.
 */
using MailEssentials;
using MailEssentials.StringsProvider;
using System;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
namespace SelraNix.Configuration
{
    public class POP2Exchange : System.Web.UI.Page
    {
		protected Label expiry_label;
        protected Label lblError;
        protected Panel PN_Space;
        protected Telerik.Web.UI.RadTabStrip RadTabStrip1;
        protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected Telerik.Web.UI.RadPageView PageView1;
        protected POP2ExchangePOP3 Pv1;
        protected Telerik.Web.UI.RadPageView Pageview2;
        protected POP2ExchangeDialup Pv2;
        protected MEStringsProvider StringsProvider1;
		/// <summary>
		/// Initializes the strings provider during init so its GetString lookups are ready when
		/// Page_Load runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.StringsProvider1.BeginInit();
            this.StringsProvider1.EndInit();
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            string expiry = "";
            // GetPageLicenseInfo fills expiry by ref; a false result disables the whole
            // multi-page, so neither tab can be edited, but the expiry text is still shown below.
            if(!MasterClass.GetPageLicenseInfo(ref expiry, FeatureType.Any, StringsProvider1))
            {
                this.RadMultiPage1.Enabled=false;
            }
            if(expiry.Length>0)
            {
                expiry_label.Text=expiry;
                expiry_label.Visible=true;
            }
            
			// Tabs are found by their Value, so "POP3" and "Dialup" must match the values declared
			// in the page markup.
			this.RadTabStrip1.Tabs.FindTabByValue("POP3").Text = StringsProvider1.GetString("/POP2Exchange_aspx.POP3Tab");
			this.RadTabStrip1.Tabs.FindTabByValue("Dialup").Text = StringsProvider1.GetString("/POP2Exchange_aspx.DialupTab");

        }

        /// <summary>
        /// Any exception is logged and turned into a null result, so the calling script must handle
        /// null rather than an error.
        /// </summary>
        [WebMethod]
        public static MEC.Configuration.Base.POP2ExchangeObj Load()
        {
            try
            {
                MEC.Configuration.Base.POP2ExchangeObj obj = MasterClass.GetRemotingHelperInstance().GetPOP2ExchangeInfo();
                return obj;
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Load: " + ex);
                return null;
            }
        }

        /// <summary>
        /// Every string argument arrives URL-encoded and is decoded first. Any exception is logged
        /// and rethrown, so the client call fails and nothing is stored.
        /// </summary>
        [WebMethod]
        public static void Save(bool isPOPEnabled,
                                string popServers,
                                int checkPeriod,
                                int maxSize,
                                string ifLarger,
                                bool isDialupEnabled,
                                string profile,
                                string option,
                                string username,
                                string password,
                                string schedules,
                                bool isRestartService)
        {
            try
            {
                popServers = HttpUtility.UrlDecode(popServers);
                ifLarger = HttpUtility.UrlDecode(ifLarger);
                profile = HttpUtility.UrlDecode(profile);
                option = HttpUtility.UrlDecode(option);
                username = HttpUtility.UrlDecode(username);
                password = HttpUtility.UrlDecode(password);
                schedules = HttpUtility.UrlDecode(schedules);
                MEC.Configuration.Base.POP2ExchangeObj obj = new MEC.Configuration.Base.POP2ExchangeObj();
                obj.POP.IsEnabled = isPOPEnabled;

                if (!string.IsNullOrWhiteSpace(popServers))
                {
                    // Entries are split on raw commas and pipes, and each must have at least eight
                    // pipe fields in this order: server, login, password, alternate address,
                    // send-to, port, SSL flag, accept-invalid-certificate flag; a shorter entry
                    // throws and aborts the save.
                    string[] serverArray = popServers.Split(',');
                    foreach (var ser in serverArray)
                    {
                        var mailBox = new MEC.Configuration.Base.POP2ExchangeMailbox();
                        string[] serverItemArray = ser.Split('|');
                        mailBox.PopServer = SanitizePop2ExchangeText(serverItemArray[0]);
                        mailBox.Login = SanitizePop2ExchangeText(serverItemArray[1]);
                        // Only the password restores ~comma~ and ~pipe~ tokens, e.g. "p~comma~w"
                        // becomes "p,w"; it is not trimmed or stripped, and no other field can
                        // carry those characters.
                        mailBox.Password = serverItemArray[2].Replace("~comma~", ",").Replace("~pipe~", "|");
                        mailBox.AlternateAddress = SanitizePop2ExchangeText(serverItemArray[3]);
                        mailBox.SendTo = SanitizePop2ExchangeText(serverItemArray[4]);
                        mailBox.Port = SanitizePop2ExchangeText(serverItemArray[5]);
                        // Convert.ToBoolean accepts "true"/"false" in any case; any other text
                        // throws FormatException.
                        mailBox.IsUseSSL = Convert.ToBoolean(serverItemArray[6]);
                        mailBox.IsAcceptInvalidCertificate = Convert.ToBoolean(serverItemArray[7]);
                        obj.POP.Mailboxes.Add(mailBox);
                    }
                }
                obj.POP.CheckPeriod = checkPeriod;
                obj.POP.MaxSize = maxSize;
                obj.POP.IfLarger = ifLarger;
                obj.Dialup.IsEnabled = isDialupEnabled;
                obj.Dialup.Profile = SanitizePop2ExchangeText(profile);
                obj.Dialup.Option = SanitizePop2ExchangeText(option);
                obj.Dialup.User = SanitizePop2ExchangeText(username);
                // The dial-up password is kept exactly as decoded, without trimming or
                // angle-bracket removal.
                obj.Dialup.Password = password;
                // Each day is a 24-character mask with one character per hour index 0–23; all days
                // are reset to '0' so that only hours listed in schedules end up set.
                obj.Dialup.Schedular.Day1 = "000000000000000000000000";
                obj.Dialup.Schedular.Day2 = "000000000000000000000000";
                obj.Dialup.Schedular.Day3 = "000000000000000000000000";
                obj.Dialup.Schedular.Day4 = "000000000000000000000000";
                obj.Dialup.Schedular.Day5 = "000000000000000000000000";
                obj.Dialup.Schedular.Day6 = "000000000000000000000000";
                obj.Dialup.Schedular.Day7 = "000000000000000000000000";

                // Each entry is "day|hour". RemoveEmptyEntries makes an empty string yield no
                // entries, which leaves every mask at all zeros.
                string[] scheduleArray = schedules.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var day in scheduleArray)
                {
                    var dayArray = day.Split('|');
                    var d = int.Parse(dayArray[0]);
                    var h = int.Parse(dayArray[1]);
                    // Day 0–6 selects Day1–Day7; other day values match no case and are ignored.
                    // Remove followed by Insert replaces one character and keeps the length at 24,
                    // e.g. "2|9" sets index 9 of Day3 to '1'. An hour outside 0–23 throws
                    // ArgumentOutOfRangeException.
                    switch (d)
                    {
                        case 0:
                            obj.Dialup.Schedular.Day1 = obj.Dialup.Schedular.Day1.Remove(h, 1);
                            obj.Dialup.Schedular.Day1 = obj.Dialup.Schedular.Day1.Insert(h, "1");
                            break;
                        case 1:
                            obj.Dialup.Schedular.Day2 = obj.Dialup.Schedular.Day2.Remove(h, 1);
                            obj.Dialup.Schedular.Day2 = obj.Dialup.Schedular.Day2.Insert(h, "1");
                            break;
                        case 2:
                            obj.Dialup.Schedular.Day3 = obj.Dialup.Schedular.Day3.Remove(h, 1);
                            obj.Dialup.Schedular.Day3 = obj.Dialup.Schedular.Day3.Insert(h, "1");
                            break;
                        case 3:
                            obj.Dialup.Schedular.Day4 = obj.Dialup.Schedular.Day4.Remove(h, 1);
                            obj.Dialup.Schedular.Day4 = obj.Dialup.Schedular.Day4.Insert(h, "1");
                            break;
                        case 4:
                            obj.Dialup.Schedular.Day5 = obj.Dialup.Schedular.Day5.Remove(h, 1);
                            obj.Dialup.Schedular.Day5 = obj.Dialup.Schedular.Day5.Insert(h, "1");
                            break;
                        case 5:
                            obj.Dialup.Schedular.Day6 = obj.Dialup.Schedular.Day6.Remove(h, 1);
                            obj.Dialup.Schedular.Day6 = obj.Dialup.Schedular.Day6.Insert(h, "1");
                            break;
                        case 6:
                            obj.Dialup.Schedular.Day7 = obj.Dialup.Schedular.Day7.Remove(h, 1);
                            obj.Dialup.Schedular.Day7 = obj.Dialup.Schedular.Day7.Insert(h, "1");
                            break;
                    }
                }
                // Both log flags are forced on whatever the client sends.
                obj.Logs.IsLogDialup = true;
                obj.Logs.IsLogPop = true;
                MasterClass.GetRemotingHelperInstance().SetPOP2ExchangeInfo(obj, isRestartService);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Save: " + ex);
                throw ex;
            }
        }

        /// <summary>
        /// Null becomes empty, the value is trimmed, and every '&lt;' and '&gt;' is removed, e.g. "
        /// &lt;a&gt;b " becomes "ab".
        /// </summary>
        private static string SanitizePop2ExchangeText(string value)
        {
            value = (value ?? string.Empty).Trim();
            return value.Replace("<", string.Empty).Replace(">", string.Empty);
        }

        /// <summary>
        /// Failures are only logged, so the client sees the call complete either way.
        /// </summary>
        [WebMethod]
        public static void DownloadPOP()
        {
            try
            {
                MasterClass.GetRemotingHelperInstance().DownloadPOP();
            }
            catch (Exception ex)
            {
                MasterClass.LogError("DownloadPOP: " + ex);
            }
        }
    }
}
