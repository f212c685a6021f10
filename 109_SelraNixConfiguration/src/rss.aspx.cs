/*
 * Renders and saves the RSS feed settings of quarantine folders on an ASP.NET page. Page_Load
 * reads the global RSS switch and OPML GUID from the configuration service and fetches the
 * RSS-context quarantine filters through GetFeeds. GenerateTable turns those filters into HTML
 * tables plus a script that holds each folder's edit form. Each folder's original and edited
 * values travel in paired hidden fields named by row index. Client script copies edits into the
 * "new" fields, and BtnApply_Click compares each pair, calls SaveFeedSettings only for folders
 * that changed, then writes the global settings and redirects. The quarantine store and filter
 * list are fetched lazily and reused for the rest of the request.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Configuration;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using MEC.Configuration.Base;
using MEC.ConfigurationServices.Base;
using System.Collections.Generic;
using MEC.ConfigurationServices;
using SelraNix.ML.QSS;

namespace SelraNix.Configuration
{
	/// <summary>
	/// Summary description for rss.
	/// </summary>
	public class rss : System.Web.UI.Page
	{
		#region MyVariables

		protected System.Web.UI.WebControls.Label expiry_label;
		protected System.Web.UI.WebControls.Button BtnApply;
		protected System.Web.UI.WebControls.Button BTN_Cancel;
		protected System.Web.UI.WebControls.Label LBL_Saved;
		protected Telerik.Web.UI.RadTabStrip tsTabStrip;
		protected Telerik.Web.UI.RadMultiPage RadMultiPage1;
		protected Telerik.Web.UI.RadPageView pvExploit;
		protected System.Web.UI.WebControls.Label PrefixContainer;
		protected System.Web.UI.WebControls.Label lbInfo;
		protected System.Web.UI.WebControls.CheckBox CHK_EnableRSS;
		protected System.Web.UI.WebControls.Literal LtUnselectedWarning;
		protected System.Web.UI.WebControls.Literal LtRssFeeds;
		protected System.Web.UI.WebControls.Label LbOpmlInfoAndLink;
		protected System.Web.UI.WebControls.Label tableLabel;
		protected System.Web.UI.WebControls.Label SuffixContainer;
		protected System.Web.UI.WebControls.CheckBox CheckBox1;
		protected System.Web.UI.WebControls.Button BTN_SubmitPostback;
		/// <summary>
		/// hEnabled, hInterval, hMaximums and hId are read only by BTN_SubmitPostback_Click. hId
		/// names the filter to load, and the other three carry its new enabled flag, interval and
		/// item limit.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hEnabled;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hInterval;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hMaximums;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hId;
		/// <summary>
		/// Set by GenerateTable to the number of feeds rendered.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hFeedCount;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        

        /// <summary>
        /// Set lazily by InitIQuarantineStore. GenerateTable, GetFeeds and both save paths reach
        /// the quarantine filter manager through it, so it must be set before any of them runs.
        /// </summary>
        private IQuarantineStore _qsSserverClass = null;
		/// <summary>
		/// Created only in BtnApply_Click, and only when RSS is switched on, to ask for an OPML
		/// refresh.
		/// </summary>
		private MEC.RSSRemotePlugin.RSSRemotePlugin _serverClass = null;
		/// <summary>
		/// Assigned in Page_Load on every request. BtnApply_Click depends on this, since ASP.NET
		/// runs Load before postback event handlers.
		/// </summary>
		private MEC.ConfigurationServices.ConfigurationService _mCs;
		/// <summary>
		/// Base address for every feed and OPML link; "/Default.aspx?feedName=..." is appended to
		/// it.
		/// </summary>
		private string _rsswebaddress;
		/// <summary>
		/// Global RSS switch. Loaded only on the first request, so on postbacks it keeps its
		/// default of false.
		/// </summary>
		private bool _rssValue;
		private string _rssOpmlGuid;
		/// <summary>
		/// Retry counter for GetFeeds. It caps recursive retries at five per page instance and is
		/// shared by every GetFeeds call on that instance.
		/// </summary>
		private int _loopCount = 0;

		#endregion

		#region PageLoad

		/// <summary>
		/// Builds the page chrome, loads the global RSS settings on the first request, renders the
		/// feed table, then adds the centralization, licence and "saved" notices.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			
			PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/rss_aspx.Title"), "~/Img/rss.gif");
			SuffixContainer.Text = MasterClass.getLowContainer();
            // Translate
            if (!IsPostBack)
            {
                ((Telerik.Web.UI.ControlItem)tsTabStrip.Tabs[0]).Text = StringsProvider1.GetString("/rss_aspx.Tab");
            }
			// Any failure below is logged and swallowed so the page still renders. The Apply
			// button wiring after the catch runs either way.
			try
			{
                MasterClass.LogDebug("Start of RSS.aspx Page Load");
				
                var s = MasterClass.GetRemotingHelperInstance();
			    
                MasterClass.LogDebug("IRemotingHelper set");
                
				_rsswebaddress = s.GetRssWebAddressPath();
				
                MasterClass.LogDebug("_rsswebaddress set");

                // Must come before GetFeeds and GenerateTable, which dereference _qsSserverClass.
                InitIQuarantineStore();
				
                _mCs = MasterClass.GetConfigurationServiceInstance();

				// On postbacks _rssValue and _rssOpmlGuid keep false and null, because each
				// request builds a new page instance and these fields are not kept across
				// requests. CHK_EnableRSS keeps its posted state by itself.
				if (!Page.IsPostBack)
				{
					
                    IRule general = _mCs.Read("Rule://general/<General>");
					_rssValue = Convert.ToBoolean(general.GetValue("RSSENABLED"));
					_rssOpmlGuid = general.GetValue("RSSOPMLGUID").ToString();
					CHK_EnableRSS.Checked = _rssValue;
				}
                MasterClass.LogDebug("Starting to Generate tables");
                // If GetFeeds gives up and returns null, GenerateTable returns an empty string,
                // and neither the table nor its script is emitted.
                tableLabel.Text = GenerateTable(GetFeeds());
                MasterClass.LogDebug("tables generated");

				if(_rssValue)
				{
					LbOpmlInfoAndLink.Text = "<a target=\"_blank\" href=\"" + _rsswebaddress + "/Default.aspx?feedName=foldersOPML.xml&uniqueid=" + "" + "\"><img border=\"0\" src=\"" + Page.ResolveUrl("~/Img/opml_button.gif") + "\"></a>&nbsp;" + StringsProvider1.GetString("/rss_aspx.tbOPML1");
				}
				else
				{
					LbOpmlInfoAndLink.Text = "<img border=\"0\" src=\"" + Page.ResolveUrl("~/Img/opml_button_disabled.gif") + "\">" + StringsProvider1.GetString("/rss_aspx.tbOmplSubInstruc");
				}
				
                var rem = MasterClass.GetRemotingHelperInstance();
                var CenSettings = rem.GetCentralizationSettings();
                // The centralized-quarantine notice appears only when centralization is enabled
                // and the connection is alive. A non-empty licence message further down replaces
                // this label's text.
                if (CenSettings.QuarantineSettings.Status == CentralizationStatus.Enabled
                    && MasterClass.GetRemotingHelperInstance().IsQuarAndReportingConnectionAlive)
                {
                    // {0} is used twice, so the host URL is both the link target's prefix and the
                    // visible link text.
                    string url = string.Format("<a href='{0}/pages/default.aspx?page=Quarantine/NewSearch.aspx?quicksearch=true' target='_blank' style='color:black'>{0}</a>", CenSettings.QuarantineSettings.HostURL);
                    expiry_label.Text = MasterClass.GetInfoBubbleStart() +
                        string.Format(StringsProvider1.GetString("/ResultsDisplayControl_ascx.CentralizedQuarantineMessage"), url)
                        + MasterClass.GetBubbleEnd() + "<br/>";
                    expiry_label.Visible = true;

                }

                MasterClass.LogDebug("Checking License");
                string expiry_info = "";
                // When the licence check fails, the whole tab content is disabled, but the page
                // still renders.
                if (!MasterClass.GetPageLicenseInfo(ref expiry_info, FeatureType.Any, StringsProvider1))
				{
					RadMultiPage1.Enabled = false;
				}

			   if (expiry_info.Length > 0)
				{
					expiry_label.Text = expiry_info;
					expiry_label.Visible = true;
				}

				// This query value is added by the redirect at the end of a successful
				// BtnApply_Click.
				if (Request.QueryString["message"] != null && Request.QueryString["message"] == "saved")
				{
					LBL_Saved.Visible = true;
					LBL_Saved.Text = StringsProvider1.GetString("settingsSaved");
				}
			}
			catch (Exception ex)
			{
				MasterClass.LogError(" in page_load of rss.aspx: " + ex);
			}
            //#15413 --> RSS settings: the Settings for each filter are reset if another filter tab is enabled using the "Behaviour=>Reset all feeds" feature
            //making sure that any opened tab will be recorded at some specific moment in the hidden text fields
			BtnApply.Attributes.Add("onclick", "return (closeAll());");
            // closeAll returns false when an edited field fails its range check, which cancels the
            // Apply submit in the browser.
            MasterClass.LogDebug("RSS page_load Done");
        }

		#endregion

		#region GenerateTable
    
		/// <summary>
		/// Returns a script block followed by HTML tables. The script defines htmlArray with one
		/// edit-form string per folder, opmlContents for the OPML editor, and closeAll, which folds
		/// open forms back into hidden fields. Returns an empty string for a null or empty feed
		/// table.
		/// </summary>
		private string GenerateTable(Hashtable feeds)
		{
			
			if(feeds != null && feeds.Count>0)
			{
				hFeedCount.Value = feeds.Count.ToString();
				// opmltable is a JavaScript string literal, including its opening and closing
				// quotes. Quotes inside it are therefore escaped twice: \\\" in C# becomes \" in
				// the emitted script.
				string opmltable = "";
				//generate opml data
				opmltable += "\"<table class=\\\"itemtable\\\"><tr><td style=\\\"text-align:left\\\">";
				opmltable += "<span>" + StringsProvider1.GetString("/rss_aspx.tbOpmlDef") + "</span>";
				opmltable += "<input id=\\\"enabledguidchkopml\\\" type=\\\"checkbox\\\" class=\\\"control_checkbox\\\" style=\\\"visibility:hidden\\\" onclick=\\\"generateGuidFromCheckBox(uniqueidopml, urlopml, enabledguidchkopml)\\\" checked>";
				opmltable += "<br><br><span>" + StringsProvider1.GetString("/rss_aspx.tbOpmlInst") + "</span><br><br>";
				opmltable += "<input type=\\\"text\\\" id=\\\"urlopml\\\" class=\\\"control_text\\\" style=\\\"width:90%\\\" value=\\\"" + _rsswebaddress + "/Default.aspx?feedName=foldersOPML.xml&uniqueid=" + _rssOpmlGuid + "\\\" readonly>";
				opmltable += "<br><input type=\\\"text\\\" id=\\\"uniqueidopml\\\" class=\\\"control_text\\\" style=\\\"visibility:hidden;width:1px\\\" value=\\\"" + _rssOpmlGuid + "\\\" readonly><br>";
				opmltable += "<span>" + StringsProvider1.GetString("/rss_aspx.tbOpmlSecurityWarning") + "</span><br><br>";
				opmltable += "<input class = \\\"control_button\\\" style=\\\"width:175px\\\" type=\\\"button\\\" value=\\\"" + StringsProvider1.GetString("/rss_aspx.tbOpmlBtnResetAllUrls") + "\\\" onclick=\\\"generateAll(); generateGuid(uniqueidopml, urlopml, enabledguidchkopml);\\\">";
				opmltable += "<br><br>&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";

				opmltable += "</td></tr><tr><td class=\\\"itemtable_cell_header\\\" style=\\\"border: 1px solid #eeeeee; background-color: #eeeeee; color: #777777; cursor: hand;\\\" onclick=\\\"return(closeAll());\\\" align=\\\"center\\\" onmouseover=\\\"this.style.border='1px solid #cccccc';this.style.background.color='#eeeeee';this.style.color='#000000';this.style.cursor='hand';\\\" onmouseout=\\\"this.style.border='1px solid #eeeeee';this.style.background.color='#eeeeee';this.style.color='#777777';this.style.cursor='hand';\\\">^ ^ ^</td></tr></table>\";";

				//add in hidden OPML values
				ClientScript.RegisterHiddenField("hopmlprivacyguidchk", true.ToString());
				// The OPML GUID is registered as a pair. The plain field keeps the loaded value,
				// and the "new" field is the one closeAll overwrites and BtnApply_Click reads.
				ClientScript.RegisterHiddenField("hopmlprivacyguid", _rssOpmlGuid);
				ClientScript.RegisterHiddenField("hopmlprivacyguidchknew", true.ToString());
				ClientScript.RegisterHiddenField("hopmlprivacyguidnew", _rssOpmlGuid);


				// The first table holds only the OPML link and its edit link; the edit link
				// targets the empty row ropml.
				string returnValue = "<table class=\"itemtable\" cellspacing=\"0\" id=\"usersList\" bordercolor=\"silver\" border=\"0\" style=\"BORDER-RIGHT:silver 1px solid; BORDER-TOP:silver 1px solid; BORDER-LEFT:silver 1px solid; BORDER-BOTTOM:silver 1px solid\" rules=\"rows\">";
				returnValue += "<tr class=\"itemtable_cell_header\">";

				returnValue += "<td class=\"itemtable_cell_header\" width=\"100%\">";

				if(_rssValue)
				{
					returnValue += "<a target=\"_blank\" href=\"" + _rsswebaddress + "/Default.aspx?feedName=foldersOPML.xml&uniqueid=" + _rssOpmlGuid + "\"><img border=\"0\" src=\"" + Page.ResolveUrl("~/Img/opml_button.gif") + "\"></a>" + StringsProvider1.GetString("/rss_aspx.tbOmplSubInstruc");
				}
				else
				{
					returnValue += "<img border=\"0\" src=\"" + Page.ResolveUrl("~/Img/opml_button_disabled.gif") + "\">" + StringsProvider1.GetString("/rss_aspx.tbOmplSubInstruc");
				}

				returnValue += "</td><td class=\"itemtable_cell_header\" style=\"font-weight=normal\" width=\"30px\"><span id=\"sopml\"><a href=\"javascript:showRow('ropml',-1)\">" + StringsProvider1.GetString("/rss_aspx.tbBtnEdit") + "</a></span></td></tr>";
				returnValue += "<tr>";
				// ropml starts empty. closeAll empties it again after storing its markup in
				// opmlContents.
				returnValue += "<td align=\"right\" colspan=\"2\" border=\"0\" id=\"ropml\">";
				returnValue += "</td>";
				returnValue += "</tr>";

				returnValue += "</table><br><br>";

				// The second table lists the built-in folders, with status, interval, item limit
				// and an edit link per row.
				returnValue += "<table class=\"itemtable\" cellspacing=\"0\" id=\"usersList\" bordercolor=\"silver\" border=\"0\" style=\"BORDER-RIGHT:silver 1px solid; BORDER-TOP:silver 1px solid; BORDER-LEFT:silver 1px solid; BORDER-BOTTOM:silver 1px solid\" rules=\"rows\">";
				returnValue += "<tr class=\"itemtable_cell_header\" bgcolor=\"gainsboro\">";
				returnValue += "<td class=\"itemtable_cell_header\" align=\"left\" width=\"90%\">" + StringsProvider1.GetString("/rss_aspx.tbDefaultQuarFolderTitle") + "</td>";
				returnValue += "<td class=\"itemtable_cell_header\" align=\"left\" nowrap>" + StringsProvider1.GetString("/rss_aspx.tbDefaultFeedStatus") + "</td><td class=\"itemtable_cell_header\" align=\"left\" style='width:60px' nowrap>" + StringsProvider1.GetString("/rss_aspx.tbDefaultFeedUpdateIntervalTitle") + "</td><td class=\"itemtable_cell_header\" align=\"left\" nowrap>" + StringsProvider1.GetString("/rss_aspx.tbDefaultFeedItemLimitTitle") + "</td><td class=\"itemtable_cell_header\">";
				returnValue += "</td></tr>";

				ArrayList b;
			    ArrayList b2;
				ArrayList default_arraylist = new ArrayList(0);
				IQuarFilterManager quarFilterManager = _qsSserverClass.getQuarFilterManager();
			    quarFilterManager.getFilterIdList(out b);
                quarFilterManager.getFilterIdListByMask(2ul, out b2);
                // The four built-in keys always come first, so rows 0 to 3 are the default
                // folders, and the table is split after row 3. Filter ids from the manager follow
                // in the manager's order, and any that repeat these four are skipped.
                default_arraylist.Add("today");
				default_arraylist.Add("yesterday");
				default_arraylist.Add("thisweek");
				default_arraylist.Add("allitems");

                for (int i = 0; i < b.Count; i++)
                {
                    if (!default_arraylist.Contains(b[i]))
                    {
                        default_arraylist.Add(b[i]);
                    }
                }

				string scriptBlock = "";

				// Warning:  running hash table: Do not iterate over default_arraylist.Count because of -1 on 1st iteration and won't work
				for(int i = 0; i < feeds.Count; i++)
				{
					returnValue += "<tr class=\"itemtable_cell_item\">";
                    // Row i shows the feed keyed by default_arraylist[i]. The loop runs
                    // feeds.Count times, so it expects the first feeds.Count ordered keys to be
                    // present in the feed table.
                    IQuarFilterDef currentQuarantineFolderDefinition =((IQuarFilterDef)feeds[default_arraylist[i]]);
                    
                    //setting the enabled/disabled flag
					string tempvalue = "";
					if(currentQuarantineFolderDefinition.RssFeedEnabled)
					{
						tempvalue = StringsProvider1.GetString("/rss_aspx.Enabled");
					}
					else
					{
						tempvalue = StringsProvider1.GetString("/rss_aspx.Disabled");
					}

					// Get localized strings from properties files if available, else carry-on as we were
					// when 'arraylist' items are default filter names
					string name = string.Empty;
					string arrayKeyId = System.Convert.ToString(default_arraylist[i]);

				    // Only the four built-in folders get a localized name, looked up by display
				    // name with spaces removed. For example, a display name "This Week" would give
				    // the key "/rss_aspx.ThisWeek".
				    if (arrayKeyId == "today" || arrayKeyId == "yesterday" || arrayKeyId == "thisweek" || arrayKeyId == "allitems")
				    {
				        var key = "/rss_aspx." + ((IQuarFilterDef) feeds[default_arraylist[i]]).FilterDisplayName.Replace(" ", "");
                        name = StringsProvider1.GetString(key);	
				    }
					
					// Default behavior to before hard-coded string lookup was introduced
					if (string.IsNullOrEmpty(name)) 
					{
						// Falls back to the raw display name for custom folders, and for built-in
						// ones whose key yields nothing.
						name = ((IQuarFilterDef)feeds[default_arraylist[i]]).FilterDisplayName;
					}
                    // Only angle brackets are escaped before the name goes into markup.
                    name = name.Replace("<", "&lt;").Replace(">", "&gt;");
					// Truncation comes after escaping, so the 38-character limit counts entity
					// text. For example, a 50-character name keeps its first 38 characters plus
					// "...", 41 in all.
					if (name.Length > 38)
					{
						name = name.Substring(0, 38) + "...";
					}

					//sets the anchor and information links
					if(currentQuarantineFolderDefinition.RssFeedEnabled && _rssValue)
					{
						// An empty privacy GUID gets a fresh one, stored on the definition object
						// so the edit form and hidden fields below reuse it. GenerateTable itself
						// does not save it.
						string guid = currentQuarantineFolderDefinition.RssPrivacyGuid;
						if(string.IsNullOrEmpty(guid))
						{
							guid = Guid.NewGuid().ToString();
							currentQuarantineFolderDefinition.RssPrivacyGuid = guid;
						}
						// The feed URL has the form "{filterId}.xml&uniqueid={guid}". The edit
						// link passes row id r{i} and index i to showRow.
						returnValue += "<td class=\"itemtable_cell_item\"><a target=\"_blank\" href=\"" + _rsswebaddress + "/Default.aspx?feedName=" + string.Format("{0}.xml&uniqueid={1}",currentQuarantineFolderDefinition.FilterId,guid) + "\"><img border=\"0\" src=\"" + Page.ResolveUrl("~/Img/rss_button.gif") + "\"></a>&nbsp;" + name + "</td><td class=\"itemtable_cell_item\">" + tempvalue + "</td><td class=\"itemtable_cell_item\" nowrap>" + currentQuarantineFolderDefinition.RssFeedUpdateInterval.ToString() + StringsProvider1.GetString("/rss_aspx.tbSetValueUnit") + "</td><td class=\"itemtable_cell_item\">" + currentQuarantineFolderDefinition.RssFeedMaxItems.ToString() + "</td><td class=\"itemtable_cell_item\"><span id=\"s" + i.ToString() +"\"><a href=\"javascript:showRow('r" + i.ToString() + "'," + i.ToString() + ")\">" + StringsProvider1.GetString("/rss_aspx.tbBtnEdit") + "</a></span></td>";
					}
					else
					{
						returnValue += "<td class=\"itemtable_cell_item\"><img border=\"0\" src=\"" + Page.ResolveUrl("~/Img/rss_button_disabled.gif") + "\">&nbsp;" + name + "</td><td class=\"itemtable_cell_item\">" + tempvalue + "</td><td class=\"itemtable_cell_item\" nowrap>" + currentQuarantineFolderDefinition.RssFeedUpdateInterval.ToString() + StringsProvider1.GetString("/rss_aspx.tbSetValueUnit") + "</td><td class=\"itemtable_cell_item\">" + currentQuarantineFolderDefinition.RssFeedMaxItems.ToString() + "</td><td class=\"itemtable_cell_item\"><span id=\"s" + i.ToString() +"\"><a href=\"javascript:showRow('r" + i.ToString() + "'," + i.ToString() + ")\">" + StringsProvider1.GetString("/rss_aspx.tbBtnEdit") + "</a></span></td>";					
					}
					returnValue += "</tr>";
					returnValue += "<tr>";
					// Cell r{i} starts empty. closeAll empties it again after copying its inputs
					// into the hidden "new" fields and keeping its markup in htmlArray[i].
					returnValue += "<td align=\"left\" colspan=\"5\" border=\"0\" id=\"r" + i.ToString() + "\">";
					returnValue += "</td>";

					// htmlArray[i] holds the edit form as a JavaScript string literal. Its element
					// ids enabledchk{i}, interval{i}, maximums{i}, enabledguidchk{i} and
					// uniqueid{i} are the ones closeAll looks up by index.
					scriptBlock += "htmlArray[" + i.ToString() + "] = \"<table class=\\\"itemtable\\\"><tr><td>";
					
					if(currentQuarantineFolderDefinition.RssFeedEnabled)
					{
						scriptBlock += "<input id=\\\"enabledchk" + i.ToString() + "\\\" type=\\\"checkbox\\\" class=\\\"control_checkbox\\\" checked>";
					}
					else
					{
						scriptBlock += "<input id=\\\"enabledchk" + i.ToString() + "\\\" type=\\\"checkbox\\\" class=\\\"control_checkbox\\\">";
					}
					scriptBlock += "<span class=\\\"control_checkbox\\\">" + StringsProvider1.GetString("/rss_aspx.tbEnableRssForFolder") + "</span>";
					scriptBlock += "<table border=\\\"0\\\"><tr><td width=\\\"20px\\\"></td><td>";

					scriptBlock += "<br><span class=\\\"control_checkbox\\\">" + StringsProvider1.GetString("/rss_aspx.tbSetRefreshRate") + "</span><br><input type=\\\"text\\\" id=\\\"interval" + i.ToString() + "\\\" class=\\\"control_text\\\" style=\\\"width:40px\\\" value=\\\"" + currentQuarantineFolderDefinition.RssFeedUpdateInterval.ToString() + "\\\"><span class=\\\"control_checkbox\\\">" + StringsProvider1.GetString("/rss_aspx.tbSetValueUnit") + "</span><br><br><span class=\\\"control_checkbox\\\">" + StringsProvider1.GetString("/rss_aspx.tbMaxLimitInfo") + "</span><br><input type=\\\"text\\\" id=\\\"maximums" + i.ToString() + "\\\" class=\\\"control_text\\\" style=\\\"width:40px\\\" value=\\\"" + currentQuarantineFolderDefinition.RssFeedMaxItems.ToString() + "\\\"><span class=\\\"control_checkbox\\\">" + StringsProvider1.GetString("/rss_aspx.tbMaxLimitValueUnit") + "</span>";
					scriptBlock += "<br><br>";
					scriptBlock += "<span class=\\\"control_checkbox\\\">" + StringsProvider1.GetString("/rss_aspx.tbUseFollowingLink") + "</span><BR>";
					scriptBlock += "<br>";
					// Folders that skipped the linked branch above get their missing GUID here.
					// The guid2 check then finds it set, so url{i}, uniqueid{i} and the hidden
					// fields all carry the same value.
					string guida = currentQuarantineFolderDefinition.RssPrivacyGuid;
					if(string.IsNullOrEmpty(guida))
					{
						guida = Guid.NewGuid().ToString();
						currentQuarantineFolderDefinition.RssPrivacyGuid = guida;
					}
					scriptBlock += "<input type=\\\"text\\\" id=\\\"url" + i.ToString() + "\\\" class=\\\"control_text\\\" style=\\\"width:98%\\\" value=\\\"" + _rsswebaddress + "/Default.aspx?feedName=" + currentQuarantineFolderDefinition.FilterId + ".xml&uniqueid=" + guida + "\\\" readonly>";
					scriptBlock += "<br><br>";
					scriptBlock += "<span>" + StringsProvider1.GetString("/rss_aspx.tbOpmlSecurityWarning") + "</span><br>";
					scriptBlock += "<input id=\\\"enabledguidchk" + i.ToString() + "\\\" type=\\\"checkbox\\\" class=\\\"control_checkbox\\\" style=\\\"visibility:hidden\\\" onclick=\\\"generateGuidFromCheckBox(uniqueid" + i.ToString() + ", url" + i.ToString() + ", enabledguidchk" + i.ToString() + ")\\\" checked>";
					string guid2 = currentQuarantineFolderDefinition.RssPrivacyGuid;
					if(string.IsNullOrEmpty(guid2))
					{
						guid2 = Guid.NewGuid().ToString();
						currentQuarantineFolderDefinition.RssPrivacyGuid = guid2;
					}
					scriptBlock += "<input type=\\\"text\\\" id=\\\"uniqueid" + i.ToString() + "\\\" style=\\\"visibility:hidden;width:1px;\\\" value=\\\"" + guid2 + "\\\" readonly>";
					scriptBlock += "<br>";
					scriptBlock += "<input class = \\\"control_button\\\" style=\\\"width:175px\\\" type=\\\"button\\\" value=\\\"" + StringsProvider1.GetString("/rss_aspx.btnResetFeedUrl") + "\\\" onclick=\\\"generateGuid(uniqueid" + i.ToString() + ", url" + i.ToString() + ", enabledguidchk" + i.ToString() + ")\\\">";
					scriptBlock += "</td></tr></table>";
					scriptBlock += "</td></tr><tr><td class=\\\"itemtable_cell_header\\\" style=\\\"border: 1px solid #eeeeee; background-color: #eeeeee; color: #777777; cursor: hand;\\\" onclick=\\\"return(closeAll());\\\" align=\\\"center\\\" onmouseover=\\\"this.style.border='1px solid #cccccc';this.style.background.color='#eeeeee';this.style.color='#000000';this.style.cursor='hand';\\\" onmouseout=\\\"this.style.border='1px solid #eeeeee';this.style.background.color='#eeeeee';this.style.color='#777777';this.style.cursor='hand';\\\">^ ^ ^</td></tr></table>\";";

					// These are the original values. BtnApply_Click compares each one against its
					// "new" twin and saves the folder only when some pair differs.
					ClientScript.RegisterHiddenField("henabledchk" + i.ToString(), currentQuarantineFolderDefinition.RssFeedEnabled.ToString());
					ClientScript.RegisterHiddenField("hinterval" + i.ToString(), currentQuarantineFolderDefinition.RssFeedUpdateInterval.ToString());
					ClientScript.RegisterHiddenField("hmaxitems" + i.ToString(), currentQuarantineFolderDefinition.RssFeedMaxItems.ToString());
					ClientScript.RegisterHiddenField("hprivacyguidchk" + i.ToString(), true.ToString());
					ClientScript.RegisterHiddenField("hprivacyguid" + i.ToString(), currentQuarantineFolderDefinition.RssPrivacyGuid);

					// The "new" copies start equal to the originals. closeAll overwrites them from
					// the edit form only for rows whose form is open when it runs.
					ClientScript.RegisterHiddenField("henabledchknew" + i.ToString(), currentQuarantineFolderDefinition.RssFeedEnabled.ToString());
					ClientScript.RegisterHiddenField("hintervalnew" + i.ToString(), currentQuarantineFolderDefinition.RssFeedUpdateInterval.ToString());
					ClientScript.RegisterHiddenField("hmaxitemsnew" + i.ToString(), currentQuarantineFolderDefinition.RssFeedMaxItems.ToString());
					ClientScript.RegisterHiddenField("hprivacyguidchknew" + i.ToString(), true.ToString());
					ClientScript.RegisterHiddenField("hprivacyguidnew" + i.ToString(), currentQuarantineFolderDefinition.RssPrivacyGuid);
					// Ties row index i to the filter id that SaveFeedSettings loads.
					// BtnApply_Click walks the same indexes up to its own feed count.
					ClientScript.RegisterHiddenField("hfeedid" + i.ToString(), currentQuarantineFolderDefinition.FilterId);

					returnValue += "</tr>";
					// After the fourth row, the last built-in folder, the default table closes. A
					// second table for custom folders opens only when more feeds exist, and it is
					// closed after the loop.
					if(i == 3)
					{
						returnValue += "</table>";
						if(feeds.Count > 4)
						{
							returnValue += "<br><br><table class=\"itemtable\" cellspacing=\"0\" id=\"usersList\" bordercolor=\"silver\" border=\"0\" style=\"BORDER-RIGHT:silver 1px solid; BORDER-TOP:silver 1px solid; BORDER-LEFT:silver 1px solid; BORDER-BOTTOM:silver 1px solid\" rules=\"rows\">";
							returnValue += "<tr class=\"itemtable_cell_header\" bgcolor=\"gainsboro\">";
							returnValue += "<td class=\"itemtable_cell_header\" align=\"left\" width=\"90%\">" + StringsProvider1.GetString("/rss_aspx.tbCusQuarFolderTitle") + "</td>";
							returnValue += "<td class=\"itemtable_cell_header\" align=\"left\" nowrap>" + StringsProvider1.GetString("/rss_aspx.tbDefaultFeedStatus") + "</td><td class=\"itemtable_cell_header\" align=\"left\" nowrap>" + StringsProvider1.GetString("/rss_aspx.tbDefaultFeedUpdateIntervalTitle") + "</td><td class=\"itemtable_cell_header\" align=\"left\" nowrap>" + StringsProvider1.GetString("/rss_aspx.tbDefaultFeedItemLimitTitle") + "</td><td class=\"itemtable_cell_header\" >";
							returnValue += "</td></tr>";
						}
					}
				}
				
				if(feeds.Count > 4)
				{
					returnValue += "</table>";
				}

				// Prepended only now, because the array size and its entries are known only after
				// the loop.
				scriptBlock = "<script type=\"text/javascript\">\r\nvar htmlArray = new Array(" + feeds.Count + ");\r\n" + scriptBlock;

				scriptBlock += "\r\nvar opmlContents = " + opmltable + "\r\n";
				// closeAll is generated here so its alerts can carry localized strings. It returns
				// false at the first invalid row, leaving later rows unprocessed.
				scriptBlock += "function closeAll()\r\n{\r\n";
				scriptBlock += "var rowopml = document.getElementById(\"ropml\");\r\nvar sopml = document.getElementById(\"sopml\");\r\n";
				scriptBlock += "if (rowopml.innerHTML != null && rowopml.innerHTML.length != 0) \r\n{\r\n\tvar hopenew= document.getElementById(\"hopmlprivacyguidchknew\");\r\n\tvar hopnew = document.getElementById(\"hopmlprivacyguidnew\");\r\n\tvar poenew= document.getElementById(\"enabledguidchkopml\");\r\n\tvar ponew = document.getElementById(\"uniqueidopml\");\r\n";
				scriptBlock += "\tif (poenew.checked==true)\r\n\t{\r\n\t\thopenew.value=\"True\";\r\n";
				scriptBlock += "\t\tif (ponew.value == \"\")\r\n\t\t{\r\n\t\t\talert('" + StringsProvider1.GetString("/rss_aspx.jsUniqueIDCannotBeNull") + "');\r\n\t\t\treturn false;\r\n\t\t}\r\n\t}\r\n";
				scriptBlock += "\telse\r\n\t{\r\n\t\thopenew.value=\"False\";\r\n\t}\r\n";
				scriptBlock += "\thopnew.value=ponew.value;\r\n";
				scriptBlock += "\topmlContents=rowopml.innerHTML;\r\n\trowopml.innerHTML = \"\";";
				scriptBlock += "\tsopml.style.visibility=\"visible\";\r\n}\r\n";
				scriptBlock += "for(i=0; i<htmlArray.length; i++)\r\n{\r\nvar rowname = \"r\"+i;\r\nvar row = document.getElementById(rowname);\r\nvar s = document.getElementById(\"s\"+i);\r\nif (row.innerHTML != null && row.innerHTML.length != 0) \r\n{\r\n";
				scriptBlock += "\tvar henew= document.getElementById(\"henabledchknew\"+i);\r\n\tvar hinew = document.getElementById(\"hintervalnew\"+i);\r\n\tvar hmnew = document.getElementById(\"hmaxitemsnew\"+i);\r\n\tvar hpenew= document.getElementById(\"hprivacyguidchknew\"+i);\r\n\tvar hpnew = document.getElementById(\"hprivacyguidnew\"+i);\r\n";
				scriptBlock += "\tvar enew= document.getElementById(\"enabledchk\"+i);\r\n\tvar inew = document.getElementById(\"interval\"+i);\r\n\tvar mnew = document.getElementById(\"maximums\"+i);\r\n\tvar penew= document.getElementById(\"enabledguidchk\"+i);\r\n\tvar pnew = document.getElementById(\"uniqueid\"+i);\r\n";
				// The interval must be 5 to 20000 with no decimal point, and the item limit 1 to
				// 200. For example, an interval of "4" or "7.5" raises the alert and returns
				// false. The comparisons rely on JavaScript converting the field text to a number.
				scriptBlock += "   if ((inew.value < 5 || inew.value > 20000 || inew.value.indexOf(\".\")!=-1) || isNaN(inew.value))\r\n\t{\r\n\t\talert('" + StringsProvider1.GetString("/rss_aspx.jsIntervalMustBeWholeNumber") + "');\r\n\t\treturn false;\r\n\t}\r\n\tif ((mnew.value > 200 || mnew.value < 1 || mnew.value.indexOf(\".\")!=-1) || isNaN(mnew.value))\r\n\t{\r\n\t\talert('" + StringsProvider1.GetString("/rss_aspx.jsMaxItemValue") + "');\r\n\t\treturn false;\r\n\t}\r\n\tif (enew.checked==true)\r\n\t{\r\n\t\thenew.value=\"True\";\r\n\t}\r\n\telse\r\n\t{\r\n\t\thenew.value=\"False\";\r\n\t}\r\n\tif (penew.checked==true)\r\n\t{\r\n\t\thpenew.value=\"True\";\r\n";
				scriptBlock += "\t\tif (pnew.value == \"\")\r\n\t\t{\r\n\t\t\talert('" + StringsProvider1.GetString("/rss_aspx.jsUniqueIDCannotBeNull") + "');\r\n\t\t\treturn false;\r\n\t\t}\r\n\t}\r\n";
				scriptBlock += "\telse\r\n\t{\r\n\t\thpenew.value=\"False\";\r\n\t}\r\n";
				scriptBlock += "\thpnew.value=pnew.value;\r\n";
				// Storing row.innerHTML back into htmlArray[i] keeps the typed values if the row
				// is reopened. The row is then emptied and its edit link shown again.
				scriptBlock += "\thinew.value=inew.value;\r\n\thmnew.value=mnew.value;\r\n\thtmlArray[i]=row.innerHTML;\r\n\trow.innerHTML = \"\";}\r\ns.style.visibility=\"visible\";\r\n}\r\n}\r\n</script>";

				// The script comes first, so htmlArray, opmlContents and closeAll exist before any
				// row's edit link is clicked.
				return scriptBlock + returnValue;
			}
			else
			{
				MasterClass.LogDebug("Feeds are empty");
				return "";
			}
		}

		#endregion

		#region InitIQuarantineStore
		/// <summary>
		/// Fetches the quarantine store once per page instance; later calls keep the first
		/// instance.
		/// </summary>
		private void InitIQuarantineStore() 
		{
			if (_qsSserverClass == null) 
			{
				_qsSserverClass = MasterClass.GetQuarantineStoreInstance();
			}
        }
		#endregion

		#region GetFeeds
		private IDictionary<string, Hashtable> filterDefList;
		/// <summary>
		/// Holds filter definitions for the "RSS" context, grouped under an outer key. They are
		/// fetched on first access and reused; if the fetch throws, the field stays null and the
		/// next access tries again.
		/// </summary>
		private IDictionary<string, Hashtable> FilterDefList
		{
			get { return filterDefList ?? (filterDefList = _qsSserverClass.getQuarFilterManager().getListDefinedFilterByContext("RSS")); }
		}
		/// <summary>
		/// Flattens FilterDefList into one table keyed by filter id; on duplicate ids the first
		/// occurrence wins. On a remoting exception or any other failure it recurses, up to five
		/// retries per page instance, and returns null if none succeed.
		/// </summary>
		private Hashtable GetFeeds()
		{

			Hashtable b = null; //list of returned hashtables
			try
			{
                MasterClass.LogDebug("Getting Feeds");
                InitIQuarantineStore();

			    Hashtable result = new Hashtable();
                foreach (var e in FilterDefList.Values)
			    {
			        foreach (var id in e.Keys)
			        {
			            if (!result.ContainsKey(id))
			            {
			                result.Add(id, e[id]);
			            }
			        }
			    }

                MasterClass.LogDebug("Getting Feeds Successful Returning");
			    return result;
			}
			catch (System.Runtime.Remoting.RemotingException ex)
			{
				MasterClass.LogDebug("warning: Calling GetFeedsAgain: " + ex);
			}
			catch (Exception ex)
			{
				MasterClass.LogError(" in getting feeds: " + ex);
			}

			// b is still null on every path that reaches here. A successful retry's table is
			// passed back through it.
			if (b == null && _loopCount < 5)
			{
				_loopCount++;
				b = GetFeeds();
			}
			return b;
		}
		#endregion

		#region MorePageLoad

		/// <summary>
		/// InitializeComponent runs before base.OnInit, so StringsProvider1 is initialized before
		/// the page's Init and Load handlers use it.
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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();

		}
		#endregion
	 
		#region BTN_Submit_Postback

		/// <summary>
		/// Saves one folder from hId, hEnabled, hInterval and hMaximums. There is no catch here: a
		/// missing filter or a non-numeric interval or limit throws out of the handler. The
		/// redirect passes false, so the response is not ended and page processing continues.
		/// </summary>
		protected void BTN_SubmitPostback_Click(object sender, System.EventArgs e)
		{
		    IQuarFilterDef currentQuarantineFilterDefinition = null;
		    IQuarFilterManager quarFilterManager = _qsSserverClass.getQuarFilterManager();
            quarFilterManager.loadFilterDef(hId.Value, out currentQuarantineFilterDefinition);
		    currentQuarantineFilterDefinition.RssFeedEnabled = Convert.ToBoolean(hEnabled.Value);
		    currentQuarantineFilterDefinition.RssFeedUpdateInterval = int.Parse(hInterval.Value);
		    currentQuarantineFilterDefinition.RssFeedMaxItems = int.Parse(hMaximums.Value);
            quarFilterManager.saveFilterDef(currentQuarantineFilterDefinition);
			Page.Response.Redirect(Request.FilePath, false);
		}

		#endregion

		#region Grab the feeds data from the form!
		/// <summary>
		/// Writes back every folder whose hidden "new" values differ from the rendered originals,
		/// then stores the global switch and OPML GUID, refreshes the OPML when RSS is on, and
		/// redirects with the saved notice.
		/// </summary>
		protected void BtnApply_Click(object sender, System.EventArgs e)
		{
			try
			{
				
				Hashtable feedlist = GetFeeds();
				// The loop bound is the current feed count, while the fields come from the earlier
				// render. Indexes match only when the filter list has not changed in between.
				for (int i = 0;i<feedlist.Count;i++)
				{
					string xenabledchk = Request.Form["henabledchk" + i.ToString()];
					string xinterval = Request.Form["hinterval" + i.ToString()];
					string xmaximums = Request.Form["hmaxitems" + i.ToString()];
					string xprivacyguidchk = Request.Form["hprivacyguidchk" + i.ToString()];
					string xprivacyguid = Request.Form["hprivacyguid" + i.ToString()];

					string xenablednew = Request.Form["henabledchknew" + i.ToString()];
					string xintervalnew = Request.Form["hintervalnew" + i.ToString()];
					string xmaximumsnew = Request.Form["hmaxitemsnew" + i.ToString()];
					string xprivacyguidchknew = Request.Form["hprivacyguidchknew" + i.ToString()];
					string xprivacyguidnew = Request.Form["hprivacyguidnew" + i.ToString()];
					string feedid = Request.Form["hfeedid" + i.ToString()];

					// Convert.ToBoolean on a missing (null) field gives false, and null strings
					// compare equal, so absent fields count as unchanged. For example, hinterval3
					// "60" with hintervalnew3 "120" saves folder 3 with interval 120 and its other
					// new values.
					if((xintervalnew != xinterval) || (xmaximumsnew != xmaximums) || (Convert.ToBoolean(xenabledchk) != Convert.ToBoolean(xenablednew))  || (Convert.ToBoolean(xprivacyguidchk) != Convert.ToBoolean(xprivacyguidchknew)) || (xprivacyguid != xprivacyguidnew))
					{
						// Convert.ToInt32 throws on non-numeric text. That lands in the catch
						// below, and folders saved earlier in this loop stay saved.
						SaveFeedSettings(feedid, Convert.ToInt32(xintervalnew), Convert.ToBoolean(xenablednew), Convert.ToInt32(xmaximumsnew), Convert.ToBoolean(xprivacyguidchknew), xprivacyguidnew);
					}
				}

				string xopmlprivacyguidnew = Request.Form["hopmlprivacyguidnew"];

				var general = _mCs.Read("Rule://general/<General>");
				general.SetValue("RSSENABLED", CHK_EnableRSS.Checked);

				// Read from the "new" field that closeAll updates. If the OPML editor was never
				// opened, it still holds the value rendered at load.
				general.SetValue("RSSOPMLGUID", xopmlprivacyguidnew);
				_mCs.Write(general, false);
				// The remote OPML refresh runs only when RSS is switched on. The general rule is
				// written first, so the refresh sees the new settings.
				if (CHK_EnableRSS.Checked)
				{
					MEC.RemotingActivator activator = new MEC.RemotingActivator();
					_serverClass = (MEC.RSSRemotePlugin.RSSRemotePlugin)activator.GetObject(typeof(MEC.RSSRemotePlugin.RSSRemotePlugin));
					_serverClass.RefreshOPML();
				}

                // message=saved makes the reloaded Page_Load show the saved notice. Passing false
                // leaves the current response running.
                Page.Response.Redirect(Request.FilePath + "?message=saved", false);
			}
			catch(Exception vse)
			{
				// Any failure in this handler shows the same generic validation message on the
				// page instead of redirecting.
				MasterClass.LogError(vse.ToString());
				LBL_Saved.Visible=true;
                LBL_Saved.Text=StringsProvider1.GetString("/general_aspx.ValidationError");
			}
		}
		#endregion

		#region SaveFeedSettings
		/// <summary>
		/// Loads the filter definition by id, overwrites its enabled flag, update interval, item
		/// limit and privacy GUID with the given values, and saves it through the same filter
		/// manager.
		/// </summary>
		private void SaveFeedSettings(string id, int interval, bool enabled, int maxitems, bool privacyguidenabled, string privacyguid)
		{
			// loads up a quarfilteritem
            IQuarFilterDef currentQuarantineFilterDefinition = null;
            IQuarFilterManager quarFilterManager = _qsSserverClass.getQuarFilterManager();
            quarFilterManager.loadFilterDef(id, out currentQuarantineFilterDefinition);
			
			currentQuarantineFilterDefinition.RssFeedEnabled = enabled;
			MasterClass.LogDebug("currentQuarantineFilterDefinition.RssFeedEnabled=" + currentQuarantineFilterDefinition.RssFeedEnabled);
			currentQuarantineFilterDefinition.RssFeedUpdateInterval = interval;
			currentQuarantineFilterDefinition.RssFeedMaxItems = maxitems;

			currentQuarantineFilterDefinition.RssPrivacyGuid = privacyguid;

            quarFilterManager.saveFilterDef(currentQuarantineFilterDefinition);
		}
		

		#endregion

		#region BTN_Cancel

		/// <summary>
		/// Redirect without the false flag ends the response at once. Reloading the page discards
		/// any unsaved edits in the form.
		/// </summary>
		protected void BTN_Cancel_Click(object sender, System.EventArgs e)
		{
			Page.Response.Redirect(Request.FilePath);
		}

		#endregion

	}
}
