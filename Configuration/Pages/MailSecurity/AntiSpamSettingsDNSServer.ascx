<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpamSettingsDNSServer" %>
<%-- DNS server tab of AntiSpamSettings.aspx: the system's DNS server or a given one, with a test. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDNSHeader" />
  <me:StringsProviderSetting ControlID="rdbDefaultDNS" />
  <me:StringsProviderSetting ControlID="rdbSpecifiedDNS" />
  <me:StringsProviderSetting ControlID="btnTestDNS" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Panel ID="PN_Languages" runat="server">
  <asp:Label ID="lblDNSHeader" runat="server" /><br />
  <asp:RadioButton ID="rdbDefaultDNS" runat="server" GroupName="dns" onclick="setDNSServerEnabled();" /><br />
  <asp:RadioButton ID="rdbSpecifiedDNS" runat="server" GroupName="dns" onclick="setDNSServerEnabled();" /> <asp:TextBox ID="txtDNSServer" runat="server" />
  <asp:Button ID="btnTestDNS" runat="server" Text="Test" OnClick="btnTestDNS_Click" /> <asp:Label ID="lblTestResult" runat="server" />
</asp:Panel>
<asp:Label ID="SuffixContainer" runat="server" />
