/*
 * Localizes other controls on an ASP.NET page. The control keeps a list of settings, and each
 * setting names a target control by ControlID or by a colon-separated ControlID2 path. When the
 * page raises PreRenderComplete, the control finds each target, builds a string ID from the page's
 * base path and the setting, and looks the text up through the wrapped LANDETRO StringsProvider.
 * It then replaces product and company placeholders with names read from the registry and writes
 * the text into the first suitable property of each matched control. The settings survive
 * postbacks through view state, saved either whole or as a delta of changed entries, and
 * design-time extender properties read and write the same settings.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing.Design;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANDETRO.Common.Web.Localization;
using System.Collections;
using System.Text;
using System.IO;

namespace MailEssentials.StringsProvider
{
    /// <summary>
    /// ParseChildren(true, "Settings") together with the InnerDefaultProperty on Settings makes
    /// each inner markup element become an item of the Settings collection. The two ProvideProperty
    /// entries expose IsLocalized and CustomStringID to the designer through the GetIsLocalized,
    /// GetCustomStringID and SetCustomStringID methods.
    /// </summary>
    [
    PersistChildren(false),
    ProvideProperty("IsLocalized", typeof(Control)),
    Designer(typeof(StringsProviderDesigner)),
    ProvideProperty("CustomStringID", typeof(Control)),
    ParseChildren(true, "Settings"),
    DefaultProperty("Settings")
    ]
    public class MEStringsProvider : Control, IExtenderProvider, System.ComponentModel.ISupportInitialize
    {
        /// <summary>
        /// Trace category that every Trace.WriteLine call in this control uses, so its trace output
        /// can be filtered as a group.
        /// </summary>
        const string strCat = "MEStringsProvider";
       /// <summary>
       /// Backing field for Settings, which creates it lazily. Page_PreRenderComplete reads this
       /// field directly, so a null value there means no setting was ever added or loaded.
       /// </summary>
       private StringsProviderSettingCollection settings;
        /// <summary>
        /// Wrapped lookup engine. Source, ResourceFileName, BeginInit/EndInit and every GetString
        /// lookup go through this instance.
        /// </summary>
        private LANDETRO.Common.Web.Localization.StringsProvider stringsProvider = new LANDETRO.Common.Web.Localization.StringsProvider();

        /// <summary>
        /// Name caches used for placeholder substitution. Each stays null until its getter reads it
        /// from the registry, then it is reused for the life of this control instance.
        /// </summary>
        private string shortProductName;
        private string longProductName;
        
        private string shortCompanyName;
        private string longCompanyName;
        

        [
        DefaultValue(""),
        Description("Localization strings base")
        ]
        public string Source
        {
            // Passes through to the wrapped provider, tracing the value each time it is read.
            get
            {
                System.Diagnostics.Trace.WriteLine("Getting source:" + stringsProvider.Source, strCat);
               
                return stringsProvider.Source;
            }
            set
            {
                // Setting the value only forwards it to the wrapped provider. No lookup is
                // repeated here, so the new source affects later GetString calls only.
                System.Diagnostics.Trace.WriteLine("Source is being set to:" + value, strCat);
             
                stringsProvider.Source = value;

            }
        }
        /// <summary>
        /// Depth-first search that collects matches into controls. At each level it first asks
        /// ctrlParent.FindControl. On a hit, it adds that control and does not descend further in
        /// that branch. On a miss, it recurses into every child, so matches in several sibling
        /// subtrees can all be collected. A null parent adds nothing.
        /// </summary>
        void FindChildControl(Control ctrlParent, String strChildID, ref ArrayList controls)
        {
            if (ctrlParent == null)
                return;

            // now search children
            Control c = ctrlParent.FindControl(strChildID);
            if (c == null)
            {
                foreach (Control childControl in ctrlParent.Controls)
                {
                    FindChildControl(childControl, strChildID, ref controls);
                }
            }
            else
                controls.Add(c);
        }
        /// <summary>
        /// Builds the path prefix of string IDs from the page's location and the type name of its
        /// container. For example, with UrlLessResources unset, ApplicationPath "/App",
        /// TemplateSourceDirectory "/App/Admin" and a root type "ASP.admin_users_aspx", strFile
        /// becomes "/admin", then "/admin/admin_users_aspx", and finally "/admin/users_aspx". With
        /// UrlLessResources "true", the same inputs give "/admin_users_aspx", then "/users_aspx".
        /// </summary>
        string GetBaseFile()
        {
            string strFile = "";
            if (System.Configuration.ConfigurationManager.AppSettings["UrlLessResources"] != "true")
            {
                string ap = HttpContext.Current.Request.ApplicationPath.ToLower();
                string ts = TemplateSourceDirectory.ToLower();
                // Directory and application path are both lowered before the comparison, so the
                // prefix match is case-insensitive. The type name appended below keeps its own
                // case.
                if (ts.IndexOf(ap, 0) == 0)
                {
                    strFile += ts.Substring(ap.Length);
                }
            }
   
            Control root = this.NamingContainer;
            // Climbs out of ContentPlaceHolder naming containers, so the type name used comes from
            // the container above them rather than from a placeholder.
            while (root is System.Web.UI.WebControls.ContentPlaceHolder)
                root = root.BindingContainer;
            // Control.ToString returns the type's full name. Everything up to and including the
            // first '.' is dropped, so "ASP.admin_users_aspx" becomes "admin_users_aspx".
            strFile =  strFile + "/" + root.ToString().Remove(0,root.ToString().IndexOf('.')+1);
            // Environment.Version is the runtime version, so on any runtime of version 2 or later
            // this block runs.
            if (System.Environment.Version.Major >= 2)
            {
                // index is the last '/' in strFile. When it is 0 (no directory prefix was added),
                // nothing is removed.
                int index = strFile.LastIndexOf('/');
                if (index > 0)
                {
                    // 2.x version of .NET
                    strFile = strFile.Remove(index + 1, index);
                }
                if (System.Configuration.ConfigurationManager.AppSettings["UrlLessResources"] == "true")
                {
       
                    string ap = HttpContext.Current.Request.ApplicationPath.ToLower();
                    string ts = TemplateSourceDirectory.ToLower();
                    if (ts.IndexOf(ap, 0) == 0)
                    {
                        // Removes, right after the leading '/', as many characters as the
                        // directory part is long. With directory "/admin" (6 characters),
                        // "/admin_users_aspx" becomes "/users_aspx".
                        strFile = strFile.Remove(1, ts.Substring(ap.Length).Length);
                    }
                }
            }
            return strFile;
        }
        /// <summary>
        /// The caller's out flag is passed on as a ref argument, so the wrapped provider decides
        /// whether a fallback English string was returned. It is reset to false first, so it stays
        /// false when the lookup throws.
        /// </summary>
        public string GetString(string strStringID, out bool returnedEnglish)
        {
            returnedEnglish = false;
            try
            {
                String strString = stringsProvider.GetString(strStringID, ref returnedEnglish);

                // All four name getters are evaluated as Replace arguments on every successful
                // lookup. The first call therefore reads the registry even when the string has no
                // placeholder.
                strString = strString.Replace("[LongProductName]", GetLongProductName());
                strString = strString.Replace("[ShortProductName]", GetShortProductName());

                strString = strString.Replace("[LongCompanyName]", GetLongCompanyName());
                strString = strString.Replace("[ShortCompanyName]", GetShortCompanyName());

                return strString;
            }
            catch (Exception ex)
            {
                // Any exception, from the lookup or from reading the names (for example a missing
                // registry key or value), ends here. It is traced, and the caller gets
                // String.Empty instead of an exception.
                Trace.WriteLine("Error: GetString:" + ex, strCat);
                Trace.WriteLine("Error: Tried to retrieve - " + strStringID, strCat);
            }
            return String.Empty;

        }

        /// <summary>
        /// Same lookup and placeholder substitution as the overload above, without reporting
        /// whether English was used. Page_PreRenderComplete relies on this overload and treats an
        /// empty result as "not found".
        /// </summary>
        public string GetString(string strStringID)
        {
            try
            {
                String strString = stringsProvider.GetString(strStringID);

                strString = strString.Replace("[LongProductName]", GetLongProductName());
                strString = strString.Replace("[ShortProductName]", GetShortProductName());

                strString = strString.Replace("[LongCompanyName]", GetLongCompanyName());
                strString = strString.Replace("[ShortCompanyName]", GetShortCompanyName());

                return strString;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetString:" + ex, strCat);
                Trace.WriteLine("Error: Tried to retrieve - " + strStringID, strCat);
            }
            return String.Empty;

        }
        /// <summary>
        /// Lookup scoped to a control, passed to the wrapped provider. The failure trace also
        /// records the control, to tell which instance asked.
        /// </summary>
        public string GetString(Control control, string strStringID)
        {

            try
            {
                    String strString = stringsProvider.GetString(control, strStringID);
                    strString = strString.Replace("[LongProductName]", GetLongProductName());
                    strString = strString.Replace("[ShortProductName]", GetShortProductName());

                    strString = strString.Replace("[LongCompanyName]", GetLongCompanyName());
                    strString = strString.Replace("[ShortCompanyName]", GetShortCompanyName());

                    return strString;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error: GetString:" + ex, strCat);
                Trace.WriteLine("Error: Tried to retrieve - " + strStringID + ", control - " + control, strCat);
            }

            return String.Empty;
        }
        /// <summary>
        /// Lazily reads the short product name. registrykey_web.ini under the application's
        /// ~/settings folder names the suite key, and the value "Short" is read from its
        /// ProductName subkey. This needs HttpContext.Current, so it works only during a request.
        /// If the read throws, the cache stays null and the next call tries again.
        /// </summary>
        private string GetShortProductName()
        {
            if (shortProductName == null)
            {
                string strPath = HttpContext.Current.Server.MapPath("~/settings");
                string strFile = Path.Combine(strPath, "registrykey_web.ini");
                LANDETRORegistry landetro = new LANDETRORegistry(strFile);
                shortProductName = landetro.GetStringVal("StandardSchema\\CSEC\\ProductName\\", "Short");
            }
            return shortProductName;
        }
        /// <summary>
        /// Same lazy pattern as GetShortProductName, reading the "Long" value of the ProductName
        /// subkey.
        /// </summary>
        private string GetLongProductName()
        {
            if (longProductName == null)
            {
                string strPath = HttpContext.Current.Server.MapPath("~/settings");
                string strFile = Path.Combine(strPath, "registrykey_web.ini");
                LANDETRORegistry landetro = new LANDETRORegistry(strFile);
                longProductName = landetro.GetStringVal("StandardSchema\\CSEC\\ProductName\\", "Long");
            }
            return longProductName;
        }
        /// <summary>
        /// Same lazy pattern, reading the "Short" value of the CompanyName subkey.
        /// </summary>
        private string GetShortCompanyName()
        {
            if (shortCompanyName == null)
            {
                string strPath = HttpContext.Current.Server.MapPath("~/settings");
                string strFile = Path.Combine(strPath, "registrykey_web.ini");
                LANDETRORegistry landetro = new LANDETRORegistry(strFile);
                shortCompanyName = landetro.GetStringVal("StandardSchema\\CSEC\\CompanyName\\", "Short");
            }
            return shortCompanyName;
        }
        /// <summary>
        /// Same lazy pattern, reading the "Long" value of the CompanyName subkey.
        /// </summary>
        private string GetLongCompanyName()
        {
            if (longCompanyName == null)
            {
                string strPath = HttpContext.Current.Server.MapPath("~/settings");
                string strFile = Path.Combine(strPath, "registrykey_web.ini");
                LANDETRORegistry landetro = new LANDETRORegistry(strFile);
                longCompanyName = landetro.GetStringVal("StandardSchema\\CSEC\\CompanyName\\", "Long");
            }
            return longCompanyName;
        }

        #region IExtenderProvider Members

        /// <summary>
        /// Decides which objects get the IsLocalized and CustomStringID extender properties. Page,
        /// HtmlForm, other MEStringsProvider instances and anything that is not a Control get
        /// false; every other Control gets true.
        /// </summary>
        public bool CanExtend(object target)
        {
            if (target is System.Web.UI.Page)
                return false;
  
            if (target is System.Web.UI.HtmlControls.HtmlForm)
                return false;

            if (target is Control)
                if (!(target is MEStringsProvider))
				    return true;
            
            return false;

        }

        [
        Category("Localization"),
        DefaultValue(false)
        ]
        public bool GetIsLocalized(System.Web.UI.Control control)
        {
            // Returns true when a setting targets the control. The first loop matches the
            // control's UniqueID against ControlID. Only if none match does the second loop
            // compare the control's naming-container path from BuildNCString with ControlID2.
            string strNCString;

            foreach (StringsProviderSetting settings in Settings)
            {
                if (control.UniqueID == settings.ControlID)
                    return true;
            }

            foreach (StringsProviderSetting settings in Settings)
            {
                strNCString = BuildNCString(control); // create the control parent hierarchy path
                if (strNCString == settings.ControlID2)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Builds the ControlID2-style path: the control's own ID, prefixed by one segment per
        /// naming container up to (but not including) the Page. A container whose type name
        /// contains "Microsoft.VisualStudio" adds "*:". Any other container with a non-empty ID
        /// adds its type name (ToString), not its ID. Containers with empty IDs are climbed but add
        /// nothing. For example, "lblName" inside a container of type ASP.header_ascx gives
        /// "ASP.header_ascx:lblName".
        /// </summary>
        string BuildNCString(Control control)
        {
            StringBuilder str = new StringBuilder();
            str.Insert(0, control.ID);
            while ((control.NamingContainer != null) && !(control.NamingContainer is Page))
            {
                control = control.NamingContainer;
                if(control.GetType().ToString().Contains("Microsoft.VisualStudio"))
                    str.Insert(0, "*:");
                else if (!string.IsNullOrEmpty(control.ID))
                    str.Insert(0, control.ToString() + ":");
            }
            return str.ToString();
        }
        /// <summary>
        /// Matches only on ControlID, and the first matching setting wins. Controls matched only
        /// through ControlID2 report an empty custom ID.
        /// </summary>
        [
        Category("Localization"),
        DefaultValue( "" )
        ]
        public string GetCustomStringID(Control control)
        {
            foreach( StringsProviderSetting settings in Settings)
            {
                if ( control.UniqueID == settings.ControlID)
                    return settings.CustomStringID;
            }
            return string.Empty;
        }


        /// <summary>
        /// Updates the first setting whose ControlID equals the control's UniqueID, or appends a
        /// new one. A new setting gets only ControlID and CustomStringID, and its ControlID2 stays
        /// empty. Afterwards the designer is told, so the markup is rewritten.
        /// </summary>
        [
        Category("Localization")
        ]
        public void SetCustomStringID(Control control, string newValue)
        {
            StringsProviderSetting s = null;
            foreach (StringsProviderSetting settings in Settings)
            {
                if (settings.ControlID == control.UniqueID)
                {
                    s = settings;
                    break;
                }
            }
            if (s == null)
            {
                s = new StringsProviderSetting();
                s.ControlID = control.UniqueID;
                s.CustomStringID = newValue;
                Settings.Add(s);
            }
            else
            {
                s.CustomStringID = newValue;
            }
            //notify change to designer
            notifyDesignerOfChange();
        }
        #endregion

        #region IDesignerHost

        /// <summary>
        /// Does anything only at design time, when the control is sited in a designer.
        /// OnComponentChanged with null member and values marks the whole component as changed,
        /// which makes the designer re-serialize the Settings markup. Errors are shown in a message
        /// box instead of being thrown into the designer.
        /// </summary>
        private void notifyDesignerOfChange()
        {

            if (Site != null && Site.DesignMode)
            {
                try
                {
                    // Get a reference to the designer host. 
                    IDesignerHost host = Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (host != null)
                    {
                        // Get a reference to a service that can trigger the designer to re-serialize 
                        // and update the ASP.Net markup. 
                        IComponentChangeService changeService = host.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                        if (changeService != null)
                        {
                            changeService.OnComponentChanged(this, null, null, null);
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Problem notifying designer of change to DefaultButtons." + Environment.NewLine + ex.Message);
                }
            }
        }
        #endregion
        #region ISupportInitialize Members

        /// <summary>
        /// Initialization brackets are forwarded unchanged to the wrapped provider, which must see
        /// BeginInit before EndInit.
        /// </summary>
        public void BeginInit()
        {
            stringsProvider.BeginInit();
        }

        public void EndInit()
        {
            
            stringsProvider.EndInit();
        }

        #endregion

        #region Sub Controls

		/// <summary>
		/// Created on first access. If the control already tracks view state by then, the new
		/// collection starts tracking at once, so items added later are marked dirty and saved.
		/// </summary>
		[
		NotifyParentProperty(true),
		PersistenceMode(PersistenceMode.InnerDefaultProperty),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content)
		]
		public StringsProviderSettingCollection Settings 
		{
				get 
				{
					if (settings == null)
					{
                        settings = new StringsProviderSettingCollection();
						if (IsTrackingViewState)
						{
							((IStateManager) settings).TrackViewState();
						}
					}
					return settings;
				}
			}
		#endregion

		#region SubControl Settings

		/// <summary>
		/// Always invisible at runtime
		/// </summary>
		[Browsable( false )]
		public override bool Visible
		{
			// Only passes through to Control.Visible and adds no behavior beyond hiding the
			// property from the property grid.
			get
			{
				return base.Visible;
			}
			set
			{
				 base.Visible = value;
			}
		}

		#endregion

        #region ResourceFileName
        /// <summary>
        /// Forwarded to the wrapped provider, which owns the resource file name.
        /// NotifyParentProperty makes designer edits mark this control as changed.
        /// </summary>
        [
            NotifyParentProperty( true )
            ]
        public string ResourceFileName
        {
            get { return stringsProvider.ResourceFileName; }
            set { stringsProvider.ResourceFileName = value; }
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Localization is deferred to PreRenderComplete. That event fires after every control's
        /// PreRender, so controls created or data-bound late in the page cycle already exist when
        /// they are searched.
        /// </summary>
        override protected void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            Page.PreRenderComplete += new EventHandler(Page_PreRenderComplete);
        }

        /// <summary>
        /// For each setting: find the target controls (ControlID first, ControlID2 if that finds
        /// nothing), resolve the text, and write it into the controls. Settings that find no
        /// control are only traced and skipped.
        /// </summary>
        void Page_PreRenderComplete(object sender, EventArgs e)
        {
            Trace.WriteLine("Page_PreRenderComplete ",strCat);

            // Reads the field rather than Settings, so no empty collection is created when there
            // is nothing to localize.
            if (settings == null || settings.Count == 0)
                {
                    if (settings == null)
                        Trace.WriteLine("settings null", strCat);
                    else if (settings.Count == 0)
                        Trace.WriteLine("settings count 0", strCat);
                    return;
                }

                foreach (StringsProviderSetting setting in Settings)
                {
        
                    #region Try ControlID First
                    // find the control - start looking from immediate parent control
                    ArrayList controls = new ArrayList();
                    
                    // use delimiter to separate control heirarchy
                    String[] arrControlID = setting.ControlID.Split(':');
                    // For a colon-separated ControlID, only the first and last segments are used.
                    // With "pnlMain:grid:lblTotal", pnlMain is looked up in this control's naming
                    // container and lblTotal is searched below it. If nothing is found, the whole
                    // naming container is searched instead.
                    if (arrControlID.Length > 1)
                    {
                        Control parent = NamingContainer.FindControl(arrControlID[0]);
                        FindChildControl(parent, arrControlID[arrControlID.Length - 1], ref controls);
                        if (controls.Count == 0)
                        {
                            parent = NamingContainer;
                            FindChildControl(parent, arrControlID[arrControlID.Length - 1], ref controls);
                        }
                    }
                    else
                    {
                        // A plain ControlID is resolved only by direct FindControl in this
                        // control's naming container, without a recursive search.
                        Control c = NamingContainer.FindControl(setting.ControlID);
                        if (c != null)
                            controls.Add(c);
                    }
                    #endregion
                    #region If unsuccessful - Try ControlID2
                    // ControlID2 fallback. A first segment of "*" (as written by BuildNCString)
                    // starts the search at this control's naming container. Any other first
                    // segment is looked up there as the parent. As above, only the last segment is
                    // searched for, with a retry from the whole naming container.
                    if (controls.Count == 0)
                    {
                        char[] chars = new char[1];
                        chars[0] = ':';

                        String[] arrControlID2 = setting.ControlID2.Split(chars);
                        if (arrControlID2.Length >= 1 )
                        {
                            Control parent;
                            if (arrControlID2[0] != "*")
                                parent = NamingContainer.FindControl(arrControlID2[0]);
                            else
                                parent = NamingContainer;
                            FindChildControl(parent, (arrControlID2[arrControlID2.Length - 1]), ref controls);
                            if (controls.Count == 0)
                            {
                                parent = NamingContainer;
                                FindChildControl(parent, (arrControlID2[arrControlID2.Length - 1]), ref controls);
                            }
                        }
                    } 
                    #endregion
                    Trace.WriteLine("Prerender ", strCat);
                    Trace.WriteLine("controls.Count :" + controls.Count,strCat);
                    if (controls.Count > 0)
                    {
                        // With strFile "/admin/users_aspx" and ControlID "lblName", the first ID
                        // tried is "/admin/users_aspx.lblName". A non-empty CustomStringID
                        // replaces it entirely.
                        string strFile = GetBaseFile();

                        Trace.WriteLine("strFile:" + strFile, strCat);

                        String strStringID = strFile + "." + setting.ControlID; ;
                        Trace.WriteLine("strStringID 0:" + strStringID, strCat);

                        if (setting.CustomStringID != string.Empty)
                        {
                            strStringID = setting.CustomStringID;
                        }
                        Trace.WriteLine("strStringID 1:" + strStringID, strCat);
                        String strDefault = GetString(strStringID);
                        Trace.WriteLine("strDefault 0:" + strDefault, strCat);
                        // GetString returns empty both for a missing string and for a failure, so
                        // either case triggers the second try, which uses strFile + "." +
                        // ControlID2.
                        if (string.IsNullOrEmpty(strDefault))
                        {
                            String strStringID2 = strFile + "." + setting.ControlID2; ;
                            Trace.WriteLine("strStringID2:" + strStringID2, strCat);
                        
                            strDefault = GetString(strStringID2);
                            Trace.WriteLine("strDefault 0:" + strDefault, strCat);
                            // When both lookups come back empty, the error is traced and the
                            // matched controls are still assigned the empty string below.
                            if (string.IsNullOrEmpty(strDefault))
                            {
                                Trace.WriteLine("Error: String not found for control: " + strStringID + ", Source=" + stringsProvider.Source, strCat);
                                strDefault = "";
                            }
                        }

                        // Properties are found by reflection, so any control type works. Only the
                        // first existing property in the order Text, Title, Value, Alt, ToolTip is
                        // set. Controls with none of these are left unchanged.
                        foreach (Control control in controls)
                        {
                            PropertyInfo prop = control.GetType().GetProperty("Text");
                            PropertyInfo prop2 = control.GetType().GetProperty("Title");
                            //Hyperlink
                            PropertyInfo prop3 = control.GetType().GetProperty("Value");
                            PropertyInfo prop4 = control.GetType().GetProperty("Alt"); //Alternate Text
                            PropertyInfo prop5 = control.GetType().GetProperty("ToolTip");

                            if (prop != null)
                            {
                                prop.SetValue(control, strDefault, null);
                            }
                            //ToolTip, Hyperlink, Image
                            else if (prop2 != null)
                            {
                                prop2.SetValue(control, strDefault, null);
                            }
                            //ListItem
                            else if (prop3 != null)
                            {
                                prop3.SetValue(control, strDefault, null);
                            }
                            //Image, LinkButton
                            else if (prop4 != null)
                            {
                                prop4.SetValue(control, strDefault, null);
                            }
                            else if (prop5 != null)
                            {
                                prop5.SetValue(control, strDefault, null);
                            }
                        }
                        // Skips the "not found" trace below, which is reached only when no target
                        // control was matched.
                        continue;
                    }
                    Trace.WriteLine("Info: Control not found or parent control not yet rendered. ControlID:" + setting.ControlID, strCat);
                }
        }
        #endregion
        #region MyRegion
        
        /// <summary>
        /// Expects the saved state to be a two-element array: base control state in slot 0,
        /// Settings state in slot 1. Any other length throws. Settings state goes through the
        /// Settings property, which creates the collection if needed.
        /// </summary>
        protected override void LoadViewState( object savedState )
        {
            object baseState = null;
            object[] values = null;
            if( savedState != null )
            {
                values = ( object[] ) savedState;
                if( values.Length != 2 )
                {
                    throw new ArgumentException( "Invalid view state" );
                }
                baseState = values[ 0 ];
            }
            base.LoadViewState( baseState );
            if( (values != null) && (values[ 1 ] != null) )
            {
                ((IStateManager)this.Settings).LoadViewState(values[1]);
            }
        }
        

        #endregion
    }
    #region StringsProviderSettingCollection

    /// <summary>
    /// Typed list of settings that also manages their view state. While tracking, additions are
    /// recorded per item. Clear, Insert, RemoveAt or a full-state load set _saveAll, after which
    /// the whole list is saved rather than an index-based delta.
    /// </summary>
    [Editor(typeof(CollectionEditor), typeof(UITypeEditor))]
    public class StringsProviderSettingCollection : System.Collections.IList, System.Web.UI.IStateManager
    {
        private ArrayList settings;
        /// <summary>
        /// Set by TrackViewState. Until then, changes are treated as initial (markup) state and are
        /// not marked dirty.
        /// </summary>
        private bool _isTrackingViewState;
        /// <summary>
        /// Once true, it stays true for this instance, so every later SaveViewState writes the full
        /// list.
        /// </summary>
        private bool _saveAll;

        internal StringsProviderSettingCollection()
        {
            settings = new ArrayList();
        }

        // Properties
        public StringsProviderSetting this[int index]
        {
            get
            {
                return (StringsProviderSetting)settings[index];
            }
        }
        /// <summary>
        /// The non-generic setter casts the value, so storing anything other than a
        /// StringsProviderSetting throws InvalidCastException.
        /// </summary>
        object System.Collections.IList.this[int index]
        {
            get
            {
                return settings[index];
            }
            set
            {
                settings[index] = (StringsProviderSetting)value;
            }
        }

        // Methods
        public int Add(StringsProviderSetting item)
        {
            // Rejects null. When tracking, the new item starts tracking and is marked dirty, so
            // values it already holds appear in the next delta save. It returns the new item's
            // index.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            settings.Add(item);
            if (_isTrackingViewState)
            {
                ((IStateManager)item).TrackViewState();
                item.SetDirty();
            }
            return (settings.Count - 1);
        }

        public void Clear()
        {
            // After clearing while tracking, a delta could not express the removals, so the next
            // save writes the full list.
            settings.Clear();
            if (_isTrackingViewState)
            {
                _saveAll = true;
            }
        }

        public bool Contains(StringsProviderSetting item)
        {
            // Null simply yields false here, while IndexOf, Insert and Remove throw
            // ArgumentNullException for null.
            if (item == null)
            {
                return false;
            }
            return settings.Contains(item);
        }

        public int IndexOf(StringsProviderSetting item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            return settings.IndexOf(item);
        }

        public void Insert(int index, StringsProviderSetting item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // Inserting shifts the indexes of later items, so index-based delta state would no
            // longer line up. That is why a full save is forced when tracking.
            settings.Insert(index, item);
            if (_isTrackingViewState)
            {
                ((IStateManager)item).TrackViewState();
                _saveAll = true;
            }
        }

        public void RemoveAt(int index)
        {
            // Removing shifts the indexes of later items for the same reason as Insert, so a full
            // save is forced while tracking.
            settings.RemoveAt(index);
            if (_isTrackingViewState)
            {
                _saveAll = true;
            }
        }

        public void Remove(StringsProviderSetting item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // Removing an item that is not in the list is a no-op, because IndexOf returns -1.
            int index = IndexOf(item);
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }
        public IEnumerator GetEnumerator()
        {
            return settings.GetEnumerator();
        }
        #region ICollection
        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
        ]
        public int Count
        {
            get
            {
                return settings.Count;
            }
        }  // Number of items in list.

        /// <summary>
        /// Copies the raw items in list order into array, starting at index.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            settings.CopyTo(array, index);
        }

        [
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
        ]
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        [
        Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public object SyncRoot
        {
            get
            {
                // The collection itself is the lock object. IsSynchronized is false, so callers
                // must lock on it themselves.
                return this;
            }
        }
        #endregion
        #region IList Members

        bool System.Collections.IList.IsFixedSize
        {
            get
            {
                return false;
            }
        }

        bool System.Collections.IList.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Non-generic IList members check for null and the element type, then delegate to the
        /// typed members, so view-state tracking behaves the same either way.
        /// </summary>
        int System.Collections.IList.Add(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!(item is StringsProviderSetting))
            {
                throw new ArgumentException("item must be a StringsProviderSetting");
            }
            return Add((StringsProviderSetting)item);
        }

        void System.Collections.IList.Clear()
        {
            this.Clear();
        }

        bool System.Collections.IList.Contains(object item)
        {
            // The as-cast turns a non-setting argument into null, so the typed Contains returns
            // false instead of throwing.
            return Contains(item as StringsProviderSetting);
        }

        int System.Collections.IList.IndexOf(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!(item is StringsProviderSetting))
            {
                throw new ArgumentException("item must be a StringsProviderSetting");
            }
            return IndexOf((StringsProviderSetting)item);
        }

        void System.Collections.IList.Insert(int index, object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!(item is StringsProviderSetting))
            {
                throw new ArgumentException("item must be a StringsProviderSetting");
            }
            Insert(index, (StringsProviderSetting)item);
        }

        void System.Collections.IList.Remove(object item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (!(item is StringsProviderSetting))
            {
                throw new ArgumentException("item must be a StringsProviderSetting");
            }
            Remove((StringsProviderSetting)item);
        }

        void System.Collections.IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        #endregion
        #region IStateManager Members

        bool System.Web.UI.IStateManager.IsTrackingViewState
        {
            get { return _isTrackingViewState; }
        }

        /// <summary>
        /// Accepts both formats that SaveViewState produces. An ArrayList is a full save: the list
        /// is rebuilt with a new setting per entry, and _saveAll stays on. A Pair holds changed
        /// indexes and their states: existing items are updated in place, and any index at or
        /// beyond Count appends a new setting. For example, Pair([1],[s]) with three items loads s
        /// into item 1 only.
        /// </summary>
        void System.Web.UI.IStateManager.LoadViewState(object savedState)
        {
            if (savedState == null)
                return;

            if (savedState is ArrayList)
            {
                _saveAll = true;
                ArrayList state = (ArrayList)savedState;
                settings = new ArrayList(state.Count);

                if (state.Count > 0)
                {
                    for (int i = 0; i < state.Count; i++)
                    {
                        StringsProviderSetting s = new StringsProviderSetting();
                        // Add runs before the item's own LoadViewState, so when tracking, the item
                        // already tracks and the values it loads are recorded as changes.
                        this.Add(s);
                        ((IStateManager)s).LoadViewState(state[i]);
                    }
                }
            }
            else
            {
                ArrayList arrayIndexes = (ArrayList)((Pair)savedState).First;
                ArrayList arrayStatefuls = (ArrayList)((Pair)savedState).Second;

                for (int i = 0; i < arrayIndexes.Count; i++)
                {
                    int index = (int)arrayIndexes[i];
                    if (index < Count)
                        ((IStateManager)(settings[index])).LoadViewState(arrayStatefuls[i]);
                    else
                    {
                        StringsProviderSetting s = new StringsProviderSetting();
                        this.Add(s);
                        ((IStateManager)s).LoadViewState(arrayStatefuls[i]);
                    }

                }


            }
        }

        /// <summary>
        /// Turns on tracking for the collection and for every existing item. Items added later
        /// start tracking in Add or Insert.
        /// </summary>
        void System.Web.UI.IStateManager.TrackViewState()
        {
            _isTrackingViewState = true;

            foreach (StringsProviderSetting s in settings)
            {
                ((IStateManager)s).TrackViewState();
            }
        }

        /// <summary>
        /// A full save marks every item dirty, so each item's StateBag returns all its values. It
        /// returns an ArrayList, or null for an empty list. A delta save keeps only items whose
        /// state is non-null. With three items where only item 1 changed, the result is
        /// Pair([1],[state1]). With no changes, it is null.
        /// </summary>
        object System.Web.UI.IStateManager.SaveViewState()
        {
            if (_saveAll)
            {
                // save all
                ArrayList state = new ArrayList(Count);

                for (int i = 0; i < Count; i++)
                {
                    StringsProviderSetting s = (StringsProviderSetting)settings[i];
                    s.SetDirty();
                    state.Add(((IStateManager)s).SaveViewState());

                }
                if (state.Count > 0)
                    return state;
                else
                    return null;
            }
            else
            {
                // save only if dirty
                ArrayList indexes = new ArrayList();
                ArrayList states = new ArrayList();
                for (int i = 0; i < Count; i++)
                {
                    StringsProviderSetting s = (StringsProviderSetting)settings[i];
                    Object stateStats = ((IStateManager)s).SaveViewState();
                    if (stateStats != null)
                    {
                        states.Add(stateStats);
                        indexes.Add(i);
                    }
                }
                if (indexes.Count > 0)
                    return new Pair(indexes, states);
                return null;
            }
        }
        #endregion

    }
    #endregion
    #region StringsProviderSetting
    /// <summary>
    /// One localization entry. ControlID, ControlID2 and CustomStringID live in a lazily created
    /// StateBag, so only changed values are saved while tracking. Unset values read as an empty
    /// string.
    /// </summary>
    [ControlBuilder(typeof(StringsProviderSettingControlBuilder)), TypeConverter(typeof(ExpandableObjectConverter))]
    public class StringsProviderSetting : IStateManager
    {
        private bool _isTrackingViewState;
        private StateBag _viewState;
        public StringsProviderSetting()
        {
        }

        [
            NotifyParentProperty( true )
            ]

        public string ControlID
        {
            get
            {
                // A missing key comes back as null from the StateBag and is reported as
                // string.Empty. Callers such as Page_PreRenderComplete compare against
                // string.Empty and never see null.
                string str = (string) this.ViewState["ControlID"];
                if (str != null)
                {
                    return str;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["ControlID"] = value;
         
            }
        
        }

        [
            NotifyParentProperty( true )
            ]

        public string ControlID2
        {
            get
            {
                string str = (string) this.ViewState["ControlID2"];
                if (str != null)
                {
                    return str;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["ControlID2"] = value;
         
            }
        
        }
        [
            NotifyParentProperty( true )
            ]
        public string CustomStringID
        {
            get
            {
                string str = (string) this.ViewState["CustomStringID"];
                if (str != null)
                {
                    return str;
                }
                return string.Empty;
            }
            set
            {
                this.ViewState["CustomStringID"] = value;
         
            }
        
        }
        [
        Browsable( false )
        ,
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        protected StateBag ViewState
        {
            get
            {
                // StateBag(false) makes keys case-sensitive. A bag created after tracking began
                // starts tracking immediately, so first-time assignments are saved.
                if (_viewState == null)
                {
                    _viewState = new StateBag(false);
                    if (_isTrackingViewState)
                    {
                        ((IStateManager)_viewState).TrackViewState();
                    }
                }
                return _viewState;
            }
        }

        /// <summary>
        /// Marks every stored key dirty, so the next StateBag save includes all values, not just
        /// those changed after tracking began. It is a no-op when no bag exists yet, because there
        /// is nothing to save.
        /// </summary>
        internal void SetDirty()
        {
            if (_viewState != null)
            {
                ICollection keys = _viewState.Keys;
                // mark everything as dirty
                foreach (string key in keys)
                {
                    _viewState.SetItemDirty(key, true);
                }
            }
        }       
        #region IStateManager Members
        bool System.Web.UI.IStateManager.IsTrackingViewState
        {
            get { return _isTrackingViewState; }
        }
        /// <summary>
        /// Loading goes through ViewState, which creates the bag if needed. A null state leaves the
        /// bag untouched and uncreated.
        /// </summary>
        void System.Web.UI.IStateManager.LoadViewState(object savedState)
        {
            if (savedState != null)
                ((IStateManager)this.ViewState).LoadViewState(savedState);
        }

        // Save field state.
        object System.Web.UI.IStateManager.SaveViewState( )
        {
            // A setting that never had a value assigned has no bag and saves null. The
            // collection's delta save then leaves that item out.
            if( _viewState != null )
                return ((IStateManager)_viewState).SaveViewState( );
            return null;
        }

        /// <summary>
        /// Records tracking even without a bag, so a bag created later by ViewState starts tracking
        /// at once.
        /// </summary>
        void System.Web.UI.IStateManager.TrackViewState()
        {
            _isTrackingViewState = true;
            if (_viewState != null)
            {
                ((IStateManager)_viewState).TrackViewState();
            }
        }
        #endregion


    }
    #endregion

    /// <summary>
    /// Control builder to remove whitespace.
    /// </summary>
    public class StringsProviderSettingControlBuilder : ControlBuilder
    {
        /// <summary>
        /// Whitespace between setting elements in the markup is not turned into literal content.
        /// </summary>
        public override bool AllowWhitespaceLiterals()
        {
            return false;
        }
    }

    public class StringsProviderDesigner : System.Web.UI.Design.ControlDesigner
    {
        /// <summary>
        /// At design time the control shows the standard placeholder box instead of rendered
        /// output.
        /// </summary>
        public override string GetDesignTimeHtml()
        {
            return base.CreatePlaceHolderDesignTimeHtml();
        }
    }
}
