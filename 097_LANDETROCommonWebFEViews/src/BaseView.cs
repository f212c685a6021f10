/*
 * Lets an ASP.NET page be built inside a shared layout page. A class with no page attribute, or
 * with ContextPageAttribute, acts as content, and a class marked with MasterPageAttribute acts as
 * the layout. When the content page's form is parsed, it runs the configured layout page with
 * Server.Execute. The layout hands back its parsed form and control tree through
 * HttpContext.Items, and the content form's controls are moved into the layout's container
 * control. Later, in TrackViewState, the content page replaces its own top-level controls with the
 * layout's, and the layout page itself renders nothing.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;


using LANDETRO.Common.Web.FECore;


namespace LANDETRO.Common.Web.FEViews
{
	public class BaseView : System.Web.UI.Page
	{
		public virtual string PageTitle
		{
			get
			{
				return "default";
			}
		}
		public virtual string ContextMetaData
		{
			get
			{
				return "";
			}
		}
		public FEHost Host 
		{
			get
			{
				// Cached on first read from the request's Items; while no FEHost is stored it
				// stays null and is looked up again on the next read.
				if ( _host == null && Context.Items["FEHost"] != null )
					_host = (FEHost)Context.Items["FEHost"];
				return _host;
			}
		}

		#region private members
		/// <summary>
		/// Keys into HttpContext.Items, which the page run by Server.Execute shares, so the content
		/// page and its layout page pass forms, controls and flags through them.
		/// </summary>
		internal static readonly string MASTER_CONTROLS_KEY = "MASTER_CONTROLS";
		internal static readonly string MASTER_PAGE_FORM_KEY = "MASTER_PAGE_FORM";
		private HtmlForm _MasterHtmlForm = null;

		internal static readonly string CALLING_PAGE_KEY = "CALLING_PAGE_KEY";
		internal static readonly string CALLING_PAGE_POST_BACK_KEY = "CALLING_POST_BACK";
		private HtmlForm _ContextHtmlForm = null;

		/// <summary>
		/// Configuration keys; the last two are prefixes completed by a page name or an alias, as
		/// done in MasterPage.
		/// </summary>
		public static readonly string DEFAULT_MASTER_PAGE_KEY = "MasterPages.DefaultMasterPage";
		public static readonly string PERSONAL_MASTER_PAGE_KEY = "MasterPages.PersonalMasterPage.";
		public static readonly string MASTER_PAGE_ALIAS_KEY = "MasterPages.Alias.";
		
		public static readonly string CONTEXT_CONTAINER_CONTROL_ID = "masterContextContainer";
		public static readonly string CONTEXT_ROOT_CONTROL_ID = "contextRoot";

		private FEHost _host = null;
		#endregion

		#region page parsing
		/// <summary>
		/// Runs while the content page is parsed: executes the layout page, takes its form from
		/// Items and moves every control of the content form into the layout's container. The
		/// layout form is returned, so it is added to the page in place of the content form. Throws
		/// if the request can't be parsed, the layout form wasn't stored, or it lacks the
		/// container.
		/// </summary>
		private HtmlForm AddParsedContextForm ( HtmlForm parsedForm )
		{
			_ContextHtmlForm = parsedForm;

			NameValueCollection p_FormCollection = DeterminePostBackMode();
			// DeterminePostBackMode gives null when the request isn't a postback; the flag is
			// stored before the layout runs so that page can read the content page's state.
			IsContextPageInPostBack = ( p_FormCollection != null );

			// delegate request to proper master page
			FEHost host = new FEHost ( Request.ApplicationPath, AppContextPath + MasterPage, "" );
			if ( !host.ParseRequest() )
				throw new Exception ( "Failed to parse request" );
			// While the layout page is parsed in this call, AddParsedMasterForm stores its form
			// under MASTER_PAGE_FORM_KEY, and its TrackViewState stores its controls under
			// MASTER_CONTROLS_KEY.
			Server.Execute( host.GetNewPath() );

			//locate & process  master page form
			_MasterHtmlForm = (HtmlForm)Context.Items[MASTER_PAGE_FORM_KEY];
			if ( _MasterHtmlForm == null )
				throw new Exception ( "Failed to locate parsed master page form in the HttpRequest" );

			// try to find the context container in the master page form
			Control masterContextContainer = WebUtils.FindControl ( _MasterHtmlForm, CONTEXT_CONTAINER_CONTROL_ID );
			if ( masterContextContainer == null )
				throw new Exception( "Master Page must contain the control with id = " + CONTEXT_CONTAINER_CONTROL_ID );

			// Gives the container a new unique ID, so a later lookup by the fixed id no longer
			// finds it.
			masterContextContainer.ID = Guid.NewGuid().ToString();
			// move all controls of parsed context page to the context container
            Control ctlMove;
			// The count is taken once and index 0 is read on each pass, because each Remove shifts
			// the rest down; for a form with 3 controls, three passes move them in their order.
			for ( int nScan = parsedForm.Controls.Count, i = 0; i < nScan; i ++ )
			{
				ctlMove = parsedForm.Controls[0];
				if ( ctlMove != null )
				{
					parsedForm.Controls.Remove(ctlMove);
					masterContextContainer.Controls.Add(ctlMove);
					ctlMove.Page = masterContextContainer.Page;
				}
			}

			return _MasterHtmlForm;
		}

		//creates fake root control for master form to pass it's validation
		private object AddParsedMasterForm ( HtmlForm parsedForm )
		{
			// The real layout form goes to Items for the content page; the div with the fixed root
			// id takes its place in the layout's tree and is swapped for that form in
			// OnContextPageLoad.
			Context.Items[MASTER_PAGE_FORM_KEY] = parsedForm;
			HtmlGenericControl res = new HtmlGenericControl ( "div" );
			res.ID = CONTEXT_ROOT_CONTROL_ID;
			return res ;
		}

		protected override void AddParsedSubObject(object obj)
		{
			object objAdd = obj;

			// Only the form is intercepted. A page with both attributes runs both branches, and
			// the master branch then receives the form returned by the context branch.
			if ( obj is HtmlForm )
			{
				bool bMaster = IsMasterPage;
				bool bContext = IsContextPage;

				if ( bContext )
				{
					if ( !bMaster )
						// create a reference to calling context page
						CalledContextPage = this;
					objAdd = AddParsedContextForm ( objAdd as HtmlForm );
				}
				if ( bMaster )
				{
					objAdd = AddParsedMasterForm ( objAdd as HtmlForm );
				}
			}
			base.AddParsedSubObject (objAdd);
		}
		#endregion

		#region page rendering
		/// <summary>
		/// Used as the hook after parsing: by now the layout page has already run inside
		/// AddParsedSubObject, so its controls are in Items for the content page to take.
		/// </summary>
		protected override void TrackViewState() 
		{
			bool bMaster = IsMasterPage;
			bool bContext = IsContextPage;

			if ( bMaster || bContext )
			{
				if ( bContext )
				{
					if ( !bMaster )
						IsContextPageInPostBack = Page.IsPostBack;
					OnContextPageLoad ();
				}

				if ( bMaster )
				{
					OnMasterPageLoad ();
				}

			}
			base.TrackViewState();
		}

		protected override void Render(HtmlTextWriter writer) 
		{
			// The layout page's controls are moved into the content page, which renders them, so
			// the layout page writes nothing itself.
			if ( !IsMasterPage )
				base.Render(writer);
		}
		#endregion

		#region context and master pages support
		private void OnMasterPageLoad ()
		{
			Context.Items[MASTER_CONTROLS_KEY] = Controls;
		}

		protected HtmlForm ContextHtmlForm
		{
			get
			{
				return _ContextHtmlForm;
			}
		}
		protected virtual bool UseContextHtmlMetaData
		{
			get
			{
				return false;
			}
		}
		protected BaseView CalledContextPage
		{
			get
			{
				return (BaseView)Context.Items[CALLING_PAGE_KEY];
			}
			set
			{
				Context.Items[CALLING_PAGE_KEY] = value;
			}
		}

		protected bool IsContextPageInPostBack
		{
			get
			{
				// Unboxes the flag from Items; AddParsedContextForm sets it before the layout page
				// runs.
				return (bool)Context.Items[ CALLING_PAGE_POST_BACK_KEY ];
			}
			set
			{
				Context.Items[CALLING_PAGE_POST_BACK_KEY] = value;
			}
		}		

		/// <summary>
		/// Rebuilds this page's top-level controls from the layout page's list while keeping the
		/// content page's validators. By this point the content form's controls live inside the
		/// layout form held in _MasterHtmlForm.
		/// </summary>
		private void OnContextPageLoad ()
		{
			ValidatorCollection valids = new ValidatorCollection ();
			
			// pull validators from context page
			CopyValidators(Page.Validators, valids);

			//import all controls from master page to the context
			ControlCollection masterPageControls = (ControlCollection)Context.Items[MASTER_CONTROLS_KEY];
			if ( masterPageControls == null )
				throw new Exception ( "Failed to locate Master Page in the context" );

            // The first top-level control is kept aside; when UseContextHtmlMetaData is true it
            // replaces the layout's first control, so the content page's leading markup is used.
            Control contextPageTop = Controls[0];

		    Controls.Clear(); // remove old controls from the context

		    if ( UseContextHtmlMetaData )
		    {//keep the context top instead of the master one
                Controls.Add(contextPageTop);
                masterPageControls.RemoveAt(0);
		    }

			Control masterControl = null;
			// Index 0 is read on each pass because moving a control removes it from the layout
			// list; the loop ends when that list is empty.
			while ( masterPageControls.Count > 0 )
			{
				masterControl = masterPageControls[0];
				// On a page that is only content, the placeholder div is replaced by the layout
				// form that now holds the content.
				if ( !IsMasterPage &&
					masterControl is HtmlGenericControl &&
					masterControl.ID == CONTEXT_ROOT_CONTROL_ID )
				{//replacing fake root tag with parsed master page form
					masterPageControls.Remove ( masterControl );
					Controls.Add ( _MasterHtmlForm );
				}
				else //moving all other controls
				{
					masterPageControls.Remove ( masterControl );
					Controls.Add ( masterControl );
				}
			}

			// push back validators from context page
			CopyValidators(valids, Page.Validators);
		}
		#endregion

		#region master page info
		protected void CopyValidators(ValidatorCollection p_src_Validators, ValidatorCollection p_dst_Validators )
		{
			IEnumerator iter = p_src_Validators.GetEnumerator();

			while(iter.MoveNext())
			{
				p_dst_Validators.Add( (IValidator) iter.Current );
			}
		}


		protected ContextPageAttribute ContextAttribute
		{
			get
			{
				ContextPageAttribute context = null;

				ContextPageAttribute[] attrs=(ContextPageAttribute[])GetType().GetCustomAttributes(typeof(ContextPageAttribute), true);
				if(attrs!=null && attrs.Length>0)
				{
					context = attrs[0];
				}
				return context;
			}
		}

		protected MasterPageAttribute MasterAttribute
		{
			get
			{
				MasterPageAttribute master = null;

				MasterPageAttribute[] attrs=(MasterPageAttribute[])GetType().GetCustomAttributes(typeof(MasterPageAttribute), true);
				if(attrs!=null && attrs.Length>0)
				{
					master = attrs[0];
				}
				return master;
			}
		}

		protected bool IsMasterPage
		{
			get
			{
				return ( MasterAttribute != null );
			}
		}

		protected bool IsContextPage
		{
			get
			{
				// A class with neither attribute counts as content; one with both counts as both
				// layout and content.
				if ( ContextAttribute == null &&
					MasterAttribute == null )
					return true;
				return ( ContextAttribute != null );
			}
		}

		public static string DefaultMasterPage
		{
			get
			{
				string master_page = ConfigurationSettings.AppSettings[DEFAULT_MASTER_PAGE_KEY];
				// Throws ConfigurationException when the setting is absent or empty, so every
				// master page lookup ends with a value or an exception.
				if ( master_page == null || master_page == "" )
					throw new ConfigurationException ( "Failed to locate default master page in the application settings. Key : " + DEFAULT_MASTER_PAGE_KEY );
				return master_page;
			}
		}

		/// <summary>
		/// Returns the starting path of this application context
		/// </summary>
		protected String AppContextPath 
		{
			get
			{
				return WebUtils.AppContextPath;
			}
		}

		protected virtual string MasterPage
		{
			get
			{
				// Lookup order is a per-page key built from the current page name, then the alias
				// from ContextPageAttribute, then the default; empty values count as missing. A
				// page name of list.aspx, for example, gives the key
				// MasterPages.PersonalMasterPage.list.aspx.
				string master_page = ConfigurationSettings.AppSettings [PERSONAL_MASTER_PAGE_KEY + WebUtils.CurrentPageName];
				if ( master_page == null || master_page == "" )
				{
					if ( ContextAttribute != null )
						master_page = ConfigurationSettings.AppSettings [MASTER_PAGE_ALIAS_KEY + ContextAttribute.MasterPageAlias ];

					if ( master_page == null || master_page == "" )
						master_page = DefaultMasterPage;
				}
				return master_page;
			}
		}
		#endregion
	}
}
