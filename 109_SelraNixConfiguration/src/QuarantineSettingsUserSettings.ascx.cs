/*
 * Edits per-user quarantine report settings on a configuration tab: whether reports are sent, who
 * receives them, a list of email addresses and a weekly schedule of send hours. InitPage fills the
 * controls from a QuarantineSettingsObj, and SavePage writes them back into the same object. The
 * schedule is held as seven strings, one per day starting at Monday, and the character at each
 * hour index marks a rule. Rule list items carry a "day;hour" value, where day 0–6 is a single
 * day, 7 means weekdays and 8 means every day. Emails can be exported to an XML rowset file, or
 * imported from that format or from plain text lines, with imported addresses marked for addition.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
    public partial class QuarantineSettingsUserSettings : TabPage
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            // Header and footer markup are rebuilt on every request, postbacks included, with the
            // localized title and icon in the top container.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Title"), "~/Img/quarantine_userSettings.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();

            // Drop-down items are added only on the first load because on postbacks view state
            // restores them, and adding them again would duplicate the entries.
            if (!IsPostBack)
            {

                // Values 0–6 are day indexes into the schedule strings, with 0 as Monday; 7 and 8
                // are the weekday and every-day codes that SavePage and InitPage also use.
                DdlRuleType.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Monday"), "0"));
                DdlRuleType.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Tuesday"), "1"));
                DdlRuleType.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Wednesday"), "2"));
                DdlRuleType.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Thursday"), "3"));
                DdlRuleType.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Friday"), "4"));
                DdlRuleType.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Saturday"), "5"));
                DdlRuleType.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.Sunday"), "6"));
                DdlRuleType.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryWeekDay"), "7"));
                DdlRuleType.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryDay"), "8"));

                // The localized hour text takes the hour as its only format argument, while the
                // item values are the plain hours 0–23 that SavePage uses as the character index.
                string hour = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.hr");
                DdlRuleHour.Items.Add(new ListItem(string.Format(hour, 0), "0"));
                for (int i = 1; i < 24; i++)
                {
                    DdlRuleHour.Items.Add(new ListItem(string.Format(hour, i), i.ToString()));
                }
            }
        }

        /// <summary>
        /// Fills the controls from obj, which must be a QuarantineSettingsObj; the postback
        /// parameter is not read, and the page's own IsPostBack decides whether anything happens.
        /// </summary>
        public override void InitPage(string tabId, object obj, bool postback)
        {
            if (!IsPostBack)
            {
                RblWhoReceivedReports.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.RblWhoReceivedReports0"), "0"));
                RblWhoReceivedReports.Items.Add(new ListItem(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.RblWhoReceivedReports1"), "1"));

                try
                {
                    // A wrong object type or a null UserSettingsObj throws here, is only logged by
                    // the catch below, and leaves the controls unfilled.
                    QuarantineSettingsObj tmp = (QuarantineSettingsObj)obj;

                    CbSendAtIntervals.Checked = tmp.UserSettingsObj.SendUserQuarantineReports;
                    // UserToReceiveReport is used directly as the index into the two radio items,
                    // so it is expected to be 0 or 1.
                    RblWhoReceivedReports.SelectedIndex = tmp.UserSettingsObj.UserToReceiveReport;

                    RlbEmails.DataSource = tmp.UserSettingsObj.Emails;
                    RlbEmails.DataBind();

                    // ADD SCHEDULE ITEMS
                    DataTable dt = new DataTable();
                    dt.Columns.Add("DayOfWeek", typeof(string));
                    for (int i = 0; i < 23; i++)
                    {
                        dt.Columns.Add("c" + i, typeof(bool));
                    }

                    string txtFormat = stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.RuleFormat");

                    // Each schedule string j holds one character per hour; j 0–5 map to DayOfWeek
                    // 1–6 (Monday–Saturday) and j 6 maps to 0 (Sunday), so the label shows the
                    // enum name of that day.
                    for (int j = 0; j < 7; j++)
                    {

                        DayOfWeek v;
                        if ((j + 1) < 7)
                            Enum.TryParse<DayOfWeek>((j + 1).ToString(), out v);
                        else
                            Enum.TryParse<DayOfWeek>("0", out v);

                        for (int i = 0; i < 24; i++)
                        {
                            // SavePage writes weekday ('7') and every-day ('8') marks into several
                            // rows, but only the Monday row is read for them, so each such rule
                            // shows up once; an every-day rule at hour 9 puts '8' at index 9 of
                            // all seven rows and returns here as one item with the value "8;9".
                            if (j == 0)
                            {
                                if (tmp.UserSettingsObj.SendUserQuarantineSchedule[j][i] == '1')
                                {
                                    RlbRuleList.Items.Add(new RadListBoxItem(string.Format(txtFormat, v.ToString(), i), j + ";" + i));
                                }
                                if (tmp.UserSettingsObj.SendUserQuarantineSchedule[j][i] == '7')
                                {
                                    RlbRuleList.Items.Add(new RadListBoxItem(string.Format(txtFormat, stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryWeekDay"), i), "7;" + i));
                                }
                                if (tmp.UserSettingsObj.SendUserQuarantineSchedule[j][i] == '8')
                                {
                                    RlbRuleList.Items.Add(new RadListBoxItem(string.Format(txtFormat, stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.EveryDay"), i), "8;" + i));
                                }
                            }
                            else
                            {
                                // Other rows list only single-day marks, and any '7' or '8' in
                                // them is skipped because the Monday row already produced that
                                // rule.
                                if (tmp.UserSettingsObj.SendUserQuarantineSchedule[j][i] == '1')
                                {
                                    RlbRuleList.Items.Add(new RadListBoxItem(string.Format(txtFormat, v.ToString(), i), j + ";" + i));
                                }
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    MasterClass.LogDebug("Error in init page of QuarantineSettingsUserSettings: " + ex);
                }
            }
        }

        /// <summary>
        /// Copies control state into the QuarantineSettingsObj passed in and returns that same
        /// object.
        /// </summary>
        public override object SavePage(Object tmp)
        {
            MasterClass.LogDebug("Starting the saving of User Settings");
            QuarantineSettingsObj obj = (QuarantineSettingsObj)tmp;

            obj.UserSettingsObj.SendUserQuarantineReports = CbSendAtIntervals.Checked;

            // The email list is rebuilt from scratch: the addresses still in the list box with
            // their recorded action come first, followed by Delete entries for addresses removed
            // on the client.
            List<EmailList> l = new List<EmailList>();
            if (RlbEmails.Items.Count > 0)
            {
                foreach (RadListBoxItem it in RlbEmails.Items)
                {
                    // Trimming writes back to the list box item itself, and only addresses that
                    // pass the validity check are kept, while the rest are dropped without notice.
                    it.Text = it.Text.Trim();
                    if (isEmail(it.Text))
                    {
                        EmailAction encr;
                        // The item value holds the EmailAction name, matched without regard to
                        // case; if it does not parse, TryParse leaves encr at the enum's default
                        // value.
                        Enum.TryParse<EmailAction>(it.Value, true, out encr);
                        l.Add(new EmailList(encr, it.Text));
                    }
                }
            }
            

            if (HfDeleteEmails.Value.Length > 0)
            {
                foreach (string item in HfDeleteEmails.Value.Split(';'))
                {
                    if (item.Length > 1)
                    {
                        l.Add(new EmailList(EmailAction.Delete, item));
                    }
                }
            }
            obj.UserSettingsObj.Emails = l;


            // The selected value, "0" or "1", becomes UserToReceiveReport, the same number
            // InitPage uses as the selected index.
            if (this.RblWhoReceivedReports.SelectedItem.Value != null)
            {
                obj.UserSettingsObj.UserToReceiveReport = Convert.ToInt32(this.RblWhoReceivedReports.SelectedItem.Value);
            }


            try
            {
                if (RlbRuleList.Items.Count > 0)
                {
                    // Each value is "day;hour": day 0–6 sets '1' at the hour index of that day's
                    // string, 7 writes '7' into rows 0–4 (Monday–Friday), and 8 writes '8' into
                    // all seven rows. For example, "7;9" puts '7' at index 9 of the first five
                    // strings. Characters are only set here, and no position is cleared.
                    foreach (RadListBoxItem item in RlbRuleList.Items)
                    {
                        string[] data = item.Value.Split(';');
                        int day = Convert.ToInt32(data[0]);     // day
                        int hour = Convert.ToInt32(data[1]);     // hour

                        if (day < 7)
                        {
                            // Strings are immutable, so the row is copied to a char array, changed
                            // at the hour index and stored back.
                            char[] letters = obj.UserSettingsObj.SendUserQuarantineSchedule[day].ToCharArray();
                            letters[hour] = '1';
                            obj.UserSettingsObj.SendUserQuarantineSchedule[day] = new string(letters);
                        }
                        else if (day == 7)
                        {
                            for (int i = 0; i < 5; i++)
                            {
                                char[] letters = obj.UserSettingsObj.SendUserQuarantineSchedule[i].ToCharArray();
                                // day.ToString()[0] turns the code 7 or 8 into the character '7'
                                // or '8' that InitPage looks for.
                                letters[hour] = day.ToString()[0];
                                obj.UserSettingsObj.SendUserQuarantineSchedule[i] = new string(letters);
                            }
                        }
                        else if (day == 8)
                        {
                            for (int i = 0; i < 7; i++)
                            {
                                char[] letters = obj.UserSettingsObj.SendUserQuarantineSchedule[i].ToCharArray();
                                letters[hour] = day.ToString()[0];
                                obj.UserSettingsObj.SendUserQuarantineSchedule[i] = new string(letters);
                            }
                        }
                    }
                }
                else
                {
                    MasterClass.LogDebug("No Rules");
                }
            }
            catch (Exception e)
            {
                // A malformed value or an hour past a row's length stops the loop; the error is
                // only logged, and rows already written stay changed.
                MasterClass.LogDebug("Error processing Rules: " + e);
            }
            
            MasterClass.LogDebug("Returning User Settings");
            return obj;
        }

        /// <summary>
        /// The strings provider is initialised before base.OnInit so that it can serve strings when
        /// Page_Load and InitPage read them later in the page cycle.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            this.stringsProvider.BeginInit();
            this.stringsProvider.EndInit();
            base.OnInit(e);
        }

        /// <summary>
        /// Streams the current email list as an XML download and ends the response, so no page
        /// markup follows it.
        /// </summary>
        protected void BtnExportEmails_Click(object sender, EventArgs e)
        {
            Response.ClearContent();
            Response.ContentType = "text/xml";
            Response.AddHeader("content-disposition", "attachment;filename=emailList.xml");

            StringBuilder tmp = new StringBuilder();

            // The header declares the rowset schema namespaces, and the rs and z prefixes used
            // here are the ones BtnImportEmails_Click expects when it searches for rs:data and
            // reads email attributes.
            tmp.AppendLine("<xml xmlns:s='uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882' xmlns:dt='uuid:C2F41010-65B3-11d1-A29F-00AA00C14882' xmlns:rs='urn:schemas-microsoft-com:rowset'\txmlns:z='#RowsetSchema'>");
            tmp.AppendLine("<s:Schema id='RowsetSchema'>");
            tmp.AppendLine("<s:ElementType name='row' content='eltOnly' rs:updatable='true'>");
            tmp.AppendLine("<s:AttributeType name='email' rs:number='1' rs:nullable='true' rs:maydefer='true' rs:write='true' rs:basetable='QuarantineUserList'");
            tmp.AppendLine("rs:basecolumn='Email'>");
            tmp.AppendLine("<s:datatype dt:type='string' dt:maxLength='255'/>");
            tmp.AppendLine("</s:AttributeType>");
            tmp.AppendLine("<s:extends type='rs:rowbase'/>");
            tmp.AppendLine("</s:ElementType>");
            tmp.AppendLine("</s:Schema>");

            tmp.AppendLine("<rs:data>");
            foreach (RadListBoxItem item in RlbEmails.Items)
            {
                // Each list box text becomes one row's email attribute, escaped so that quotes,
                // ampersands and angle brackets cannot break the attribute; items are written as
                // they are, without the trimming or validity check that SavePage applies.
                tmp.AppendLine("<z:row email='" + System.Security.SecurityElement.Escape(item.Text) + "'/>");
            }
            tmp.AppendLine("</rs:data>");

            tmp.AppendLine("</xml>");
            
            Response.Write(tmp.ToString());
            Response.End();
        }

        /// <summary>
        /// Trims the address before asking MasterClass.IsEmailValid; the trimmed copy is local, so
        /// the caller's string is not changed.
        /// </summary>
        private bool isEmail(string inputEmail)
        {
            inputEmail = inputEmail.Trim();
           
            return MasterClass.IsEmailValid(inputEmail, false);
        }

        /// <summary>
        /// Merges addresses from an uploaded .xml or .txt file into the email list box and counts
        /// only the addresses that are new; nothing happens when no file was posted.
        /// </summary>
        protected void BtnImportEmails_Click(object sender, EventArgs e)
        {
            try
            {
                if (FuEmailImport.HasFile)
                {
                    // The merge list starts with every current item and its action, so those
                    // entries are kept and also serve as the duplicate check for the import.
                    List<EmailList> l = new List<EmailList>();

                    foreach (RadListBoxItem item in RlbEmails.Items)
                    {
                        EmailAction encr;
                        Enum.TryParse<EmailAction>(item.Value, true, out encr);
                        l.Add(new EmailList(encr, item.Text));
                    }

                    int Count = 0;
                    if (FuEmailImport.FileName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    {
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, external resources that the document references, such
                        // as DTDs or external entities, are not fetched while loading.
                        doc.XmlResolver = null;
                        doc.Load(FuEmailImport.FileContent);

                        // Elements are matched by the qualified name "rs:data" as written, so the
                        // prefix must be rs as in the export, and only the first such element is
                        // read.
                        XmlNodeList nodeList = doc.GetElementsByTagName("rs:data");
                        if (nodeList.Count > 0)
                        {
                            var nodelis = nodeList.Item(0);
                            if (nodelis != null)
                                foreach (XmlNode childNode in nodelis.ChildNodes)
                                {
                                    if (childNode.Attributes != null && childNode.Attributes["email"] != null)
                                    {
                                        childNode.Attributes["email"].Value = childNode.Attributes["email"].Value.Trim();
                                        if (childNode.Attributes["email"].Value.Length >= 3 && isEmail(childNode.Attributes["email"].Value))
                                        {
                                            if (l.Find(t => t.EmailAddress.ToLower() == childNode.Attributes["email"].Value.ToLower()) == null)
                                            {
                                                EmailList tmp = new EmailList(EmailAction.Add, childNode.Attributes["email"].Value);
                                                l.Add(tmp);
                                                Count++;
                                            }
                                        }
                                    }
                                }
                        }
                    }
                    else if (FuEmailImport.FileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each line of the text file is one address, trimmed and filtered by the
                        // same rules as in the XML branch.
                        using (StreamReader sr = new StreamReader(FuEmailImport.PostedFile.InputStream))
                        {
                            while (!sr.EndOfStream)
                            {
                                string email = sr.ReadLine().Trim();
                                if (email.Length >= 3 && isEmail(email))
                                {
                                    if (l.Find(t => t.EmailAddress.ToLower() == email.ToLower()) == null)
                                    {
                                        EmailList tmp = new EmailList(EmailAction.Add, email);
                                        l.Add(tmp);
                                        Count++;
                                    }
                                }
                            }
                        }
                    }
                    // Rebinding replaces the list box items with the merged list; a file with
                    // another extension adds nothing but still rebinds and reports a count of
                    // zero.
                    RlbEmails.DataSource = l;
                    RlbEmails.DataBind();

                    LtNoOfEmailsAdded.Text = string.Format(stringsProvider.GetString("/QuarantineSettingsUserSettings_ascx.NoOfEmailAdded"), Count);
                }
            }
            catch (Exception ex)
            {
                // Any error, including a malformed XML file, is only logged, and the list box
                // keeps its items when the failure comes before the rebind.
                MasterClass.LogDebug("Error: quarSettUserSer BtnImportEmails_Click: " + ex);
            }

            
        }
    }
}
