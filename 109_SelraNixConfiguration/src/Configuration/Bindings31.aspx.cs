/*
 * A wizard tab that lets the administrator choose which SMTP server to bind to. InitPage fills a
 * radio list from the GeneralInfo object once and preselects the current binding. SavePage writes
 * the choice back into the same object as a 1-based number.
 */
using System;
using System.ComponentModel;
using LANDETRO.Common.Web.FEViews;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SelraNix.ML.Configuration;
using MEC.ConfigurationServices;
using SelraNix.Quarantine;

namespace Configuration
{
	/// <summary>
	///		Summary description for Bindings31.
	/// </summary>
	public class Bindings31 : TabPage
	{
		//LANDETRO Required

		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected RadioButtonList RadioButtonList1;
		protected Label LBL_Title;
		protected HtmlInputHidden bindinginstance;

		protected Label LBL_Desc;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			#region here was used if because bings wizard page, and view page share the same page.
			// The list is filled only while it is empty, so later calls keep the administrator's
			// choice.
			if(RadioButtonList1.Items.Count<1)
			{	
				GeneralInfo info=(GeneralInfo)obj;

				for(int x=0;x<info.smtpservers.Count;x++)
				{
					RadioButtonList1.Items.Add(info.smtpservers[x].ToString());
					// A server matches when its text begins with the binding number and a dot; for
					// instance, binding 2 selects an entry starting with "2.".
					if(info.smtpservers[x].ToString().StartsWith(info.bindinginstance.ToString()+"."))
					{
						RadioButtonList1.SelectedValue=info.smtpservers[x].ToString();
					}
				}
			}
			#endregion
			
			// Recorded before the default below, so the field holds -1 when no server matched.
			bindinginstance.Value=RadioButtonList1.SelectedIndex.ToString();

			if(RadioButtonList1.SelectedIndex<0)
			{
				LBL_BindingError.Visible=true;
				RadioButtonList1.SelectedIndex=0;
            }
			else
			{
				LBL_BindingError.Visible=false;
			}
		}


		public override object SavePage(object obj)
		{
			GeneralInfo info=(GeneralInfo)obj;			
			// The position becomes a 1-based number: the first entry, at index 0, saves 1.
			info.bindinginstance=RadioButtonList1.SelectedIndex+1;
			return info;
		}
		
		public override bool ValidatePage()
		{
			return true;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
        }

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.ListBox1.SelectedIndexChanged += new System.EventHandler(this.ListBox1_SelectedIndexChanged);
			((ISupportInitialize)this.StringsProvider1).BeginInit();
			((ISupportInitialize)this.StringsProvider1).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		protected Label LBL_BindingError;
		protected ListBox ListBox1;

		private void ListBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		
		}



	}
}
