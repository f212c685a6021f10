<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.WhitelistAuto" %>
<%-- Auto whitelist tab of Whitelist.aspx: auto whitelist options and its list (search, remove, clear). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblAutoWhitelistOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkAutoWhitelistEnabled" />
  <me:StringsProviderSetting ControlID="lblDesc" />
  <me:StringsProviderSetting ControlID="lblMaximumEntriesTitle" />
  <me:StringsProviderSetting ControlID="chkAutoWhitelistFilteringEnabled" />
  <me:StringsProviderSetting ControlID="lblProcessAutoWhitelistTitle" />
  <me:StringsProviderSetting ControlID="lblAutoWhitelistHeader" />
  <me:StringsProviderSetting ControlID="btnSearchAuto" />
  <me:StringsProviderSetting ControlID="btnRemoveAuto" />
  <me:StringsProviderSetting ControlID="btnClearAuto" />
  <me:StringsProviderSetting ControlID="lblSearch" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblAutoWhitelistOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="chkAutoWhitelistEnabled" runat="server" /><br />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:Label ID="lblMaximumEntriesTitle" runat="server" /> <asp:TextBox ID="txtMaximumEntries" runat="server" /> <asp:Label ID="lblAutoWhitelistCount" runat="server" /><br />
<asp:CheckBox ID="chkAutoWhitelistFilteringEnabled" runat="server" /><br />
<asp:Label ID="lblProcessAutoWhitelistTitle" runat="server" /><br />
<asp:Label ID="lblAutoWhitelistHeader" runat="server" /><br />
<asp:Label ID="lblSearch" runat="server" /> <asp:TextBox ID="txtSearch" runat="server" />
<asp:Button ID="btnSearchAuto" runat="server" Text="Search" OnClick="BtnSearchClick" /><br />
<telerik:RadGrid ID="grdRulesAuto" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="20" OnItemDataBound="GrdRulesItemDataBound" OnPageIndexChanged="GrdRulesPageIndexChanged">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkHeaderAuto" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedState" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsEnabledAuto" runat="server" Checked='<%# Eval("IsSelected") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridBoundColumn UniqueName="Email" DataField="Email" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Label ID="LbWhitelistAutoRemove" runat="server" /><br />
<asp:Button ID="btnRemoveAuto" runat="server" Text="Remove" OnClick="BtnRemoveClick" />
<asp:Button ID="btnClearAuto" runat="server" Text="Clear" OnClick="BtnClearClick" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
