<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpoofingGeneral" %>
<%-- General tab of AntiSpoofing.aspx: on/off, perimeter servers, authenticated connections, and the SMTP servers
     allowed to send for the local domains (kept in view state until Apply). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LbAntiSpoofDesc" />
  <me:StringsProviderSetting ControlID="lblOptionsHeader" />
  <me:StringsProviderSetting ControlID="CbEnableAntiSpoofing" />
  <me:StringsProviderSetting ControlID="CbEnableGetFromPermServer" />
  <me:StringsProviderSetting ControlID="CbAllowAuthenticatedConnections" />
  <me:StringsProviderSetting ControlID="LbIpAddHeader" />
  <me:StringsProviderSetting ControlID="LbSmtpServer" />
  <me:StringsProviderSetting ControlID="LbSmtpDesc" />
  <me:StringsProviderSetting ControlID="BtnAddSmtpServer" />
  <me:StringsProviderSetting ControlID="lbIpListHeader" />
  <me:StringsProviderSetting ControlID="BtnRemoveIp" />
</me:MEStringsProvider>
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Label ID="LbAntiSpoofDesc" runat="server" /><br />
<asp:Label ID="lblOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="CbEnableAntiSpoofing" runat="server" /><br />
<asp:CheckBox ID="CbEnableGetFromPermServer" runat="server" /><br />
<asp:CheckBox ID="CbAllowAuthenticatedConnections" runat="server" /><br />
<asp:Label ID="LbIpAddHeader" runat="server" /><br />
<asp:Label ID="LbSmtpServer" runat="server" /> <asp:TextBox ID="TxtSmtpServer" runat="server" />
<asp:Label ID="LbSmtpDesc" runat="server" /> <asp:TextBox ID="TxtSmtpDesc" runat="server" />
<asp:Button ID="BtnAddSmtpServer" runat="server" Text="Add" OnClick="BtnAddSmtpServer_Click" /><br />
<asp:Label ID="lbIpListHeader" runat="server" />
<telerik:RadGrid ID="GrdAuthIpAdd" runat="server" AutoGenerateColumns="false" OnItemDataBound="GrdAuthIpAdd_ItemDataBound">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="CbHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedState" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="CbIpItem" runat="server" Checked='<%# Eval("IsSelected") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridBoundColumn UniqueName="IpAddress" DataField="IpAddress" />
      <telerik:GridBoundColumn UniqueName="Description" DataField="Description" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid>
<asp:Button ID="BtnRemoveIp" runat="server" Text="Remove" OnClick="BtnRemoveIp_Click" />
<asp:Literal ID="SuffixContainer" runat="server" />
