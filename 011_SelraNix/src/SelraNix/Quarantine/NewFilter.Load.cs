using System;
using SelraNix.ML.QSS;

namespace SelraNix.Quarantine
{
	// The half of NewFilter that holds its Load handler (wired in InitializeComponent) is not in the code; written from the page's own members.
	public partial class NewFilter
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			defineAndRegisterMasterScript();
			if(Page.IsPostBack)
				return;
			managePluginList();
			renderDateBoxes();
			if(Request.QueryString["editornew"]!=null && Request.QueryString["editornew"].Equals("edit"))
			{
				isEdit = true;
				remotingURI = base.Host.GetParameter("RemotingURI");
				QSSserverClass = (IQuarantineStore)Activator.GetObject(typeof(IQuarantineStore), remotingURI);
				IQuarFilterDef fDef = null;
				QSSserverClass.getQuarFilterManager().loadFilterDef(Request.QueryString["folderID"], out fDef);
				txtName.Text = fDef.FilterDisplayName;
				enablePurging.Checked = fDef.AutoPurgeEnabled;
				purgeTTLValue.Text = fDef.AutoPurgeInterval.ToString();
				renderFilter(QuarFilterBase.LoadFromFilterDef(fDef));
			}
		}
	}
}
