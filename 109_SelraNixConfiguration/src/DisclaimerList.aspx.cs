/*
 * Serves the page that lists disclaimer rules in priority order, plus the static page methods its
 * client script calls to list, reorder, add, enable, disable and delete them. Page_Load publishes
 * localized position and type labels into static properties, and LoadList uses them to fill each
 * rule's PositionText and TypeText. The other methods build on LoadList or the remoting helper,
 * and all except AddDisclaimer return a list so the client can redraw. MoveUp and MoveDown take
 * 1-based positions in the list as loaded. Errors inside each try are logged and swallowed rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using MailEssentials.StringsProvider;
using MEC.Configuration.Base;
using Telerik.Web.UI;

namespace SelraNix.Configuration
{
    public class DisclaimerList : Page
    {
        protected Label expiry_label;
        protected Label lblError;
        protected RadTabStrip RadTabStrip1;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView PageView1;
        protected DisclaimerListGeneral pv1;
        protected MEStringsProvider StringsProvider1;

		#region Property
        /// <summary>
        /// These four are static, so one copy is shared by every request and session. Each
        /// Page_Load overwrites them with its own culture's strings, and they remain null until a
        /// page load has happened in the application.
        /// </summary>
        public static string PositionBottomText { get; set; }
        public static string PositionTopText { get; set; }
        public static string PositionTypeDomain { get; set; }
        public static string PositionTypeUserGroup { get; set; }
		#endregion
		
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            InitializeComponent();
        }

        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((ISupportInitialize)StringsProvider1).BeginInit();
            ((ISupportInitialize)StringsProvider1).EndInit();
        }
        #endregion

		/// <summary>
		/// DisclaimerList page load action.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
            string expiryNotification = "";
            MasterClass.GetPageLicenseInfo(ref expiryNotification, FeatureType.Any, StringsProvider1);
            if (expiryNotification.Length > 0)
            {
                expiry_label.Text = expiryNotification;
                expiry_label.Visible = true;
            }

			PositionBottomText = StringsProvider1.GetString("/DisclaimerListGeneral_ascx.PositionBottom");
			PositionTopText = StringsProvider1.GetString("/DisclaimerListGeneral_ascx.PositionTop");
			PositionTypeDomain = StringsProvider1.GetString("/DisclaimerListGeneral_ascx.TypeDomain");
			PositionTypeUserGroup = StringsProvider1.GetString("/DisclaimerListGeneral_ascx.TypeUserGroup");

			RadTabStrip1.Tabs.FindTabByValue("DisclaimerList").Text = StringsProvider1.GetString("/DisclaimerList_aspx.DisclaimerListTab");
		}

		/// <summary>
		/// Loads disclaimer list.
		/// </summary>
		/// <returns></returns>
		[System.Web.Services.WebMethod]
        public static List<DisclaimerObj> LoadList()
        {
            try
            {
                List<DisclaimerObj> disclaimers = MasterClass.GetRemotingHelperInstance().GetDisclaimerList();
				foreach (var disclaimer in disclaimers)
				{
					// A position or type outside the listed cases leaves the matching text
					// property as the service returned it.
					switch (disclaimer.Position)
					{
						case DisclaimerPosition.Top:
							disclaimer.PositionText = PositionTopText;
							break;
						case DisclaimerPosition.Bottom:
							disclaimer.PositionText = PositionBottomText;
							break;
					}

					switch (disclaimer.Type)
					{
						case DisclaimerType.UserGroup:
							disclaimer.TypeText = PositionTypeUserGroup;
							break;
						case DisclaimerType.Domain:
							disclaimer.TypeText = PositionTypeDomain;
							break;
					}
				}
                return disclaimers;
            }
            catch (Exception ex)
            {
                MasterClass.LogError("LoadList - " + ex);
            }
            // Reached only after an exception, in which case the caller receives null.
            return null;
        }

		/// <summary>
		/// Moves disclaimer rule upwards.
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		[System.Web.Services.WebMethod]
        public static List<DisclaimerObj> MoveUp(int pos)
        {
            // LoadList runs outside the try. If it returned null, the indexing below throws inside
            // the try, the error is logged, and null is returned.
            List<DisclaimerObj> disclaimers = LoadList();
            try
            {
                // Because pos is 1-based, the first rule cannot move up. Example: pos 3 works on
                // indexes 2 and 1; the moving rule's Priority drops by one and its neighbour's
                // rises by one, then the rule is removed at index 2 and reinserted at index 1. A
                // pos below 1 or above the count throws, is logged, and the list comes back
                // unsaved.
                if (pos != 1)
                {
                    DisclaimerObj disclaimer1 = disclaimers[pos - 1];
                    DisclaimerObj disclaimer2 = disclaimers[pos - 2];
                    disclaimer1.Priority--;
                    disclaimer2.Priority++;
                    disclaimers.RemoveAt(pos - 1);
                    disclaimers.Insert(pos - 2, disclaimer1);

                    // The list is saved only when a swap actually happened.
                    MasterClass.GetRemotingHelperInstance().SetDisclaimerList(disclaimers);
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("MoveUp - " + ex);
            }
            return disclaimers;
        }

		/// <summary>
		/// Moves disclaimer rule downwards.
		/// </summary>
		/// <param name="pos"></param>
		/// <returns></returns>
		[System.Web.Services.WebMethod]
        public static List<DisclaimerObj> MoveDown(int pos)
        {
            List<DisclaimerObj> rules = LoadList();
            try
            {
                // The last rule cannot move down. Example with 4 rules and pos 2: indexes 1 and 2
                // trade one unit of Priority, and the rule at index 1 is removed, leaving 3.
                // Reinserting it at index 2 places it after its former neighbour.
                if (pos != rules.Count)
                {
                    DisclaimerObj rule1 = rules[pos - 1];
                    DisclaimerObj rule2 = rules[pos];
                    rule1.Priority++;
                    rule2.Priority--;
                    rules.RemoveAt(pos - 1);
                    rules.Insert(pos, rule1);
                    MasterClass.GetRemotingHelperInstance().SetDisclaimerList(rules);
                }
            }
            catch (Exception ex)
            {
                MasterClass.LogError("MoveDown - " + ex);
            }

            return rules;
        }

		/// <summary>
		/// Adds one new disclaimer rule.
		/// </summary>
		/// <returns></returns>
		[System.Web.Services.WebMethod]
        public static int AddDisclaimer()
        {
            DisclaimerObj disclaimer = new DisclaimerObj();
            try
            {
                disclaimer.HTML = string.Empty;
                disclaimer.HTMLEncoding = DisclaimerEncoding.utf8;
                disclaimer.IsEnabled = false;
                disclaimer.Name = "New Disclaimer";
                disclaimer.Position = DisclaimerPosition.Bottom;
                // A priority one past the current count puts the new rule at the bottom: with 3
                // rules it gets 4. This rule starts disabled and, unlike the editor's "new" path,
                // gets the fixed name "New Disclaimer".
                disclaimer.Priority = LoadList().Count + 1;
                disclaimer.Text = string.Empty;
                disclaimer.TextEncoding = DisclaimerEncoding.utf8;
                disclaimer.Type = DisclaimerType.Domain;
                disclaimer.UserOrGroupOrDomain = string.Empty;

                // Passing true asks SetDisclaimerInfo to insert, and the id it returns is what
                // this method returns.
                disclaimer.Id = MasterClass.GetRemotingHelperInstance().SetDisclaimerInfo(disclaimer, true);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Error: " + ex);
            }
            return disclaimer.Id;
        }
		
		/// <summary>
		/// Enables disclaimer rule.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		[System.Web.Services.WebMethod]
        public static List<DisclaimerObj> EnableDisclaimer(int id)
        {
            // The lookup sits outside the try, so its failure reaches the caller. A failing save
            // is only logged, and the refreshed list is still returned.
            var disclaimer = MasterClass.GetRemotingHelperInstance().GetDisclaimerInfo(id);
            try
            {
                disclaimer.IsEnabled = true;
                MasterClass.GetRemotingHelperInstance().SetDisclaimerInfo(disclaimer, false);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Error: " + ex);
            }
            return LoadList();
        }
		
		/// <summary>
		/// Disables disclaimer rule.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		[System.Web.Services.WebMethod]
        public static List<DisclaimerObj> DisableDisclaimer(int id)
        {
            // Same flow as EnableDisclaimer: a lookup failure propagates, while a save failure is
            // logged.
            var disclaimer = MasterClass.GetRemotingHelperInstance().GetDisclaimerInfo(id);
            try
            {
                disclaimer.IsEnabled = false;
                MasterClass.GetRemotingHelperInstance().SetDisclaimerInfo(disclaimer, false);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Error: " + ex);
            }
            return LoadList();
        }
		
		/// <summary>
		/// Deletes disclaimer rule.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		[System.Web.Services.WebMethod]
        public static List<DisclaimerObj> DeleteDisclaimer(int id)
        {
            // The list comes straight from the service, without the display texts LoadList adds.
            List<DisclaimerObj> disclaimers = MasterClass.GetRemotingHelperInstance().GetDisclaimerList();
            try
            {
                // First throws when no rule has this id. That error is logged, nothing is saved,
                // and the unchanged list is returned.
                var disclaimerUpdateEnum = disclaimers.Where(disclaimer => disclaimer.Id == id);
                disclaimers.Remove(disclaimerUpdateEnum.First());
                MasterClass.GetRemotingHelperInstance().SetDisclaimerList(disclaimers);
            }
            catch (Exception ex)
            {
                MasterClass.LogError("Error: " + ex);
            }
            return LoadList();
        }
    }
}
