/*
 * Backs the General tab: InitPage copies the name, mail direction, filter choice, size limit and
 * extensions from an AttachmentRuleInfo into the controls, and SavePage copies them back.
 * Extensions travel in hiddenInput2 as a list where every entry ends with ';', such as "exe;bat;".
 * InitPage writes that list, while SavePage and the postback PreRender read it, and PreRender
 * rebuilds the list box from it on every postback.
 */
namespace Configuration
{
	using System;
	using System.Drawing;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using LANDETRO.Common.Web.FEViews;

	/// <summary>
	///		Summary description for AttachmentCheckingAdd1.
	///	</summary>
	public class AttachmentCheckingAdd1 : LANDETRO.Common.Web.FEViews.TabPage
	{
		protected System.Web.UI.WebControls.Image Image2;
		protected System.Web.UI.WebControls.Label LBL_Title;
		protected System.Web.UI.WebControls.CheckBox CHK_Inbound;
		protected System.Web.UI.WebControls.CheckBox CHK_Outbound;
		protected System.Web.UI.WebControls.RadioButton RB_BlockAll;
		protected System.Web.UI.WebControls.RadioButton RB_BlockList;
		protected System.Web.UI.WebControls.RadioButton RB_BlockExcept;
		protected System.Web.UI.WebControls.CheckBox CHK_FileSize;
		protected System.Web.UI.WebControls.TextBox TXB_FileSize;
		protected System.Web.UI.WebControls.Label LBL_KB;
		protected LANDETRO.Common.Web.Localization.StringsProvider StringsProvider1;
		protected System.Web.UI.WebControls.Label LBL_RuleName;
		protected System.Web.UI.WebControls.TextBox TXB_RuleName;
		protected System.Web.UI.WebControls.TextBox TXB_AddExtension;
		protected System.Web.UI.WebControls.ListBox LB_Ext;
		protected System.Web.UI.WebControls.Label LBL_ExtDesc;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hiddenInput2;

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Put user code to initialize the page here
		}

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
			this.LB_Ext.SelectedIndexChanged += new System.EventHandler(this.LB_Ext_SelectedIndexChanged);
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.StringsProvider1)).EndInit();
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new EventHandler(AttachmentCheckingAdd1_PreRender);
		}

		private void CHK_Inbound_CheckedChanged(object sender,System.EventArgs e)
		{
		}

		public override object SavePage(object obj)
		{
			AttachmentRuleInfo arInfo = (AttachmentRuleInfo)obj;
			arInfo.extensions.Clear();
			string samplestring = hiddenInput2.Value;
			// Every entry must end with ';': "exe;bat;" splits into exe, bat and a trailing empty
			// string, which the Length-1 bound skips. An empty value yields no extensions.
			string[] ext = samplestring.Split(';');
			for( int i = 0; i < ext.Length-1; ++i )
				arInfo.extensions.Add(ext[i]);

			arInfo.rulename = TXB_RuleName.Text;
			arInfo.checkinbound = CHK_Inbound.Checked;
			arInfo.checkoutbound = CHK_Outbound.Checked;
			arInfo.blockall = RB_BlockAll.Checked;
			arInfo.blockexcept = RB_BlockExcept.Checked;
			arInfo.blockthis = RB_BlockList.Checked;
			arInfo.blockfilesgreater = CHK_FileSize.Checked;
			// The box holds kilobytes, matching InitPage's division, so 2048 becomes 2097152. It is read
			// only with the size limit on (else 0): then int.Parse throws on empty or non-numeric text,
			// and a value above 2097151, whose product does not fit in int, throws instead of turning negative.
			arInfo.filesize = CHK_FileSize.Checked ? checked( int.Parse( TXB_FileSize.Text ) * 1024 ) : 0;
			
			return arInfo;
		}

		public override void InitPage(string tabId, object obj, bool postback)
		{
			AttachmentRuleInfo arInfo = (AttachmentRuleInfo)obj;
			TXB_RuleName.Text = arInfo.rulename;
			CHK_Inbound.Checked = arInfo.checkinbound;
			CHK_Outbound.Checked = arInfo.checkoutbound;
			RB_BlockAll.Checked = arInfo.blockall;
			RB_BlockExcept.Checked = arInfo.blockexcept;
			RB_BlockList.Checked = arInfo.blockthis;
			CHK_FileSize.Checked = arInfo.blockfilesgreater;
			// Integer division drops any remainder, so a stored 1500 shows as 1.
			TXB_FileSize.Text = ((int)(arInfo.filesize/1024)).ToString();
			for( int i = 0; i <  arInfo.extensions.Count; ++i )
			{
				LB_Ext.Items.Add( arInfo.extensions[i].ToString() );
				// The hidden value is built in the same ';'-terminated form that SavePage and
				// PreRender split.
				hiddenInput2.Value = hiddenInput2.Value + arInfo.extensions[i].ToString() + ";";
			}
		}

		private void LB_Ext_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}
		
		private void BTN_Add_Click(object sender, System.EventArgs e)
		{
			LB_Ext.Items.Add( TXB_AddExtension.Text );
			TXB_AddExtension.Text = "";
		}

		private void BTN_Remove_Click(object sender, System.EventArgs e)
		{
			// With nothing selected, SelectedIndex is -1 and RemoveAt throws
			// ArgumentOutOfRangeException.
			LB_Ext.Items.RemoveAt(LB_Ext.SelectedIndex);
		}

		private void AttachmentCheckingAdd1_PreRender( object sender,EventArgs e)
		{
			// On a postback the list box is refilled from hiddenInput2. An entry is added only if
			// no item with the same text and value is already listed, which happens for items
			// added by string because their text and value are equal.
			if( this.Page.IsPostBack )
			{
				string samplestring = hiddenInput2.Value;
				string[] ext = samplestring.Split(';');
				for( int i = 0; i < ext.Length-1; ++i )
				{
					ListItem item = new ListItem( ext[i].ToString(),ext[i].ToString());
					if( !LB_Ext.Items.Contains( item ) )	// prevent duplicate entries
					{
						LB_Ext.Items.Add(ext[i]);
					}
				}
			}
			
		}
	}
}
