/*
 * Lets an administrator edit the list of local user addresses kept in a shared settings object.
 * InitPage fills the list box from the settings and, on the first request, seeds a hidden field
 * with the same entries, each followed by ';'. Page_Load registers browser script that adds or
 * removes list box entries and keeps the hidden field in step. SavePage rebuilds the settings list
 * only from the hidden field, so browser-side changes reach the server only through that field.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Configuration;
using MailEssentials.StringsProvider;

namespace SelraNix.Configuration {
    public class UserManager : TabPage {

        protected System.Web.UI.WebControls.Label PrefixContainer;
        protected System.Web.UI.WebControls.Literal LBL_Title;
        protected System.Web.UI.WebControls.Literal LtuEmail;
        protected System.Web.UI.WebControls.TextBox TXB_AddUser;
        protected System.Web.UI.HtmlControls.HtmlInputButton BtnAddUser;
        /// <summary>
        /// On the server this list is refilled from the settings in InitPage, and SavePage never
        /// reads its items; the hidden field carries the changes back.
        /// </summary>
        protected System.Web.UI.WebControls.ListBox LB_Users;
        protected System.Web.UI.HtmlControls.HtmlInputButton BtnRemoveUser;
        protected System.Web.UI.WebControls.Label SuffixContainer;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput4;
        protected MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;

        //
        //  Page           Load
        //
        protected void Page_Load(object sender, System.EventArgs e) {
            // The tab's title is looked up through StringsProvider1 and shown with its icon in the
            // header above the tab's content.
            PrefixContainer.Text = MasterClass.getTopContainerHeader(this.Page, StringsProvider1.GetString("/UserManager_ascx.Tab"),
                "~/Img/configure_users.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            string val = "<script type=\"text/javascript\">\r\n" + 
"function addUser()\r\n" + 
"{\r\n" + 
"\tvar userstring = document.getElementById(\"" + TXB_AddUser.ClientID + "\");\r\n" + 
"\tif (userstring.value != \"\")\r\n" + 
"\t{\r\n" + 
"\t\tif (checkEmail(userstring.value)==true)\r\n" + 
"\t\t{\r\n" + 
"\t\t\tif (checkIfUserExists(userstring.value)==true)\r\n" + 
"\t\t\t{\r\n" + 
"\t\t\t\tif (checkEmail(userstring.value)==true)\r\n" + 
"\t\t\t\t{\r\n" + 
"\t\t\t\t\tvar usr = document.createElement(\"OPTION\");\r\n" + 
"\t\t\t\t\tusr.text=userstring.value;\r\n" + 
"\t\t\t\t\tusr.value=userstring.value;\r\n" + 
"\t\t\t\t\tvar userslist = document.getElementById(\"" + LB_Users.ClientID + "\");\r\n" + 
"\t\t\t\t\tuserslist.options.add(usr);\r\n" + 
"\t\t\t\t\tvar hiddenInputfield = document.getElementById(\"" + hiddenInput4.ClientID + "\");\r\n" + 
"\t\t\t\t\thiddenInputfield.value=hiddenInputfield.value+userstring.value+\";\";\r\n" + 
"\t\t\t\t\tuserstring.value=\"\";\r\n" + 
"\t\t\t\t}\r\n" + 
"\t\t\t}\r\n" + 
"\t\t}\r\n" + 
"\t\telse\r\n" + 
"\t\t{\r\n" + 
"\t\t\talert(\"" + StringsProvider1.GetString("/QuarDirHarvesting_ascx.jsEnterValidEmail") +"\");\r\n" + 
"\t\t}\r\n" + 
"\t\t//alert (hiddenInputfield.value);\r\n" + 
"\t}\r\n" + 
"}\r\n" + 
"\r\n" + 
"\r\n" + 
"function removeUser()\r\n" + 
"{\r\n" + 
"\tvar userlist = document.getElementById(\"" + LB_Users.ClientID + "\");\r\n" + 
"\tif (userlist.selectedIndex>-1)\r\n" + 
"\t{\r\n" + 
"\t\tuserlist.remove(userlist.selectedIndex);\r\n" + 
"\t\tupdateUMHiddenInput();\r\n" + 
"\t}\r\n" + 
"}\r\n" + 
"function checkIfUserExists(user)\r\n" + 
"{\r\n" + 
"\tvar listboxusers = document.getElementById(\"" + LB_Users.ClientID + "\");\r\n" + 
"\tfor (i=0; i<listboxusers.options.length; i++)\r\n" + 
"\t{\r\n" + 
"\t\tif (listboxusers.options[i].value.toLowerCase()==user.toLowerCase())\r\n" + 
"\t\t{\r\n" + 
"\t\t\talert(\"You cannot add the same entry more than once.\");\r\n" + 
"\t\t\treturn false;\r\n" + 
"\t\t}\r\n" + 
"\t}\r\n" + 
"\treturn true;\r\n" + 
"}\r\n" + 
"function updateUMHiddenInput()\r\n" + 
"{\r\n" + 
"\tvar hiddenInputfield = document.getElementById(\"" + hiddenInput4.ClientID + "\");\r\n" + 
"\tvar users = document.getElementById(\"" + LB_Users.ClientID + "\");\r\n" + 
"\thiddenInputfield.value=\"\";\r\n" + 
"\tfor (i=0;i<users.options.length;i++)\r\n" + 
"\t{\r\n" + 
"\t\thiddenInputfield.value=hiddenInputfield.value+users.options[i].value+\";\";\r\n" + 
"\t}\r\n" + 
"\t//alert (hiddenInputfield.value);\r\n" + 
"}\r\n" + 
"</script>";
            // The script is registered under this control's type and the key "um", so a repeat
            // registration with the same pair is ignored and the block is emitted once.
            this.Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "um", val);
        }

        //
        //  tab Initpage
        //
        public override void InitPage(string tabId, object obj, bool postback) {
            MasterClass.LogDebug("UserManager.ascx.ascx InitPage");
            // obj must be a SharedSettingsObj, or the cast throws InvalidCastException.
            MEC.Configuration.Base.SharedSettingsObj sharedSettings = (MEC.Configuration.Base.SharedSettingsObj)obj;
            // Clearing first keeps repeated calls from listing each user twice.
            LB_Users.Items.Clear();
            for (int i = 0; i < sharedSettings.LocalUsers.Count; i++) {
                LB_Users.Items.Add(sharedSettings.LocalUsers[i].ToString());
                // On a postback the hidden field keeps the value posted from the browser, so edits
                // made there are not overwritten by the stored list.
                if (!postback)
                    hiddenInput4.Value = hiddenInput4.Value + sharedSettings.LocalUsers[i].ToString() + ";";
            }
        }

        //
        // Validatepage - Client side check only
        //
        public override bool ValidatePage() {
            // Always passes, because the address and duplicate checks run only in the browser
            // script.
            return true;
        }

        //
        //  SavePage - Save the form to the corresponding object
        //
        public override object SavePage(object obj) {
            MasterClass.LogDebug("UserManager.ascx SavePage");
            MEC.Configuration.Base.SharedSettingsObj sharedSettings = (MEC.Configuration.Base.SharedSettingsObj)obj;
            // The stored list is replaced wholesale by the hidden field's contents.
            sharedSettings.LocalUsers.Clear();
            // Because every entry ends in ';', Split leaves an empty last element; "a@x;b@x;"
            // gives ["a@x","b@x",""], so the loop stops at Length - 1 and adds two users. An empty
            // field gives [""], and no users are added.
            string [] list = hiddenInput4.Value.Split(';');
            for (int i = 0; i < list.Length - 1; i++)
                sharedSettings.LocalUsers.Add(list[i]);
            // The same object is returned after being changed in place.
            return obj;
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e) {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            // The strings provider is set up before the base initialization runs.
            base.OnInit(e);
        }
        
        /// <summary>
        ///		Required method for Designer support - do not modify
        ///		the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {    
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        
        }
        #endregion
    }
}
