<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.WhitelistKeywordBody" %>
<%-- Keyword whitelist tab of Whitelist.aspx: body and subject keywords (add, remove, import with its status timer, export). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkBodyKeywordEnabled" />
  <me:StringsProviderSetting ControlID="lblBodyKeywordsHeader" />
  <me:StringsProviderSetting ControlID="lblKeywordPhraseTitle" />
  <me:StringsProviderSetting ControlID="chkSubjectKeywordEnabled" />
  <me:StringsProviderSetting ControlID="lblSubjectKeywordsHeader" />
  <me:StringsProviderSetting ControlID="lblSubjectKeywordPhraseTitle" />
  <me:StringsProviderSetting ControlID="chkMatchWholeWord" />
  <me:StringsProviderSetting ControlID="lbKeyWordUp" />
  <me:StringsProviderSetting ControlID="LbImportNote" />
  <me:StringsProviderSetting ControlID="lbKeyWordUp2" />
  <me:StringsProviderSetting ControlID="LbImportNote2" />
</me:MEStringsProvider>
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkBodyKeywordEnabled" runat="server" /><br />
<asp:Label ID="lblBodyKeywordsHeader" runat="server" /><br />
<asp:Label ID="lblKeywordPhraseTitle" runat="server" /> <asp:TextBox ID="txtBodyKeyword" runat="server" />
<asp:Button ID="btnAddBodyKeyword" runat="server" Text="Add" OnClick="btnAddBody_Click" /><br />
<asp:Label ID="lblAddBodyKeywordError" runat="server" /><br />
<telerik:RadGrid ID="grdRulesBodyKeyword" runat="server" AllowPaging="true" PageSize="20" OnItemDataBound="grdRulesBody_ItemDataBound" OnDataBound="grdRulesBody_DataBound" OnPageIndexChanged="grdRulesBody_PageIndexChanged">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkBodyKeywordHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedStateBody" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsBodyKeywordEnabled" runat="server" /></ItemTemplate>
      </telerik:GridTemplateColumn>
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Button ID="btnRemoveBodyKeyword" runat="server" Text="Remove" OnClick="btnRemoveBody_Click" />
<asp:Button ID="btnExportBodyKeyword" runat="server" Text="Export" OnClick="btnExportBody_Click" /><br />
<asp:Label ID="lbKeyWordUp" runat="server" /><br />
<asp:FileUpload ID="FuBodyKeyword" runat="server" />
<asp:Button ID="btnImportBodyKeyword" runat="server" Text="Import" OnClick="btnImportBody_Click" /><br />
<asp:Label ID="LbImportBodyStatus" runat="server" /><br />
<asp:Label ID="LbImportNote" runat="server" /><br />
<asp:CheckBox ID="chkSubjectKeywordEnabled" runat="server" /><br />
<asp:Label ID="lblSubjectKeywordsHeader" runat="server" /><br />
<asp:Label ID="lblSubjectKeywordPhraseTitle" runat="server" /> <asp:TextBox ID="txtSubjectKeyword" runat="server" />
<asp:Button ID="btnAddSubjectKeyword" runat="server" Text="Add" OnClick="btnAddSubject_Click" /><br />
<asp:Label ID="lblAddSubjectKeywordError" runat="server" /><br />
<telerik:RadGrid ID="grdRulesSubjectKeyword" runat="server" AllowPaging="true" PageSize="20" OnItemDataBound="grdRulesSubject_ItemDataBound" OnDataBound="grdRulesSubject_DataBound" OnPageIndexChanged="grdRulesSubject_PageIndexChanged">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkSubjectKeywordHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedStateSubject" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsSubjectKeywordEnabled" runat="server" /></ItemTemplate>
      </telerik:GridTemplateColumn>
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Button ID="btnRemoveSubjectKeyword" runat="server" Text="Remove" OnClick="btnRemoveSubject_Click" />
<asp:Button ID="btnExportSubjectKeyword" runat="server" Text="Export" OnClick="btnExportSubject_Click" /><br />
<asp:Label ID="lbKeyWordUp2" runat="server" /><br />
<asp:FileUpload ID="FuSubjectKeyword" runat="server" />
<asp:Button ID="btnImportSubjectKeyword" runat="server" Text="Import" OnClick="btnImportSubject_Click" /><br />
<asp:Label ID="LbImportSubjectStatus" runat="server" /><br />
<asp:Label ID="LbImportNote2" runat="server" /><br />
<asp:CheckBox ID="chkMatchWholeWord" runat="server" /><br />
<asp:Timer ID="TmrUploadStatusKeyword" runat="server" Interval="2000" Enabled="false" OnTick="TmrUploadStatus_Tick" />
<asp:Literal ID="SuffixContainer" runat="server" />
