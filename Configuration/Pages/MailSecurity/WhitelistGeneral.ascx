<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.WhitelistGeneral" %>
<%-- Whitelist tab of Whitelist.aspx: the global whitelist (list, search, add, remove, import with its status timer, export). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkWhitelistEnabled" />
  <me:StringsProviderSetting ControlID="lblWhitelistEntryHeader" />
  <me:StringsProviderSetting ControlID="lblEmailDomainTitle" />
  <me:StringsProviderSetting ControlID="lblEmailTypeTitle" />
  <me:StringsProviderSetting ControlID="lblDescTitle" />
  <me:StringsProviderSetting ControlID="btnAddDomain" />
  <me:StringsProviderSetting ControlID="lblWhitelistHeader" />
  <me:StringsProviderSetting ControlID="btnSearch" />
  <me:StringsProviderSetting ControlID="btnRemove" />
  <me:StringsProviderSetting ControlID="btnExport" />
  <me:StringsProviderSetting ControlID="btnImport" />
  <me:StringsProviderSetting ControlID="LbImportNote" />
  <me:StringsProviderSetting ControlID="lblSearch" />
  <me:StringsProviderSetting ControlID="lbDescEmailUpload" />
  <me:StringsProviderSetting ControlID="lbLegend" />
  <me:StringsProviderSetting ControlID="lblEmail" />
  <me:StringsProviderSetting ControlID="lblMIME" />
  <me:StringsProviderSetting ControlID="lblSMTP" />
  <me:StringsProviderSetting ControlID="lblSender" />
  <me:StringsProviderSetting ControlID="lblRecipient" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Literal ID="LtForJs" runat="server" />
<asp:CheckBox ID="chkWhitelistEnabled" runat="server" onclick="setGeneralEnabled();" /><br />
<table id="tblWhitelistEntry"><tr><td>
<asp:Label ID="lblWhitelistEntryHeader" runat="server" /><br />
<asp:Label ID="lblEmailDomainTitle" runat="server" /><br />
<asp:TextBox ID="txtDomain" runat="server" /><br />
<asp:Label ID="lblEmailTypeTitle" runat="server" /><br />
<asp:DropDownList ID="dllEmailType" runat="server"><asp:ListItem Value="Check recipient" /><asp:ListItem Value="Check sender" /><asp:ListItem Value="Check MIME recipient only" /><asp:ListItem Value="Check MIME sender only" /><asp:ListItem Value="Check SMTP recipient only" /><asp:ListItem Value="Check SMTP sender only" /></asp:DropDownList><br />
<asp:Label ID="lblDescTitle" runat="server" /><br />
<asp:TextBox ID="txtDescription" runat="server" /><br />
<asp:Label ID="lblAddError" runat="server" /><br />
<asp:Label ID="LbWhiteListGeneralAdd" runat="server" /><br />
<asp:Button ID="btnAddDomain" runat="server" Text="Add" OnClick="BtnAddDomainClick" /><br />
</td></tr></table>
<table id="tblWhitelist"><tr><td>
<asp:Label ID="lblWhitelistHeader" runat="server" /><br />
<asp:Label ID="lblSearch" runat="server" /><br />
<asp:TextBox ID="txtSearch" runat="server" /><br />
<asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="BtnSearchClick" /><br />
<telerik:RadGrid ID="grdRules" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="20" OnItemDataBound="GrdRulesItemDataBound" OnDataBound="grdRules_DataBound" OnPageIndexChanged="GrdRulesPageIndexChanged">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedState" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsEnabled" runat="server" Checked='<%# Eval("IsSelected") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridBoundColumn UniqueName="EmailType" DataField="EmailType" />
      <telerik:GridBoundColumn UniqueName="Email" DataField="Email" />
      <telerik:GridBoundColumn UniqueName="Description" DataField="Description" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Label ID="LbWhiteListGeneralRemove" runat="server" /><br />
<asp:Button ID="btnRemove" runat="server" Text="Remove" OnClick="BtnRemoveClick" />
<input type="submit" id="btnShowStats" runat="server" value="Statistics" onserverclick="btnShowStats_Click" /><br />
<asp:Button ID="btnExport" runat="server" Text="Export" OnClientClick="window.open('WhitelistExport.aspx'); return false;" /><br />
<asp:Label ID="lbDescEmailUpload" runat="server" /><br />
<asp:FileUpload ID="FuWhitelist" runat="server" /><br />
<asp:Label ID="LbWhiteListGeneralImport" runat="server" /><br />
<asp:Button ID="btnImport" runat="server" Text="Import" OnClick="BtnImportClick" /><br />
</td></tr></table>
<asp:Label ID="LbImportNote" runat="server" /><br />
<asp:Label ID="lbLegend" runat="server" /><br />
<asp:Label ID="lblEmail" runat="server" /><br />
<asp:Label ID="lblMIME" runat="server" /><br />
<asp:Label ID="lblSMTP" runat="server" /><br />
<asp:Label ID="lblSender" runat="server" /><br />
<asp:Label ID="lblRecipient" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<asp:Timer ID="TmrUploadStatus" runat="server" Interval="2000" Enabled="false" OnTick="TmrUploadStatus_Tick" /><br />
