<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ContentCheckingAdd2" %>
<%-- Subject tab of contentchecking.aspx: subject keyword conditions (AND/OR/AND NOT/OR NOT), their import and export. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkCCSubject" CustomStringID="/ContentCheckingAdd2_ascx.chkCCSubject" />
  <me:StringsProviderSetting ControlID="LtConditionEntry" CustomStringID="/ContentCheckingAdd2_ascx.LtConditionEntry" />
  <me:StringsProviderSetting ControlID="LtEditCondition" CustomStringID="/ContentCheckingAdd2_ascx.LtEditCondition" />
  <me:StringsProviderSetting ControlID="BTN_Add" CustomStringID="/ContentCheckingAdd2_ascx.BTN_Add" />
  <me:StringsProviderSetting ControlID="BTN_ConditionUPDATE" CustomStringID="/ContentCheckingAdd2_ascx.BTN_ConditionUPDATE" />
  <me:StringsProviderSetting ControlID="LtCurrentConditions" CustomStringID="/ContentCheckingAdd2_ascx.LtCurrentConditions" />
  <me:StringsProviderSetting ControlID="BTN_Remove" CustomStringID="/ContentCheckingAdd2_ascx.BTN_Remove" />
  <me:StringsProviderSetting ControlID="BtnExportKeywords" CustomStringID="/ContentCheckingAdd2_ascx.BtnExportKeywords" />
  <me:StringsProviderSetting ControlID="lbDescEmailUpload" CustomStringID="/ContentCheckingAdd2_ascx.lbDescEmailUpload" />
  <me:StringsProviderSetting ControlID="BtnImportKeywords" CustomStringID="/ContentCheckingAdd2_ascx.BtnImportKeywords" />
  <me:StringsProviderSetting ControlID="LtOptions" CustomStringID="/ContentCheckingAdd2_ascx.LtOptions" />
  <me:StringsProviderSetting ControlID="chkWholeWordsSubj" CustomStringID="/ContentCheckingAdd2_ascx.chkWholeWordsSubj" />
  <me:StringsProviderSetting ControlID="chkDisplayName" CustomStringID="/ContentCheckingAdd2_ascx.chkDisplayName" />
  <me:StringsProviderSetting ControlID="lblKeywords" CustomStringID="/ContentCheckingAdd2_ascx.lblKeywords" />
  <me:StringsProviderSetting ControlID="LbImportNote" CustomStringID="/ContentCheckingAdd2_ascx.LbImportNote" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkCCSubject" runat="server" />
<asp:Literal ID="LtConditionEntry" runat="server" />
<asp:Literal ID="LtEditCondition" runat="server" />
<asp:TextBox ID="TXB_SubjectCondition" runat="server" />
<input type="button" id="BTN_ConditionAND" runat="server" value="AND" />
<input type="button" id="BTN_ConditionOR" runat="server" value="OR" />
<input type="button" id="BTN_ConditionANDNOT" runat="server" value="AND NOT" />
<input type="button" id="BTN_ConditionORNOT" runat="server" value="OR NOT" />
<asp:Button ID="BTN_Add" runat="server" OnClick="BTN_Add_Click" />
<asp:Button ID="BTN_ConditionUPDATE" runat="server" OnClick="BTN_ConditionUPDATE_Click" />
<asp:Literal ID="LtBlockInst" runat="server" />
<asp:Label ID="lblKeywords" runat="server" />
<asp:Literal ID="LtCurrentConditions" runat="server" />
<telerik:RadGrid ID="GrdConditionSubjectList" runat="server" AutoGenerateColumns="false" OnNeedDataSource="GrdConditionSubjectList_NeedDataSource" OnSelectedIndexChanged="GrdConditionList_SelectedIndexChanged">
  <MasterTableView DataKeyNames="Word,Operand">
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select"><ItemTemplate><asp:CheckBox ID="chkIsEnabled" runat="server" Checked='<%# Eval("IsSelected") %>' /></ItemTemplate></telerik:GridTemplateColumn>
      <telerik:GridBoundColumn DataField="Word" UniqueName="Word" />
      <telerik:GridBoundColumn DataField="Operand" UniqueName="Operand" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid>
<asp:Button ID="BTN_Remove" runat="server" OnClick="BTN_Remove_Click" />
<asp:Button ID="BtnExportKeywords" runat="server" OnClick="BtnExportKeywordsClick" />
<asp:Label ID="lbDescEmailUpload" runat="server" />
<asp:FileUpload ID="FuSubjectConditions" runat="server" />
<asp:Label ID="LbErrorSubject" runat="server" />
<asp:Button ID="BtnImportKeywords" runat="server" OnClick="BtnImportKeywordsClick" />
<asp:Label ID="LbImportNote" runat="server" />
<asp:Literal ID="LtOptions" runat="server" />
<asp:CheckBox ID="chkWholeWordsSubj" runat="server" />
<asp:CheckBox ID="chkDisplayName" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
<asp:Timer ID="TmrUploadStatusSubject" runat="server" Enabled="false" OnTick="TmrUploadStatus_Tick" />
<telerik:RadAjaxManagerProxy ID="radAjaxPrxoy" runat="server" />
