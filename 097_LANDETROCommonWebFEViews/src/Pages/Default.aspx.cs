/*
 * Builds the main admin console page, deciding which navigation tree the signed-in user sees and
 * which page opens first in the content frame. Page_Load first handles redirect-only requests and
 * the one-shot session page. It then loads an XML navigation definition chosen by role and prunes
 * it through CheckChild and ToDeleteNode, which both move the shared _nav cursor. It adds or
 * removes nodes based on remote configuration, licensing and plugin state, and loads the result
 * into RadTreeViewNavigation. In parallel, CheckDisplayWindow runs on a worker thread to emit the
 * evaluation script, and it is joined before the tree-building block ends.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Web.Configuration;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using Telerik.Web.UI;
using System.Xml.XPath;
using System.IO;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Text;
using System.ComponentModel;
using SelraNix.ML.QSS;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MailEssentials.StringsProvider;
using SelraNix.NodeProvider;
using MEC.Sid;

namespace LANDETRO.Common.Web.FEViews.Pages
{
	public partial class Default : System.Web.UI.Page
	{
		/// <summary>
		/// Default trace category for WriteToLog and for the trace lines written directly by
		/// CheckDisplayWindow.
		/// </summary>
		const string Category = "FEViews";

		/// <summary>
		/// Navigation XML for the current request; it is loaded, pruned and extended in Page_Load,
		/// then serialized into the tree view.
		/// </summary>
		private XmlDocument _doc;
		/// <summary>
		/// Cursor shared by Page_Load, CheckChild and ToDeleteNode; each of them relies on where
		/// the others leave it positioned.
		/// </summary>
		private XPathNavigator _nav;
		/// <summary>
		/// Static, so every request in the app domain shares it; it makes the check-then-configure
		/// of remoting client types atomic.
		/// </summary>
		private static readonly object RemotingConfigLock = new object();

		private void WriteToLog(string message)
		{
			System.Diagnostics.Trace.WriteLine(message, Category);
		}

		/// <summary>
		/// Overload with an explicit category; ToDeleteNode uses it to group its decisions under
		/// "RemoveNodes".
		/// </summary>
		private void WriteToLog(string message, string cat)
		{
			System.Diagnostics.Trace.WriteLine(message, cat);
		}

		private static bool IsLocalPageUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return false;
			}
			// Whitespace and control characters are stripped first, so a scheme split by a tab or
			// newline is still seen as a scheme by the colon test.
			string normalized = new string(url.Where(c => !char.IsWhiteSpace(c) && !char.IsControl(c)).ToArray());
			// Protocol-relative forms and backslash variants would point to another host, so they
			// are rejected before the scheme check.
			if (normalized.StartsWith("//") || normalized.StartsWith("/\\") || normalized.StartsWith("\\"))
			{
				return false;
			}
			int colon = normalized.IndexOf(':');
			if (colon < 0)
			{
				return true;
			}
			// A colon that appears after a path, query or fragment delimiter is part of the path
			// rather than a scheme, so the URL still counts as local.
			int delimiter = normalized.IndexOfAny(new[] { '/', '?', '#' });
			return delimiter >= 0 && delimiter < colon;
		}


		/// <summary>
		/// Order matters here: redirects happen first, then admin state is refreshed, the tree is
		/// built, and finally query-string deep links override the frame source set during tree
		/// building.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			// A "_" key triggers a redirect to the same page without it. For example,
			// "?_=9&emailID=5" becomes "default.aspx?emailID=5". Values are URL-encoded again but
			// keys are written as they are, and if "_" is the only key the target is plain
			// "default.aspx".
			if (Request.QueryString["_"] != null)
			{
				string queryString = "default.aspx";
				NameValueCollection querystringNV = Request.QueryString;
				int count = 0;
				foreach (var item in querystringNV.Keys)
				{
					if (item.ToString() != "_")
					{
						if (count == 0)
						{
							queryString += "?";
						}
						if (count > 0)
						{
							queryString += "&";
						}

						queryString += item + "=" + HttpUtility.UrlEncode(querystringNV[item.ToString()]);
						count++;
					}
				}
				// Response.Redirect(string) ends the response, so nothing after it runs for this
				// request.
				Response.Redirect(queryString);
			}
			// The requested page is parked in session and the browser is sent to a clean URL; the
			// next request applies it once.
			if (Request.QueryString["page"] != null)
			{
				Session["PredefinedPage"] = Request.QueryString["page"];
				Response.Redirect("default.aspx");
			}
			else if (Session["PredefinedPage"] != null)
			{
				string strPredefinedPage = Session["PredefinedPage"].ToString();
				// Only local URLs become the frame source, but the session value is cleared either
				// way, so a rejected or used value does not come back.
				if (IsLocalPageUrl(strPredefinedPage))
				{
					this.iFrameContent.Attributes.Add("src", strPredefinedPage);
				}
				Session["PredefinedPage"] = null;
			}

			// The web configuration is opened only to read the authentication mode.
			System.Configuration.Configuration configuration = WebConfigurationManager.OpenWebConfiguration(HttpRuntime.AppDomainAppVirtualPath);
			//check whether in windows authentication, which will disallow log out button
			AuthenticationSection authSection = ((AuthenticationSection)configuration.GetSection("system.web/authentication"));
            if (authSection.Mode == AuthenticationMode.Windows)
            {
                lblUsername.Visible = btnLogOut.Visible = false;
            }

			// ViewState is empty on a first load, so the ACL object is refreshed and this user's
			// application entry is cleared on fresh loads only, not on postbacks.
			if (this.ViewState["CacheReload"] == null)
			{
				Application["ACL"] = MasterClass.GetRemotingHelperInstance().GetUserManagementObject();
				Application[this.Context.User.Identity.Name] = null;
				this.ViewState["CacheReload"] = true; ;
			}

			// When the user list source has changed, all application state is dropped and the flag
			// is reset before the redirect, so the next load rebuilds it once.
			if (MasterClass.GetRemotingHelperInstance().IsUserListSourceChanged)
			{
				WriteToLog("User list source changed from the switchboard. Adapting UI.");
				Application.RemoveAll();
				MasterClass.GetRemotingHelperInstance().IsUserListSourceChanged = false;
				Response.Redirect("Default.aspx", true);
			}
			// The localized logout text is set only on the first load; postbacks keep it through
			// the control's view state.
			if (!IsPostBack)
			{
				MEStringsProvider sp = new MEStringsProvider();
				sp.BeginInit();
				this.btnLogOut.Text = sp.GetString("btnLogOut");
			}

			try
			{
				// Client types are registered from web.config only when none exist yet, so
				// concurrent first requests cannot both configure remoting.
				lock (RemotingConfigLock)
				{
					if (System.Runtime.Remoting.RemotingConfiguration.GetRegisteredWellKnownClientTypes().Length == 0)
					{
						System.Runtime.Remoting.RemotingConfiguration.Configure(Server.MapPath("~/web.config"), false);
					}
				}
				// This will register a javascript function, which without fail removes the loading bar.
				// Actually this is a plan B in case the window.onload event gets messed up that might
				// happen when external pages are opened. For example in reporting, a lot of external pages
				// are opened (helpdesk, html report). Also download buttons, which open file stream.
				this.iFrameContent.Attributes.Add("onload", "removeLoadingBar();");

				bool IsMasterSuperAdmin = this.Context.User.IsInRole("FullConfigAdmin");

				// Evaluation checking runs alongside tree building; it writes LcNagwareScript,
				// which is why it is joined before this block ends.
				Thread eval = new Thread(CheckDisplayWindow);
				eval.Start();

				_doc = new XmlDocument();

				bool isQuarAdmin = this.Context.User.IsInRole("QuarAdmin");
				bool isReportAdmin = this.Context.User.IsInRole("ReportingAdmin");

				// Users with none of the three admin roles get the basic tree and their personal
				// quarantine search. Without any mailbox address they are sent to the
				// access-denied page.
				if (IsMasterSuperAdmin == false && !isQuarAdmin && !isReportAdmin)
				{
					//Check if user has email --> If not redirect to accessdenied.aspx
					if (!HasUserEmails())
					{
						Response.Redirect("../AccessDenied.aspx");
					}

					_doc.Load(Server.MapPath("../settings/feconfig-Basic.xml"));
					iFrameContent.Attributes["src"] = "Quarantine/newsearch.aspx?quicksearch=true&personal=true";
				}
				else
				{
					// Every admin role loads the full tree; only admins who are not
					// FullConfigAdmin have it pruned.
					_doc.Load(Server.MapPath("../settings/feconfig.xml"));
					if (IsMasterSuperAdmin == false)
					{
						bool isQuarAndReport = (isQuarAdmin && isReportAdmin) ? true : false;
						bool isBasicUser = this.Context.User.IsInRole("BasicUser");

						// The walk starts at the first top-level node of the document; the
						// NodeType check skips declarations and comments.
						_nav = _doc.CreateNavigator();
						_nav.MoveToRoot();
						_nav.MoveToFirstChild();
						do
						{
							if (_nav.NodeType == XPathNodeType.Element)
							{
								bool deleteVal = false;
								string roleval = (_nav.GetAttribute("Roles", _nav.NamespaceURI));
								if (!string.IsNullOrEmpty(roleval))
								{
									deleteVal = ToDeleteNode(roleval, isReportAdmin, isQuarAndReport, isQuarAdmin, isBasicUser);
									if (deleteVal == true)
									{
										// DeleteSelf leaves the cursor on the parent, so moving to
										// the first child puts it back among siblings for the
										// MoveToNext that follows.
										_nav.MoveToFirstChild();
										// navigator will automatically move to the next item.						
									}
								}
								if (deleteVal == false && (_nav.HasChildren))
								{
									CheckChild(isReportAdmin, isQuarAndReport, isQuarAdmin, isBasicUser);
								}
							}
						} while (_nav.MoveToNext());

						// The default frame page depends on role: quarantine search when the user
						// is a quarantine admin, otherwise reporting.
						if (isQuarAdmin || isQuarAndReport)
						{
							// This will select the Quarantine search page for quaratine admin
							iFrameContent.Attributes["src"] = "Quarantine/newsearch.aspx?quicksearch=true";
						}
						else
						{
							// Make sure Reporting is selected by default for Report Admin.
							iFrameContent.Attributes["src"] = "MailSecurity/reporting.aspx";
						}
					}
					// The user functions branch is removed for anyone lacking BasicUser or mailbox
					// addresses; HasUserEmails answers from ViewState after its first call.
					if (!this.Context.User.IsInRole("BasicUser") || !HasUserEmails())
					{
						XmlNode userFunc = _doc.SelectSingleNode("/Tree/Node[@id='UserFunc']");

						if (userFunc != null && userFunc.ParentNode != null)
						{
							userFunc.ParentNode.RemoveChild(userFunc);
						}
					}

					try
					{
						// Once the removal condition has been seen, an application flag makes
						// every later request drop the node without reading the rule again. While
						// the condition has not held, the rule is read on each request. For
						// example, MODEXCH 3 with no mailbox server removes the node, while
						// MODEXCH 4 on a mailbox server keeps it.
						if (Application["removeIsOption"] == null)
						{
							//IS is always on server. If not MailBox. or MODEXCH=0 or >= 5,
							//check that is enabled
							ConfigurationService configService = new ConfigurationService();
							IRule ruleExch = configService.Read(String.Format("{0}{1}{2}{3}",
								"Rule://",
								"exchenv",
								"/",
								"exchenv"));

							int exchMode = Convert.ToInt32(ruleExch.GetValue("MODEXCH"));
							bool isMailboxServer = Convert.ToBoolean(ruleExch.GetValue("ISMAILBOXSERVER"));
							ruleExch.Close();
							if (exchMode == 0 || exchMode >= 5 || (exchMode >= 3 && isMailboxServer == false))
							{
								//remove IS always on option
								//sharepoint case here, that it needs IS to remove but is not accessable on index 3 page because management role
								//is moved from mailbox role to ca/cas role on sharepoint
								XmlNode isOption = _doc.SelectSingleNode("/Tree/Node/Node/Node[@id='isOptions']");

								if (isOption != null && isOption.ParentNode != null)
								{
									isOption.ParentNode.RemoveChild(isOption);
								}
								Application["removeIsOption"] = true; //dont exec again
							}
						}
						else
						{
							XmlNode isOption = _doc.SelectSingleNode("/Tree/Node/Node/Node[@id='isOptions']");

							if (isOption != null && isOption.ParentNode != null)
							{
								isOption.ParentNode.RemoveChild(isOption);
							}
						}
					}
					catch (Exception exp) { WriteToLog("Error Configuring Information Store Protection: " + exp); }

					//AntiVirus Engines
					try
					{
						// Antivirus engine nodes are generated under VirusEnginesList, each
						// linking to a page under "MailSecurity/".
						XmlNode nodePath = _doc.SelectSingleNode("/Tree/Node/Node/Node[@id='VirusEnginesList']");
						if (nodePath != null)
						{
							VSNodes vsNodeProvider = new VSNodes();
							List<NodeList> list = vsNodeProvider.GenerateNodes();
							foreach (NodeList node in list)
							{
								XmlNode xmlnode = _doc.CreateElement("Node");
								XmlAttribute attr = _doc.CreateAttribute("Value");
								attr.Value = "MailSecurity/" + node.Value;
								xmlnode.Attributes.Append(attr);
								attr = _doc.CreateAttribute("Text");
								attr.Value = node.Text;
								xmlnode.Attributes.Append(attr);
								attr = _doc.CreateAttribute("ImageUrl");
								attr.Value = node.ImageUrl;
								xmlnode.Attributes.Append(attr);
								nodePath.AppendChild(xmlnode);
							}
						}
					}
					catch (Exception exp)
					{
						WriteToLog("Error: FEViews Default getting Anti Virus Nodes search: " + exp);
					}

					//Quarantine Filter
					try
					{
						// Each non-system quarantine filter becomes a child of SearchFolder,
						// linking to the quarantine page with its filter id as folderID.
						XmlNode nodePath = _doc.SelectSingleNode("/Tree/Node/Node/Node[@id='SearchFolder']");
						if (nodePath != null)
						{
							IQuarantineStore qStore = GetRemotingObjectInstance();
							IQuarFilterManager objQuarFilter = qStore.getQuarFilterManager();
							Hashtable htFilterDefinitions = null;
							// If the definition table comes back null, the foreach throws and the
							// catch below only logs it, so the remaining branches still run.
							objQuarFilter.getFilterDefList(out htFilterDefinitions);
							foreach (DictionaryEntry entry in htFilterDefinitions)
							{
								QuarFilterDef objQuarFilterDef = (QuarFilterDef)entry.Value;
								{
									if (!objQuarFilterDef.SysFilter)
									{
										XmlNode xmlnode = _doc.CreateElement("Node");
										XmlAttribute attr = _doc.CreateAttribute("Value");
										attr.Value = "../Quarantine/quarantine.aspx?folderID=" + objQuarFilterDef.FilterId;
										xmlnode.Attributes.Append(attr);
										attr = _doc.CreateAttribute("Text");
										attr.Value = objQuarFilterDef.FilterDisplayName;
										xmlnode.Attributes.Append(attr);
										attr = _doc.CreateAttribute("ImageUrl");
										attr.Value = "../img/tree_quarantine_folders.gif";
										xmlnode.Attributes.Append(attr);
										nodePath.AppendChild(xmlnode);
									}
								}
							}
						}
					}
					catch (Exception exp)
					{
						WriteToLog("Error getting Quarantine search: " + exp);
					}
				}
				//Personal WhiteList/Blacklist checking
				try
				{
					// The personal allow/block list node can be removed by any of three checks
					// below. Each check looks the node up again, and the null check makes it
					// harmless if an earlier check already removed it.
					IRemotingHelper remoteHelper = MasterClass.GetRemotingHelperInstance();
					Boolean whitelistEnabled;
					Boolean blocklistEnabled;
					// The node is removed here only when this call returns false and both lists
					// are reported disabled.
					bool readFailed = remoteHelper.GetWhiteListAndBlackListEnabledStatus(out whitelistEnabled, out blocklistEnabled);

					if (readFailed == false && blocklistEnabled == false && whitelistEnabled == false)
					{
						XmlNode node = _doc.SelectSingleNode("/Tree/Node[@id='UserFunc']/Node[@id='PWlblnode']");
						if (node != null && node.ParentNode != null)
						{
							node.ParentNode.RemoveChild(node);
						}
					}
					if (!this.IsPluginGroupEnabled(GroupedPlugin.ScanningGroupsManager))
					{
						XmlNode node = _doc.SelectSingleNode("/Tree/Node[@id='UserFunc']/Node[@id='PWlblnode']");
						if (node != null && node.ParentNode != null)
						{
							node.ParentNode.RemoveChild(node);
						}
					}

					//Disable personal whitelist check for master site
					EngineLicenseStatus IS = EngineLicenseStatus.Trial;

					LicensingPageObj licObj = remoteHelper.GetLicensePageInfo();


					IS = licObj.AntiSpamStatus;
					if (IS == EngineLicenseStatus.Registered || IS == EngineLicenseStatus.Registered_and_Trial || IS == EngineLicenseStatus.Trial)
					{
						XmlNode node = _doc.SelectSingleNode("/Tree/Node[@id='UserFunc']/Node[@id='PWlblnode']");
						if (node != null && node.ParentNode != null)
						{
							node.ParentNode.RemoveChild(node);
						}
					}
				}
				catch (Exception exp)
				{ WriteToLog("error: Checking if personal white list & blacklist should be removed" + exp); }
				//end Personal WhiteList/Blacklist checking

                //AccessControl checking
                try
                {
                    // Under Cassini the logout button is hidden and the access-control node is
                    // removed from the tree.
                    Boolean cassini = MasterClass.IsUsingCassini();
                    if (cassini)
                    {
                        btnLogOut.Visible = false;
                        WriteToLog("Cassini Mode");
                        XmlNode nodeAccessControl = _doc.SelectSingleNode("/Tree/Node/Node/Node[@id='AccessControl']");
                        WriteToLog("Selected AccessControl Node");
                        if (nodeAccessControl != null && nodeAccessControl.ParentNode != null)
                        {
                            nodeAccessControl.ParentNode.RemoveChild(nodeAccessControl);
                        }
                        WriteToLog("Child Node Removed");
                    }
                }
                catch (Exception exp)
                {
                    WriteToLog("error: Checking if using cassini" + exp);
                }

                //Rename Log Out button with Username
                try
                {
                    if (this.Context.User.Identity.Name.LastIndexOf('/') > 0)
                    {
                        lblUsername.Text = this.Context.User.Identity.Name.Substring(this.Context.User.Identity.Name.LastIndexOf
                            ('/') + 1);
                    }
                    else if (this.Context.User.Identity.Name.LastIndexOf('\\') > 0)
                    {
                        lblUsername.Text = this.Context.User.Identity.Name.Substring(this.Context.User.Identity.Name.LastIndexOf
                                                                ('\\') + 1);
                    }
                    else
                    {
                        lblUsername.Text = this.Context.User.Identity.Name;
                    }
                }
                catch (Exception exp)
                { WriteToLog("Error: in Rename: " + exp); }
                //rename end

				//The reason I do this here, and not in aspx is because of multi language:
				//Fixing node Feedback
				XmlNode node_Feedback = _doc.SelectSingleNode("/Tree/Node/Node[@id='Feedback']");
				// The Feedback link carries "vid=00" and "build=00" placeholders, which are
				// replaced with elements 0 and 1 of the version array. A missing NavigateUrl
				// attribute throws and is only logged.
				try
				{
					if (node_Feedback != null)
					{
						IRemotingHelper remoteHelper = MasterClass.GetRemotingHelperInstance();
						string[] resultArray = remoteHelper.GetVersionInformation();
						string buildValue = resultArray[1];
						string vidValue = resultArray[0];
						node_Feedback.Attributes["NavigateUrl"].Value = node_Feedback.Attributes["NavigateUrl"].Value.Replace("vid=00", "vid=" + vidValue).Replace("build=00", "build=" + buildValue);
					}
				}
				catch (Exception exp)
				{ WriteToLog("Error: in Rename: " + exp); }


				// The pruned document is serialized to a string because the tree view loads its
				// nodes from XML text.
				using (StringWriter sw = new StringWriter())
				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(sw))
				{
					_doc.WriteTo(xmlTextWriter);
					RadTreeViewNavigation.LoadXml(sw.ToString());
				}

				// The worker must finish before rendering, since it sets LcNagwareScript.Text.
				eval.Join();
			}
			catch (System.Threading.ThreadAbortException)
			{
			}
			catch (Exception exp)
			{
				WriteToLog("FEViews Default: " + exp);
			}


			// Deep links are applied after tree building and override the default frame page. For
			// admin roles, filter results take precedence over single-email links.
			bool filterResultsShown = false;
			if (this.Context.User.IsInRole(MEC.Configuration.Base.Roles.FullConfigAdmin.ToString())
				|| this.Context.User.IsInRole(MEC.Configuration.Base.Roles.QuarAdmin.ToString())
				|| this.Context.User.IsInRole(MEC.Configuration.Base.Roles.ReportingAdmin.ToString()))
			{
				// Either filter id being present is enough; the whole query string is passed
				// through to the results page.
				if (Request.QueryString["MalwareFilterID"] != null | Request.QueryString["SpamFilterID"] != null)
				{
					iFrameContent.Attributes["src"] = "Quarantine/QuarResults.aspx?" + Request.QueryString;
					WriteToLog("iframe src url: " + iFrameContent.Attributes["src"]);
					filterResultsShown = true;
				}
			}

			if (!filterResultsShown)
			{
				if (Request.QueryString["emailID"] != null)
				{
					iFrameContent.Attributes["src"] = "Quarantine/SpamEmailView.aspx?emailID=" + Request.QueryString["emailID"];
					WriteToLog("iframe src url: " + iFrameContent.Attributes["src"]);
				}
				else if (Request.QueryString["shortID"] != null && Request.QueryString["longID"] != null)
				{
					// A longID ending in "__" has those two characters replaced by braces, so
					// "ABC__" becomes "{ABC}". The query is then re-serialized, which re-encodes
					// it.
					if (Request.QueryString["longID"].EndsWith("__"))
					{
						NameValueCollection malwareQuery = HttpUtility.ParseQueryString(Request.QueryString.ToString());
						string longID = malwareQuery["longID"];
						malwareQuery["longID"] = "{" + longID.Substring(0, longID.Length - 2) + "}";
						iFrameContent.Attributes["src"] = "Quarantine/MalwareEmailView.aspx?" + malwareQuery.ToString();
					}
					else
					{
						iFrameContent.Attributes["src"] = "Quarantine/MalwareEmailView.aspx?" + Request.QueryString;
					}
					WriteToLog("iframe src url: " + iFrameContent.Attributes["src"]);
				}
			}

			// User Console. Email workflow.
			if (Request.QueryString["UserConsole"] != null)
			{
				// The user console flag wins over every frame source set earlier.
				iFrameContent.Attributes["src"] = "MailSecurity/UserFunctionalityCategory.aspx";
			}
		}


		/// <summary>
		/// Check if the current logged on user has user emails.
		/// Will check local sam acccount and active directory.
		/// </summary>
		private bool HasUserEmails()
		{
			// The answer is cached in ViewState after the first successful check. If an exception
			// occurs, false is returned and nothing is cached, so the next call tries again.
			bool hasEmail = false;


			try
			{
				if (this.ViewState["hasUserEmail"] != null)
				{
					hasEmail = (bool)this.ViewState["hasUserEmail"];
				}
				else
				{
					//Check in local sam account
					string samAccountName = string.Empty;
					// A non-empty SAM account name returned for the identity already counts as
					// having mailbox addresses.
					GetSId.GetSID(this.Context.User.Identity.Name, out samAccountName);

					if (!string.IsNullOrEmpty(samAccountName))
					{
						hasEmail = true;
					}
					else
					{
						//Check aginst active directory email
						List<string> lstLdapEmails = GetSId.GetUserEmails(this.Context.User.Identity.Name);
						// Only when the SAM lookup gives nothing is the directory queried; any
						// address at all counts.
						if (lstLdapEmails.Count > 0)
						{
							hasEmail = true;
						}
					}
					this.ViewState["hasUserEmail"] = hasEmail;

					if (hasEmail)
					{
						WriteToLog("User has emails");
					}
					else
					{
						WriteToLog("User does not have emails");
					}
				}
			}
			catch (Exception ex)
			{
				WriteToLog("Error: HasUserEmails - " + ex);

			}

			return hasEmail;
		}

		/// <summary>
		/// Maps the plugin to its id, reads the membership rule to find its group, and returns that
		/// group's ENABLED value. ScanningGroupsManager returns anti-spam state from the remote
		/// helper instead, unknown plugins give false, and any error gives false.
		/// </summary>
		public bool IsPluginGroupEnabled(GroupedPlugin plugin)
		{
			string pluginID = "";
			bool bRet = false;
			try
			{
				switch (plugin)
				{
					case GroupedPlugin.AntiSpam:
						pluginID = "<20>";
						break;
					case GroupedPlugin.AttachmentControl:
						pluginID = "<1>";
						break;
					case GroupedPlugin.HTMLChecker:
						pluginID = "<2>";
						break;
					case GroupedPlugin.AntiPhishing:
						pluginID = "<4>";
						break;
					case GroupedPlugin.KeywordChecker:
						pluginID = "<15>";
						break;
					case GroupedPlugin.SizeLimit:
						pluginID = "<11>";
						break;
					case GroupedPlugin.SenderPolicyFramework:
						pluginID = "<13>";
						break;
					case GroupedPlugin.EmailReputation:
						pluginID = "<6>";
						break;
					case GroupedPlugin.ScanningGroupsManager:
						IRemotingHelper remoteHelper = MasterClass.GetRemotingHelperInstance();
						ScanningGroupsManagerObj scm = new ScanningGroupsManagerObj();
						remoteHelper.GetScanningGroupsInfo(ref scm);
						return scm.IsAntiSpamEnabled;
					default:
						return false;
				}
				// The two reads are chained: the group id read from the first rule names the
				// second rule.
				ConfigurationService cs = new ConfigurationService();
				IRule pluginMemebership = cs.Read("Rule://plugingroupmembership/" + pluginID);
				string pluginGroupID = Convert.ToString(pluginMemebership.GetValue("PLUGINGROUPID"));
				IRule pluginGroup = cs.Read("Rule://plugingroups/" + pluginGroupID);
				bRet = Convert.ToBoolean(pluginGroup.GetValue("ENABLED"));
				pluginMemebership.Close();
				pluginGroup.Close();
			}
			catch (Exception exp)
			{
				WriteToLog("Error IsPluginGroupEnabled - " + exp);
			}

			return bRet;
		}

		/// <summary>
		/// Will chech all the children node of whatever parent node it is currently on
		/// </summary>
		/// <param name="isReportAdmin">true if user is Report admin</param>
		/// <param name="isQuarAndReport">true if user is Quarantine and Report admin</param>
		/// <param name="isQuarAdmin">true if user is Quarantine admin</param>
		/// <param name="isBasicUser">is the user only basic user?</param>
		private void CheckChild(bool isReportAdmin, bool isQuarAndReport, bool isQuarAdmin, bool isBasicUser)
		{
			_nav.MoveToFirstChild();
			int childOfthis = 0; //auto move when moving to next child

			do
			{
				childOfthis++;
				bool deleteVal = false;
				string roleVal = _nav.GetAttribute("Roles", _nav.NamespaceURI);
				if (!string.IsNullOrEmpty(roleVal))
				{
					deleteVal = ToDeleteNode(roleVal, isReportAdmin, isQuarAndReport, isQuarAdmin, isBasicUser);
					if (deleteVal == true)
					{
						childOfthis--;
						// After a deletion the cursor is on the parent; moving to the first child
						// lands on a node that may not have been checked yet.
						_nav.MoveToFirstChild();
						// navigator will automatically move to the next item.

						//auto moveto child HACK

						if (childOfthis == 0)
						{
							// When nothing has been kept yet at this level, the new first child is
							// checked here, deleting repeatedly until one survives. It then falls
							// through to the recursion check.
							do
							{
								deleteVal = false;
								roleVal = _nav.GetAttribute("Roles", _nav.NamespaceURI);

								if (!string.IsNullOrEmpty(roleVal))
								{
									deleteVal = ToDeleteNode(roleVal, isReportAdmin, isQuarAndReport, isQuarAdmin, isBasicUser);
								}
								if (deleteVal == true)
								{
									_nav.MoveToFirstChild();
								}

							}
							while (deleteVal);
						}
					}

				}

				if (deleteVal == false && (_nav.HasChildren))
				{
					CheckChild(isReportAdmin, isQuarAndReport, isQuarAdmin, isBasicUser);
				}
			} while (_nav.MoveToNext());
			_nav.MoveToParent();
		}

		/// <summary>
		/// Will return true if the node already has been deleted
		/// </summary>
		private bool ToDeleteNode(string roles, bool isReportAdmin, bool isQuarAndReport, bool isQuarAdmin, bool isBasicUser)
		{
			bool nodeHasQuarAdmin = roles.Contains("QuarAdmin");
			bool nodeHasReportAdmin = roles.Contains("ReportingAdmin");
			bool nodeHasBasicUser = roles.Contains("BasicUser");
			bool nodeHasFullConfigAdmin = roles.Contains("FullConfigAdmin");

			if (isBasicUser == false)
			{
				if (nodeHasBasicUser && !nodeHasQuarAdmin && !nodeHasReportAdmin)
				{
					_nav.DeleteSelf();
					return true;
				}
			}
			// Nodes meant only for full configuration admins are removed for every user this
			// method sees.
			if (nodeHasFullConfigAdmin && !nodeHasReportAdmin
				&& !nodeHasQuarAdmin)
			{
				_nav.DeleteSelf();
				return true;
			}
			if (isQuarAndReport == true)
			{
				WriteToLog("Text Inside Delete:  " + _nav.GetAttribute("Text", _nav.NamespaceURI), "RemoveNodes");
				WriteToLog("Roles: " + roles, "RemoveNodes");
				WriteToLog(string.Format("The user is quarantine admin? {0} The user is Report Admin {1} and the user is basic user? {2}",
					isQuarAdmin, isReportAdmin, isBasicUser), "RemoveNodes");

				WriteToLog(string.Format("Node has quarantine? {0}, Report {1} and the basicUser? {2} and FullConfigAdmin {3}"
					, nodeHasQuarAdmin, nodeHasReportAdmin, nodeHasBasicUser, nodeHasFullConfigAdmin), "RemoveNodes");

				if (!nodeHasQuarAdmin && !nodeHasReportAdmin && (!nodeHasBasicUser || isBasicUser == false))
				{
					WriteToLog("//Role does not have Quarantine or Reporting", "RemoveNodes");
					_nav.DeleteSelf();
					return true;
				}
			}
			else if (isQuarAdmin)
			{
				if (!nodeHasQuarAdmin && (!nodeHasBasicUser || isBasicUser == false))
				{
					_nav.DeleteSelf();
					return true;
				}
			}
			else if (isReportAdmin && !nodeHasReportAdmin)
			{
				if (!nodeHasBasicUser || isBasicUser == false)
				{
					_nav.DeleteSelf();
					return true;
				}
			}
			// A node listing BasicUser that survived the checks above is still removed for users
			// without that role.
			if (isBasicUser == false)
			{
				if (nodeHasBasicUser)
				{
					WriteToLog("Deleting Node from if (isBasicUser == false && nodeHasBasicUser)");
					_nav.DeleteSelf();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Provide LANDETRO.Common.Web.FEViews.QuarantineStore Remoting Proxy Object
		/// </summary>
		/// <returns>IQuarantineStore : the proxy object</returns>
		private static IQuarantineStore GetRemotingObjectInstance()
		{
			MEC.RemotingActivator remotingActivator = new MEC.RemotingActivator();

			return (IQuarantineStore)remotingActivator.GetObject(typeof(IQuarantineStore));
		}

		/// <summary>
		/// method called by thread, will display the evaluation window if trial is running with value from remoting.
		/// </summary>
		private void CheckDisplayWindow()
		{
            bool IsMasterSuperAdmin = this.Context.User.IsInRole("FullConfigAdmin");
            if (IsMasterSuperAdmin)
            {
                try
                {
                    int daysLeft;
                    string evalAddress;
                    string buyAddress;
                    bool isExtended, hasEval, isNfr;
                    DateTime dtExp;

                    bool isEval = this.CheckisEval(out daysLeft, out evalAddress, out buyAddress, out isExtended, out hasEval, out dtExp, out isNfr);
                    if (isEval)
                    {
                        if (hasEval)
                        {
                            string script = "<script> daysleft={0};isextended='{1}';dtExp='{2}';isNfr='{3}';showNagware=true;buyaddress='{4}';evaladdress='{5}'</script>";
                            // The booleans format as "True"/"False" and the expiry date uses the
                            // short date pattern of the thread's culture.
                            script = string.Format(script, daysLeft, isExtended, dtExp.ToShortDateString(), isNfr, buyAddress, evalAddress);
                            LcNagwareScript.Text = script;
                            System.Diagnostics.Trace.WriteLine("Registry values have been returned successfully", Category);
                        }

                    }
                }
                catch (Exception exp)
                {
                    System.Diagnostics.Trace.WriteLine("Error: " + exp, Category);
                }
            }
		}

		/// <summary>
		/// Returns whether the whole product is in evaluation. The out values keep their defaults
		/// otherwise, daysLeft is -1 when anti-spam is registered, and isExtended is true on every
		/// path.
		/// </summary>
		private bool CheckisEval(out int daysLeft, out string evalAddress, out string buyAddress, out bool isExtended
			, out bool showNag, out DateTime dtExp, out bool isNfr)
		{

			MasterClass.SetCultureForCurrentThreads();

			isNfr = false;
			daysLeft = 0;
			evalAddress = "";
			buyAddress = "";
			showNag = false;
			dtExp = DateTime.Now;

			IRemotingHelper remoteHelper = MasterClass.GetRemotingHelperInstance();
			LicensingPageObj licObj = remoteHelper.GetLicensePageInfo();
			isExtended = true;

			if (licObj.IsWholeProductEvaluation)
			{
				if (licObj.AntiSpamStatus == EngineLicenseStatus.Registered)
					daysLeft = -1;
				else
					daysLeft = licObj.AntiSpamEvaluationDaysLeft;

				dtExp = licObj.EmailSecurityEvalDate;
				isNfr = licObj.IsNotForRetail;
				showNag = remoteHelper.GetStatusNotifications();
				buyAddress = remoteHelper.GetBuyWebAddress();
				evalAddress = remoteHelper.GetEvalExtendWebAddressPath();
			}

			return licObj.IsWholeProductEvaluation;
		}

		/// <summary>
		/// Signs out of forms authentication and sends the browser to the login page; the button is
		/// hidden under Windows authentication or Cassini.
		/// </summary>
		protected void btnLogOut_Click(object sender, EventArgs e)
		{
			System.Web.Security.FormsAuthentication.SignOut();
			System.Web.Security.FormsAuthentication.RedirectToLoginPage();
		}
	}
}
