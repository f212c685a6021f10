namespace SelraNix.Configuration
{
    public partial class ContentCheckingAdd2
    {
        protected global::System.Web.UI.WebControls.Label PrefixContainer;
        protected global::System.Web.UI.WebControls.CheckBox chkCCSubject;
        protected global::System.Web.UI.WebControls.Literal LtConditionEntry;
        protected global::System.Web.UI.WebControls.Literal LtEditCondition;
        protected global::System.Web.UI.WebControls.TextBox TXB_SubjectCondition;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton BTN_ConditionAND;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton BTN_ConditionOR;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton BTN_ConditionANDNOT;
        protected global::System.Web.UI.HtmlControls.HtmlInputButton BTN_ConditionORNOT;
        protected global::System.Web.UI.WebControls.Button BTN_Add;
        protected global::System.Web.UI.WebControls.Button BTN_ConditionUPDATE;
        protected global::System.Web.UI.WebControls.Literal LtBlockInst;
        protected global::System.Web.UI.WebControls.Label lblKeywords;
        protected global::System.Web.UI.WebControls.Literal LtCurrentConditions;
        protected global::Telerik.Web.UI.RadGrid GrdConditionSubjectList;
        protected global::System.Web.UI.WebControls.Button BTN_Remove;
        protected global::System.Web.UI.WebControls.Button BtnExportKeywords;
        protected global::System.Web.UI.WebControls.Label lbDescEmailUpload;
        protected global::System.Web.UI.WebControls.FileUpload FuSubjectConditions;
        protected global::System.Web.UI.WebControls.Label LbErrorSubject;
        protected global::System.Web.UI.WebControls.Button BtnImportKeywords;
        protected global::System.Web.UI.WebControls.Label LbImportNote;
        protected global::System.Web.UI.WebControls.Literal LtOptions;
        protected global::System.Web.UI.WebControls.CheckBox chkWholeWordsSubj;
        protected global::System.Web.UI.WebControls.CheckBox chkDisplayName;
        protected global::System.Web.UI.WebControls.Label SuffixContainer;
        protected global::MailEssentials.StringsProvider.MEStringsProvider StringsProvider1;
        protected global::System.Web.UI.Timer TmrUploadStatusSubject;
        protected global::Telerik.Web.UI.RadAjaxManagerProxy radAjaxPrxoy;
    }
}
