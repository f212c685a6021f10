<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.BlocklistPersonal" %>
<%-- Personal blocklist tab of Blocklist.aspx (shown only when users come from Active Directory): each user's blocked senders. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkPersonalizedBlocklistEnabled" />
  <me:StringsProviderSetting ControlID="lblPwblHeader" />
  <me:StringsProviderSetting ControlID="btnRemovePersonal" />
  <me:StringsProviderSetting ControlID="lblUser" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkPersonalizedBlocklistEnabled" runat="server" /><br />
<asp:Label ID="lblPwblHeader" runat="server" /><br />
<asp:Label ID="lblUser" runat="server" /><br />
<asp:DropDownList ID="ddlPersonalUsers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlPersonalUsers_SelectedIndexChanged"></asp:DropDownList><br />
<asp:Button ID="btnRemovePersonal" runat="server" Text="Remove" OnClick="btnRemovePersonal_Click" /><br />
<telerik:RadGrid ID="grdRulesPersonal" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowCustomPaging="true" PageSize="20" OnItemDataBound="grdRulesPersonal_ItemDataBound" OnDataBound="grdRulesPersonal_DataBound" OnPageIndexChanged="grdRulesPersonal_PageIndexChanged">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkPersonalHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedStatePersonal" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsPersonalEnabled" runat="server" /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridBoundColumn UniqueName="SID" DataField="SID" Visible="false" />
      <telerik:GridBoundColumn UniqueName="User" DataField="User" />
      <telerik:GridBoundColumn UniqueName="BlocklistedEmail" DataField="BlocklistedEmail" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
