/*
 * Builds a table of virus scanning plugin rules in processing order. Page_Load makes sure remoting
 * is configured, gets the configuration service and calls EnumVSRules. EnumVSRules reads the
 * plugin list and sorts the entries by their index. It then reads each rule and fills one row with
 * an image tag, the escaped record ID, the ID's last path segment and the enable flag.
 */
using System;
using System.Data;
using System.Collections;
using System.Runtime.Remoting;
using SelraNix.Configuration;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;

namespace SelraNix.Configuration
{
	public class VirusEngineList : TabPage
	{
		public ConfigurationService m_cs;
		public IRemotingHelper serverClass;
		public Type serverType;

        // module variables //
        ArrayList priorityList;
        DataTable myDT;
        private IRule vseplugins;
        private IRuleValueList vserules;

        // Page Events 
        private void Page_Load(object sender, EventArgs e)
        {
            // Remoting is configured from web.config only when no well-known client types are
            // registered yet, so the file is read once per application domain.
            if (RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
                RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);

            m_cs = MasterClass.GetConfigurationServiceInstance();
            // connect to the .NET remoted component and download all the currently active rules //
            EnumVSRules(true);
            BindList();
        }

        private string GetImage(string recordid)
        {
            // The image is chosen by the text after the last '/', compared case-sensitively; any
            // other value gets the same image as the third case.
            switch (recordid.Substring(recordid.LastIndexOf("/") + 1))
            {
                case "avira":
                    return "<img src=\"" + Page.ResolveUrl("~/Img/avira.gif") + "\">";
                case "McAfee":
                    return "<img src=\"" + Page.ResolveUrl("~/Img/mcafee1.gif") + "\">";
                case "avx":
                    return "<img src=\"" + Page.ResolveUrl("~/Img/bitdefender.gif") + "\">";
                default:
                    return "<img src=\"" + Page.ResolveUrl("~/Img/bitdefender.gif") + "\">";
            }
        }
        private void EnumVSRules(bool updateRowStyle)
        {
                myDT = new DataTable("Rules");
                myDT.Columns.Add("Image");
                myDT.Columns.Add("Rule");
                myDT.Columns.Add("ID");
                myDT.Columns.Add("Status");

                vseplugins = m_cs.Read("Rule://vse_plugins/plugins");
                vserules = vseplugins.GetValueEx("VSE_PLUGIN");
                var count = vserules.Count;
                priorityList = new ArrayList(); //create a priority linked list
                 // read the sequence the rules for the virus engines are to be processed at //
                // sort the list of rules based on the index of the rules //
                for (int i = 0; i < vserules.Count; ++i)
                {
                    var recordid = vserules.GetValue("PLUGINRULEID", i).ToString();
					var priority = Convert.ToInt32(vserules.GetValue("PLUGININDEX",i)); //to keep track of the priority of the rules of the vse session
					// Subtracting int.MinValue as a long moves every index into 0 to 4294967295,
					// and D10 pads it to ten digits, so sorting the strings gives numeric order.
					// For example, -1 becomes 2147483647, 0 becomes 2147483648 and 5 becomes
					// 2147483653.
					priorityList.Add(((long)priority - int.MinValue).ToString("D10")+";"+recordid);					
                }
				priorityList.Sort();
				vseplugins.Close();
				vserules.Close();
                for (var i = 0; i < priorityList.Count; i++)
                {
                    // The part after ';' is the rule ID that was stored with the sort key.
                    var ruleServer = m_cs.Read(priorityList[i].ToString().Split(';')[1]);
                    // Angle brackets are escaped because the ID is shown as HTML in the table.
                    var recordid = ruleServer.GetValue("RECORDID").ToString().Replace("<", "&lt;").Replace(">", "&gt;");
                    var bEnableRule = Convert.ToBoolean(ruleServer.GetValue("ENABLERULE"));
                    myDT.LoadDataRow(new object[] { GetImage(recordid) + "&nbsp;", recordid, recordid.Substring(recordid.LastIndexOf("/") + 1), bEnableRule }, true);
                    ruleServer.Close();
                }
        }
        private void BindList()
        {
        }


        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {

            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
