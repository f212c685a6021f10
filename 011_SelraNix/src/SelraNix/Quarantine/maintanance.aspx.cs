/*
 * Provides a page whose metadata getter builds a stylesheet link from a host parameter, plus a
 * type whose comparison orders positions by descending priority.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MEC.ConfigurationServices;
using LANDETRO.Common.Web.FECore;
using LANDETRO.Common.Web.FEViews;
using LANDETRO.Common.Web.Localization;
using System.Web.UI;

namespace SelraNix.Quarantine
{
	public class PriorityIndex : IComparable
	{
		public int index;
		int priority;
		public PriorityIndex(int index, int priority)
		{
			this.index = index;
			this.priority = priority;
		}

		/// <summary>
		/// Reverses the usual order so a sort puts higher priorities first: priority 5 against 2
		/// returns -1; equal priorities return 0. A non-PriorityIndex argument throws on the cast,
		/// and null throws when reading c.priority.
		/// </summary>
		int IComparable.CompareTo(Object obj)
		{
			PriorityIndex c;
			c = (PriorityIndex)obj;
			if (this.priority > c.priority)
				return (-1);
			if (this.priority < c.priority)
				return (1);
			else
				return (0);
		}
	}	
	public class maintanance : BaseView
	{
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_warning;

		public override string ContextMetaData
		{
			get
			{
				// The configured path is resolved against the application root on every read of
				// this property.
				string sRelativeCSSPath = Page.ResolveUrl(Host.GetParameter("stylesheet"));
				return "<LINK href='" + sRelativeCSSPath + "' type=\"text/css\" rel=\"stylesheet\">";
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so Page_Load is attached before the base class raises
			// Load.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		///	</summary>
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
