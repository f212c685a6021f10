/*
 * Shows and saves the mail server antivirus interface options, which GeneralInfo holds as a
 * positional list. InitPage reads entries 0 to 2 into an enable box, a background box and a pair
 * of radio buttons. SavePage rebuilds the list in the same order, so both methods must keep the
 * same indexes.
 */
namespace Configuration
{
    using System;
    using System.ComponentModel;
    using System.Web.UI.WebControls;

    using LANDETRO.Common.Web.FEViews;
    using SelraNix.ML.Configuration;
    using LANDETRO.Common;
    
    public class vsapi : TabPage
	{
		protected System.Web.UI.WebControls.CheckBox CHK_Enable;
		protected System.Web.UI.WebControls.CheckBox CHK_Background;
		protected System.Web.UI.WebControls.RadioButton RB_OnDemand;
		protected System.Web.UI.WebControls.Label LBL_Desc1;
		protected System.Web.UI.WebControls.Label LBL_Desc2;
		protected System.Web.UI.WebControls.Label LBL_Desc3;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.RadioButton RB_ProActive;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			GeneralInfo generalInfo = (GeneralInfo) obj;

			// Convert.ToBoolean accepts bools or numbers; for example, a list of true, false, 1
			// checks Enable, clears Background and selects ProActive.
			CHK_Enable.Checked = System.Convert.ToBoolean(generalInfo.vsapioptions[0]);
			CHK_Background.Checked = System.Convert.ToBoolean(generalInfo.vsapioptions[1]);
			RB_ProActive.Checked = System.Convert.ToBoolean(generalInfo.vsapioptions[2]);
			// OnDemand is always the opposite of ProActive, and only ProActive is saved, so its
			// state alone decides the choice.
			RB_OnDemand.Checked = !System.Convert.ToBoolean(generalInfo.vsapioptions[2]);

		}

		public override object SavePage(object obj)
		{
			GeneralInfo generalInfo = (GeneralInfo) obj;

			// Clearing first keeps the list at exactly four entries instead of appending to the
			// loaded values.
			generalInfo.vsapioptions.Clear();
			generalInfo.vsapioptions.Add(CHK_Enable.Checked);
			generalInfo.vsapioptions.Add(CHK_Background.Checked);
			generalInfo.vsapioptions.Add(RB_ProActive.Checked);
			generalInfo.vsapioptions.Add(0);

			return generalInfo;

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
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
	}
}
