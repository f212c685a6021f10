/*
 * Lets an administrator search for users and groups through the remoting helper, pick some from a
 * grid, and add them to the access list held in session state, then hand control back to the
 * opening window with a status message. The search handler turns the results into a DataTable
 * bound to GvUserGroupList. The close handler reads each checked row's data keys and calls AddUser
 * on the session's UserManagement object. Session "ACL" is seeded from Application "ACL" on the
 * first search and written back after adding, and the result text is left in Session "messageTMP".
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Data.SqlClient;
using System.Web.UI.HtmlControls;
using MEC.Sid;
using MEC.Configuration.Base;

namespace SelraNix.Configuration
{
	public class ACLUserLookup : System.Web.UI.UserControl
	{
		protected RadTabStrip rtb1;
		protected RadMultiPage RadMultiPage1;
		protected RadPageView RadPageView1;
		protected Literal PrefixContainer;
		protected Literal LtScript;
		protected TextBox TxtUser_Group;
		protected Button BtnSearch;
		protected Button BtnCloseWindow;
		protected Label LbError;
		protected GridView GvUserGroupList;
		protected Literal SuffixContainer;
		protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
		protected RadAjaxManager radajaxmanager;
		protected RadAjaxLoadingPanel ldgBar;
		protected System.Web.UI.WebControls.Image imgLoadingBar;

		/// <summary>
		/// Runs the strings provider's BeginInit/EndInit pair before the base initialisation, so
		/// the GetString calls in Page_Load and the click handlers use an initialised provider.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			StringsProvider1.BeginInit();
			StringsProvider1.EndInit();
			base.OnInit(e);
		}

		/// <summary>
		/// Runs on every request, postbacks included. The column indexes 2 to 4 must match the
		/// column order declared in the grid markup, and the email header text set here is what the
		/// search handler later matches to hide that column.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
			PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/ACLUserLookup_ascx.Title"), "~/Img/configure_users.gif");
			SuffixContainer.Text = MasterClass.getLowContainer();
			rtb1.Tabs[0].Text = StringsProvider1.GetString("/ACLUserLookup_ascx.smallTitle");
			GvUserGroupList.Columns[2].HeaderText = StringsProvider1.GetString("/ACLUserLookup_ascx.grd2");
			GvUserGroupList.Columns[3].HeaderText = StringsProvider1.GetString("/ACLUserLookup_ascx.grdEmail");
			GvUserGroupList.Columns[4].HeaderText = StringsProvider1.GetString("/ACLUserLookup_ascx.grdAlias");
		}

		protected void BtnSearchClick(object sender, EventArgs e)
		{
			try
			{
				LbError.Text = "";
				// The session copy is taken from application state only when the session has none
				// yet, so additions made in this session are kept across searches.
				if (Session["ACL"] == null)
				{
					Session["ACL"] = Application["ACL"];
				}
				IRemotingHelper helper = MasterClass.GetRemotingHelperInstance();
				var sids = helper.SearchByName(TxtUser_Group.Text);
				// Results are ordered by display name with string.CompareTo before they are turned
				// into rows.
				sids.Sort((SidInfo p1, SidInfo p2) => p1.DisplayName.CompareTo(p2.DisplayName));
				if (sids.Count == 0)
				{
					LbError.Text = StringsProvider1.GetString("/ACLUserLookup_ascx.NoRecordsFound");
				}
				else
				{
					DataTable dt = new DataTable();
					dt.Columns.Add("SID", typeof(string));
					dt.Columns.Add("DisplayName", typeof(string));
					dt.Columns.Add("IsGroup", typeof(bool));
					dt.Columns.Add("imgURL", typeof(string));
					dt.Columns.Add("Email", typeof(string));
					dt.Columns.Add("Alias", typeof(string));
					dt.Columns.Add("Username", typeof(string));

					string imgurl;
					foreach (var s1 in sids)
					{
						imgurl = "~/Img/unsgroup.gif";
						if (!s1.IsGroup)
							imgurl = "~/Img/unsuser.gif";

						// A user with no alias gets the localized placeholder written into the
						// SidInfo itself; a group keeps an empty alias.
						if ((string.IsNullOrEmpty(s1.Alias)) && (!s1.IsGroup))
						{
							s1.Alias = StringsProvider1.GetString("/ACLUserLookup_ascx.NoAliases");
						}

						// Semicolons in the alias become HTML line breaks, so "a;b" shows as two
						// lines; a null alias becomes an empty string.
						dt.Rows.Add(s1.Sid, s1.DisplayName, s1.IsGroup, imgurl, s1.Email, (s1.Alias ?? string.Empty).Replace(";", "<br>"), s1.Username);

					}

					GvUserGroupList.DataSource = dt;
					GvUserGroupList.DataBind();
					TxtUser_Group.Text = "";
				}

				// Every column whose header equals the localized email header is hidden, but only
				// when the access list does not use Active Directory.
				if (!((UserManagement)Session["ACL"]).UsingActiveDirectory)
				{
					var emailHeaderText = StringsProvider1.GetString("/ACLUserLookup_ascx.grdEmail");
					foreach (var col in GvUserGroupList.Columns.Cast<DataControlField>().Where(col => col.HeaderText == emailHeaderText))
					{
						col.Visible = false;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure in the search, including a missing ACL object, is only written to
				// the debug log; the page shows no error text for it.
				MasterClass.LogDebug("Error: in ACLUserLookup Search: " + ex);
			}
		}

		protected void BtnCloseWindowClick(object sender, EventArgs e)
		{
			try
			{
				UserManagement userlist = (UserManagement)Session["ACL"];
				int countsuccess = 0, countfailure = 0;
				for (int i = 0; i < GvUserGroupList.Rows.Count; i++)
				{
					// Selecting each row in turn makes SelectedDataKey refer to row i. The grid's
					// data keys must include SID, IsGroup and Username.
					GvUserGroupList.SelectedIndex = i;
					if ((((CheckBox)(GvUserGroupList.Rows[i].FindControl("cbSelected"))).Checked) && (GvUserGroupList.SelectedDataKey != null))
					{
						var ssid = GvUserGroupList.SelectedDataKey["SID"].ToString();
						var isgroup = GvUserGroupList.SelectedDataKey["IsGroup"].ToString();
						var username = GvUserGroupList.SelectedDataKey["Username"].ToString();
						var temp = (from user in userlist.UserList
									where user.Sid == ssid
									select user).ToList();
						// A SID already in UserList counts as a failure without calling AddUser.
						// Otherwise the account is added with the "BasicUser" role, and a false
						// result from AddUser also counts as a failure.
						if ((temp.Count > 0) || (userlist.AddUser(ssid, "BasicUser", Convert.ToBoolean(isgroup), username) == false))
							countfailure++;
						else
							countsuccess++;
					}
				}

				Session["ACL"] = userlist;

				// The message is chosen from the counts: 0 added with 2 failed gives
				// SelectedAlradyInList, 0 and 0 gives NoAccountsSelected, 2 and 1 gives
				// NotAllAdded, and 3 and 0 formats AllAdded with 3.
				if ((countsuccess == 0) & (countfailure > 0))
				{
					Session["messageTMP"] = StringsProvider1.GetString("/ACLUserLookup_ascx.SelectedAlradyInList");
				}
				else if ((countsuccess == 0) && (countfailure == 0))
				{
					Session["messageTMP"] = StringsProvider1.GetString("/ACLUserLookup_ascx.NoAccountsSelected");
				}
				else if ((countsuccess > 0) & (countfailure > 0))
				{
					Session["messageTMP"] = StringsProvider1.GetString("/ACLUserLookup_ascx.NotAllAdded");
				}
				else
				{
					Session["messageTMP"] = String.Format(StringsProvider1.GetString("/ACLUserLookup_ascx.AllAdded"), countsuccess);
				}
				// Emits a script that calls the client function returnToParent(true) when the
				// response renders.
				LtScript.Text = "<script>returnToParent(true);</script>";

			}
			catch (Exception ex)
			{
				MasterClass.LogDebug("Updating: " + ex);
			}

		}

		/// <summary>
		/// Copies the header checkbox state to every row checkbox. SelectedIndex is moved along the
		/// way, so the last row ends up selected.
		/// </summary>
		protected void cbSelectedHeader_CheckedChanged(object sender, EventArgs e)
		{
			var temp = ((CheckBox)sender).Checked;
			for (int i = 0; i < this.GvUserGroupList.Rows.Count; i++)
			{
				this.GvUserGroupList.SelectedIndex = i;
				((CheckBox)(GvUserGroupList.Rows[i].FindControl("cbSelected"))).Checked = temp;
			}
		}
	}
}
