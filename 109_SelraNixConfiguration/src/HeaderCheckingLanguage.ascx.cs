namespace SelraNix.Configuration
{
    using System;
    using System.Runtime.InteropServices;
    using System.Web.UI.WebControls;
    using MEC.Configuration.Base;
    using MailEssentials.Configuration;
    using MailEssentials.StringsProvider;
    using MEC.Configuration;
    using MEC.ConfigurationServices;
    using System.ComponentModel;

    public class HeaderCheckingLanguage : TabPage
    {
        public const int LGRPID_INSTALLED = 0x01;   // installed language groups
        public const int LGRPID_SUPPORTED = 0x02;   // supported language groups

        public const int LOCALE_SLANGUAGE = 0x02;   // localized name of language
        public const int LOCALE_SCOUNTRY = 0x06;   // localized name of country
        public const int LOCALE_SISO639LANGNAME = 0x59;   // ISO abbreviated language name
        public const int LOCALE_SISO3166CTRYNAME = 0x5A;   // ISO abbreviated country name

        protected Label PrefixContainer;
        protected Label lblLanguagesHeader;
        protected CheckBox chkBlockLanguages;
        protected RadioButton rdbBlockList;
        protected RadioButton rdbBlockAllExceptList;
        protected Label lblLanguagesTitle;
        protected CheckBoxList cblLanguages;
        protected Label SuffixContainer;
        protected MEStringsProvider StringsProvider1;
        protected void Page_Load(object sender, System.EventArgs e)
        {
            PrefixContainer.Text = MasterClass.getTopContainerHeader(Page, StringsProvider1.GetString("/HeaderCheckingLanguage_ascx._ctl0:Header"), "~/Img/language_detection.gif");
            SuffixContainer.Text = MasterClass.getLowContainerHeader();
            
            // registering script callbacks
            string strScript =
			
             @"<script language=""javascript"" type=""text/javascript"">
function setLanguageEnabled()
{
	var blocklanguageschk = document.getElementById(""" + chkBlockLanguages.ClientID + @""");
	var blocklistrb = document.getElementById(""" + rdbBlockList.ClientID + @""");
   var blockallexceptlistrb = document.getElementById(""" + rdbBlockAllExceptList.ClientID + @""");
   var languagescbl = document.getElementById(""" + cblLanguages.ClientID + @""");
   EnableDisableControl(blocklistrb, blocklanguageschk.checked); 
   EnableDisableControl(blockallexceptlistrb, blocklanguageschk.checked); 
   EnableDisableChildren(languagescbl, blocklanguageschk.checked); 
}
function isAnyLanguageChecked()
{
	 var blocklanguageschk = document.getElementById(""" + chkBlockLanguages.ClientID + @""");
    if (!blocklanguageschk.checked)return true; 
    var isLoop = true;
    var i = 0;
    while (isLoop)
    {
        var chkLanguage = document.getElementById('" + cblLanguages.ClientID + @"_' +i);
        if (chkLanguage == undefined)
            isLoop = false;
        else
        {
            if (chkLanguage.checked)
            {
                isLoop = false;
                return true;
            }
            i++;
        }
    }
    alert('" + System.Web.HttpUtility.JavaScriptStringEncode(StringsProvider1.GetString("/HeaderCheckingLanguage_ascx.ChooseLanguageMessage")) + @"');   
    return false;
}
</script>";

            Page.ClientScript.RegisterClientScriptBlock(GetType(), "cc3", strScript);
        }
        
        /// <summary>
        /// Delegate type.
        /// </summary>
        public delegate bool EnumLanguageGroupsProc(
         int LanguageGroup,
         string lpLanguageGroupString,
         string lpLanguageGroupNameString,
         int dwFlags,
         IntPtr lParam
);

        // The EnumSystemLanguageGroups function lists all the installed language groups in a system. 
        // This function does not list the locales that are installed in a language group or
        // language groups that are installed but that do not have any locales installed.
        [DllImport("kernel32.dll", EntryPoint = "EnumSystemLanguageGroups")]
        private static extern bool EnumSystemLanguageGroups(
         EnumLanguageGroupsProc pLangGroupEnumProc,
         uint dwFlags,
         IntPtr lParam
         );
        /// <summary>
        /// The method is called when every tab is initialized.It should be used to bind settings to the controls on the tab
        /// </summary>
        /// <param name="tabId">The id of the tab. It might be useful when different tabs use the same control</param>
        /// <param name="obj">The configuration object supplied by RootConfiguration</param>
        /// <param name="postback">Indicates whether it is the first time the settings are dispalyed, or it is a postback</param>
        public override void InitPage(string tabId, object obj, bool postback)
        {

            //get all supported languages
            cblLanguages.Items.Clear();
            EnumLanguageGroupsProc proc = new EnumLanguageGroupsProc(EnumLanguageGroupsProcHandler);
            EnumSystemLanguageGroups(proc, LGRPID_SUPPORTED, IntPtr.Zero);
            String[] Arr = new String[cblLanguages.Items.Count];
            for (int i=0;i<cblLanguages.Items.Count;i++)
            {
                Arr[i] = cblLanguages.Items[i].Text+"|"+ cblLanguages.Items[i].Value;
            }
            Array.Sort(Arr);
            cblLanguages.Items.Clear();
            foreach (string s in Arr)
            {
                string strText = s.Split('|')[0];
                string strValue = s.Split('|')[1];
                cblLanguages.Items.Add(new ListItem(strText, strValue));
            }
            //now load values from the configuration
            HeaderCheckingObj config = (HeaderCheckingObj)obj;
            chkBlockLanguages.Checked = config.IsBlockMailThatUseLanguage;
            switch (config.LanguageListBlockingType)
            {
                case LanguageListBlockingType.BlockSelectedLanguage:
                    rdbBlockList.Checked = true;
                    break;
                case LanguageListBlockingType.AllowSelectedLanguage:
                    rdbBlockAllExceptList.Checked = true;
                    break;
            }

            //select the languages stored in the configuration object
            foreach (HeaderCheckingLangauage hcl in config.Languages)
            {
                foreach (ListItem li in cblLanguages.Items)
                {
                    if (li.Value == hcl.GroupId.ToString())
                    {
                        li.Selected = true;
                    }
                }
            }

        }

        /// <summary>
        /// The method is called when the user clicks Save button. This is the place to get setting values from the controls and to save them into the config object 
        /// </summary>
        /// <param name="obj">The curent config object. Values should be saved in this object</param>
        /// <returns>Data to be saved (usually obj)</returns>
        public override object SavePage(object obj)
        {
            HeaderCheckingObj config = (HeaderCheckingObj)obj;
            config.IsBlockMailThatUseLanguage = chkBlockLanguages.Checked;
            if (rdbBlockList.Checked)
            {
                config.LanguageListBlockingType = LanguageListBlockingType.BlockSelectedLanguage;
            }
            else
            {
                config.LanguageListBlockingType = LanguageListBlockingType.AllowSelectedLanguage;
            }
            config.Languages.Clear();
            foreach (ListItem li in cblLanguages.Items)
            {
                if (li.Selected)
                {
                    config.Languages.Add(new HeaderCheckingLangauage(0, int.Parse(li.Value)));
                }
            }
            return config;
        }
      
        private bool EnumLanguageGroupsProcHandler(
        int LanguageGroup,
        string lpLanguageGroupString,
        string lpLanguageGroupNameString,
        int dwFlags,
        IntPtr lParam
        )
        {
            cblLanguages.Items.Add(new ListItem(StringsProvider1.GetString("/HeaderCheckingLanguage_ascx._ctl0:Language" + LanguageGroup), LanguageGroup.ToString()));
            return true;
        }

        #region Web Form Designer generated code
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
        }
        #endregion
    }
}
