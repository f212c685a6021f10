<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.Updates31" %>
<%-- Updates tab of general.aspx: update server and proxy. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LBL_ProxyTitle" />
  <me:StringsProviderSetting ControlID="CHK_EnableProxy" />
  <me:StringsProviderSetting ControlID="LBL_ProxyServer" />
  <me:StringsProviderSetting ControlID="LBL_ProxyPort" />
  <me:StringsProviderSetting ControlID="LBL_ProxyAuthTitle" />
  <me:StringsProviderSetting ControlID="LBL_ProxyAuthDesc1" />
  <me:StringsProviderSetting ControlID="CHK_ProxyAuthEnabled" />
  <me:StringsProviderSetting ControlID="LBL_ProxyUser" />
  <me:StringsProviderSetting ControlID="LBL_ProxyPassword" />
  <me:StringsProviderSetting ControlID="LBL_PwNote" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:DropDownList ID="DDL_Servers" runat="server" /><br />
<asp:Label ID="LBL_ProxyTitle" runat="server" /><br />
<asp:CheckBox ID="CHK_EnableProxy" runat="server" /><br />
<asp:Label ID="LBL_ProxyServer" runat="server" /> <asp:TextBox ID="TXB_ProxyServer" runat="server" />
<asp:Label ID="LBL_ProxyPort" runat="server" /> <asp:TextBox ID="TXB_ProxyPort" runat="server" Columns="6" /><br />
<asp:Label ID="LBL_ProxyAuthTitle" runat="server" /><br />
<asp:Label ID="LBL_ProxyAuthDesc1" runat="server" /><br />
<asp:CheckBox ID="CHK_ProxyAuthEnabled" runat="server" /><br />
<asp:Label ID="LBL_ProxyUser" runat="server" /> <asp:TextBox ID="TXB_ProxyUser" runat="server" /><br />
<asp:Label ID="LBL_ProxyPassword" runat="server" /> <asp:TextBox ID="TXB_ProxyPassword" runat="server" TextMode="Password" /> <asp:Label ID="LBL_PwNote" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
