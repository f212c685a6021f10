<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpamSettingsPublicFolder" %>
<%-- Public folder scanning tab of AntiSpamSettings.aspx: how spam dropped in public folders is collected (IMAP, WebDAV,
     Web Services; MAPI only with Exchange 2003), with tests and "scan now". --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblPublicFolderHeader" />
  <me:StringsProviderSetting ControlID="chkEnabled" />
  <me:StringsProviderSetting ControlID="lblIntervalTitle" />
  <me:StringsProviderSetting ControlID="LbIntervalUnit" />
  <me:StringsProviderSetting ControlID="lblPublicFoldersVia" />
  <me:StringsProviderSetting ControlID="lblIMAPHeader" />
  <me:StringsProviderSetting ControlID="lblIMAPServerTitle" />
  <me:StringsProviderSetting ControlID="lblIMAPPortTitle" />
  <me:StringsProviderSetting ControlID="chkIMAPSSL" />
  <me:StringsProviderSetting ControlID="lblIMAPUserTitle" />
  <me:StringsProviderSetting ControlID="lblIMAPPasswordTitle" />
  <me:StringsProviderSetting ControlID="lblIMAPTest" />
  <me:StringsProviderSetting ControlID="lblIMAPNote" />
  <me:StringsProviderSetting ControlID="lblWebDAVHeader" />
  <me:StringsProviderSetting ControlID="lblWebDavServerTitle" />
  <me:StringsProviderSetting ControlID="lblWebDAVPortTitle" />
  <me:StringsProviderSetting ControlID="chkWebDAVSSL" />
  <me:StringsProviderSetting ControlID="lblWebDAVDomainTitle" />
  <me:StringsProviderSetting ControlID="lblWebDAVUsernameTitle" />
  <me:StringsProviderSetting ControlID="lblWebDAVPasswordTitle" />
  <me:StringsProviderSetting ControlID="lblWebDAVURLTitle" />
  <me:StringsProviderSetting ControlID="lblWebDAVTest" />
  <me:StringsProviderSetting ControlID="lblWebDevNote" />
  <me:StringsProviderSetting ControlID="lblWebServicesHeader" />
  <me:StringsProviderSetting ControlID="lblWebServicesServerTitle" />
  <me:StringsProviderSetting ControlID="lblWebServicesPortTitle" />
  <me:StringsProviderSetting ControlID="chkWebServicesSSL" />
  <me:StringsProviderSetting ControlID="lblWebServicesDomainTitle" />
  <me:StringsProviderSetting ControlID="lblWebServicesUsernameTitle" />
  <me:StringsProviderSetting ControlID="lblWebServicesPasswordTitle" />
  <me:StringsProviderSetting ControlID="lblWebServicesURLTitle" />
  <me:StringsProviderSetting ControlID="lblWebServicesTest" />
  <me:StringsProviderSetting ControlID="lblWebServicesNote" />
  <me:StringsProviderSetting ControlID="lblSpamTagNote" />
  <me:StringsProviderSetting ControlID="lblDAVUrlPart" />
  <me:StringsProviderSetting ControlID="lblServicesUrlPart" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Panel ID="PN_Languages" runat="server">
  <asp:Label ID="lblPublicFolderHeader" runat="server" /><br />
  <asp:CheckBox ID="chkEnabled" runat="server" /><br />
  <asp:Label ID="lblIntervalTitle" runat="server" /> <asp:TextBox ID="txtInterval" runat="server" /> <asp:Label ID="LbIntervalUnit" runat="server" /><br />
  <asp:Label ID="lblPublicFoldersVia" runat="server" /> <asp:DropDownList ID="ddlPublicFolderPolling" runat="server"><asp:ListItem Value="MAPI" /><asp:ListItem Value="IMAP" /><asp:ListItem Value="WebDAV" /><asp:ListItem Value="Web Services" /></asp:DropDownList> <asp:Button ID="btnScan" runat="server" Text="Test" OnClick="btnScan_Click" /> <asp:Label ID="lblScanResult" runat="server" /><br />
  <table id="tblIMAP"><tr><td>
  <asp:Label ID="lblIMAPHeader" runat="server" /><br />
  <asp:Label ID="lblIMAPServerTitle" runat="server" /> <asp:TextBox ID="txtIMAPServer" runat="server" /><br />
  <asp:Label ID="lblIMAPPortTitle" runat="server" /> <asp:TextBox ID="txtIMAPPort" runat="server" /> <asp:CheckBox ID="chkIMAPSSL" runat="server" /><br />
  <asp:Label ID="lblIMAPUserTitle" runat="server" /> <asp:TextBox ID="txtIMAPUsername" runat="server" /><br />
  <asp:Label ID="lblIMAPPasswordTitle" runat="server" /> <asp:TextBox ID="txtIMAPPassword" runat="server" TextMode="Password" /><br />
  <asp:Label ID="lblIMAPTest" runat="server" /> <asp:Button ID="btnTestIMAP" runat="server" Text="Test" OnClick="btnTestIMAP_Click" /><br />
  <asp:Label ID="lblIMAPNote" runat="server" /><br />
  </td></tr></table>
  <table id="tblWebDAV"><tr><td>
  <asp:Label ID="lblWebDAVHeader" runat="server" /><br />
  <asp:Label ID="lblWebDavServerTitle" runat="server" /> <asp:TextBox ID="txtWebDAVServer" runat="server" /><br />
  <asp:Label ID="lblWebDAVPortTitle" runat="server" /> <asp:TextBox ID="txtWebDAVPort" runat="server" /> <asp:CheckBox ID="chkWebDAVSSL" runat="server" /><br />
  <asp:Label ID="lblWebDAVDomainTitle" runat="server" /> <asp:TextBox ID="txtWebDAVDomain" runat="server" /><br />
  <asp:Label ID="lblWebDAVUsernameTitle" runat="server" /> <asp:TextBox ID="txtWebDAVUsername" runat="server" /><br />
  <asp:Label ID="lblWebDAVPasswordTitle" runat="server" /> <asp:TextBox ID="txtWebDAVPassword" runat="server" TextMode="Password" /><br />
  <asp:Label ID="lblWebDAVURLTitle" runat="server" /> <asp:Label ID="lblDAVUrlPart" runat="server" /> <asp:TextBox ID="txtWebDAVURL" runat="server" /><br />
  <asp:Label ID="lblWebDAVTest" runat="server" /> <asp:Button ID="btnTextWebDAV" runat="server" Text="Test" OnClick="btnTextWebDAV_Click" /><br />
  <asp:Label ID="lblWebDevNote" runat="server" /><br />
  </td></tr></table>
  <table id="tblWebServices"><tr><td>
  <asp:Label ID="lblWebServicesHeader" runat="server" /><br />
  <asp:Label ID="lblWebServicesServerTitle" runat="server" /> <asp:TextBox ID="txtWebServicesServer" runat="server" /><br />
  <asp:Label ID="lblWebServicesPortTitle" runat="server" /> <asp:TextBox ID="txtWebServicesPort" runat="server" /> <asp:CheckBox ID="chkWebServicesSSL" runat="server" /><br />
  <asp:Label ID="lblWebServicesDomainTitle" runat="server" /> <asp:TextBox ID="txtWebServicesDomain" runat="server" /><br />
  <asp:Label ID="lblWebServicesUsernameTitle" runat="server" /> <asp:TextBox ID="txtWebServicesUsername" runat="server" /><br />
  <asp:Label ID="lblWebServicesPasswordTitle" runat="server" /> <asp:TextBox ID="txtWebServicesPassword" runat="server" TextMode="Password" /><br />
  <asp:Label ID="lblWebServicesURLTitle" runat="server" /> <asp:Label ID="lblServicesUrlPart" runat="server" /> <asp:TextBox ID="txtWebServicesURL" runat="server" /><br />
  <asp:Label ID="lblWebServicesTest" runat="server" /> <asp:Button ID="btnTextWebServices" runat="server" Text="Test" OnClick="btnTextWebServices_Click" /><br />
  <asp:Label ID="lblWebServicesNote" runat="server" /><br />
  </td></tr></table>
  <asp:Label ID="lblSpamTagNote" runat="server" /><br />
</asp:Panel>
<asp:Label ID="SuffixContainer" runat="server" />
