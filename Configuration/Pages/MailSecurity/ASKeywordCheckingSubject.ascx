<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ASKeywordCheckingSubject" %>
<%-- Subject tab of ASKeywordChecking.aspx: the subject conditions (add, update, search, remove), import with its status timer, export. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="CHK_CCBody" />
  <me:StringsProviderSetting ControlID="LtConditionEntry" />
  <me:StringsProviderSetting ControlID="LtEditCondition" />
  <me:StringsProviderSetting ControlID="BTN_ConditionADD" />
  <me:StringsProviderSetting ControlID="BTN_ConditionUPDATE" />
  <me:StringsProviderSetting ControlID="LtConditionsList" />
  <me:StringsProviderSetting ControlID="LtCurrentConditions" />
  <me:StringsProviderSetting ControlID="BTN_ConditionREMOVESubject" />
  <me:StringsProviderSetting ControlID="chkScanSendersDisplay" />
  <me:StringsProviderSetting ControlID="LtConditionDesc" />
  <me:StringsProviderSetting ControlID="lblSearch" />
  <me:StringsProviderSetting ControlID="lbDescEmailUpload" />
  <me:StringsProviderSetting ControlID="LbImportNote" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="CHK_CCBody" runat="server" /><br />
<asp:Literal ID="LtConditionEntry" runat="server" /><br />
<asp:Literal ID="LtEditCondition" runat="server" /><br />
<asp:TextBox ID="TXB_SubjectCondition" runat="server" /><br />
<input type="button" id="BTN_ConditionAND" runat="server" value="AND" />
<input type="button" id="BTN_ConditionOR" runat="server" value="OR" />
<input type="button" id="BTN_ConditionANDNOT" runat="server" value="AND NOT" />
<input type="button" id="BTN_ConditionORNOT" runat="server" value="OR NOT" /><br />
<asp:Button ID="BTN_ConditionADD" runat="server" Text="Add" OnClick="BTN_ConditionADD_Click" />
<asp:Button ID="BTN_ConditionUPDATE" runat="server" Text="Update" OnClick="BTN_ConditionUPDATE_Click" /><br />
<asp:Literal ID="LtConditionsList" runat="server" /><br />
<asp:Literal ID="LtConditionDesc" runat="server" /><br />
<asp:Label ID="lblSearch" runat="server" /><br />
<asp:TextBox ID="txtSearch" runat="server" />
<asp:Button ID="btnSubjectSearch" runat="server" Text="Search" OnClick="BtnSearchClick" /><br />
<asp:Literal ID="LtCurrentConditions" runat="server" /><br />
<telerik:RadGrid ID="GrdConditionSubjectList" runat="server" AutoGenerateColumns="false" AllowPaging="true" PageSize="20" OnItemDataBound="GrdConditionSubjectList_ItemDataBound" OnDataBound="GrdConditionSubjectList_DataBound" OnPageIndexChanged="GrdConditionList_PageIndexChanged" OnSelectedIndexChanged="GrdConditionList_SelectedIndexChanged">
  <MasterTableView DataKeyNames="Condition">
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedState" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsEnabled" runat="server" Checked='<%# Eval("IsSelected") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridBoundColumn UniqueName="Condition" DataField="Condition" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Button ID="BTN_ConditionREMOVESubject" runat="server" Text="Remove" OnClick="BTN_ConditionREMOVE_Click" />
<asp:Button ID="BtnExportCondition" runat="server" Text="Export" OnClick="BtnExport_Click" /><br />
<asp:Label ID="lbDescEmailUpload" runat="server" /><br />
<asp:FileUpload ID="FuSubjectConditions" runat="server" /><br />
<asp:Label ID="LbConditionSubjectError" runat="server" /><br />
<asp:Button ID="BtnConditionsImport" runat="server" Text="Import" OnClick="BtnConditionsImportClick" /><br />
<asp:Label ID="LbImportNote" runat="server" /><br />
<asp:CheckBox ID="chkScanSendersDisplay" runat="server" /><br />
<asp:Timer ID="TmrUploadSubjectStatus" runat="server" Interval="2000" Enabled="false" OnTick="TmrUploadStatus_Tick" />
<telerik:RadAjaxManagerProxy ID="radAjaxPrxoy" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
