<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.PhishingUpdates" %>
<%-- Updates tab of Phishing.aspx: automatic phishing list updates, notifications, last attempt and download now. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblAutoUpdateHeader" />
  <me:StringsProviderSetting ControlID="lblAutoUpdateOptionsDesc" />
  <me:StringsProviderSetting ControlID="chkCheckForUpdates" />
  <me:StringsProviderSetting ControlID="lbUpdateUnit" />
  <me:StringsProviderSetting ControlID="lblUpdateOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkNotifyOnSuccess" />
  <me:StringsProviderSetting ControlID="chkNotifyOnFailure" />
  <me:StringsProviderSetting ControlID="lblAttemptDateTitle" />
  <me:StringsProviderSetting ControlID="lblAttemptResultTitle" />
  <me:StringsProviderSetting ControlID="lblVersionTitle" />
  <me:StringsProviderSetting ControlID="btnDownloadNow" />
  <me:StringsProviderSetting ControlID="lblMins" />
  <me:StringsProviderSetting ControlID="lblDownloadDesc" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblAutoUpdateHeader" runat="server" /><br />
<asp:Label ID="lblAutoUpdateOptionsDesc" runat="server" /><br />
<asp:CheckBox ID="chkCheckForUpdates" runat="server" /><br />
<asp:Label ID="lblMins" runat="server" /><br />
<asp:TextBox ID="TXB_Frequency" runat="server" /><br />
<asp:Label ID="lbUpdateUnit" runat="server" /><br />
<asp:Label ID="lblUpdateOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="chkNotifyOnSuccess" runat="server" /><br />
<asp:CheckBox ID="chkNotifyOnFailure" runat="server" /><br />
<asp:Label ID="lblAttemptDateTitle" runat="server" /><br />
<asp:Label ID="lblAttemptDate" runat="server" /><br />
<asp:Label ID="lblAttemptResultTitle" runat="server" /><br />
<asp:Label ID="lblAttemptResult" runat="server" /><br />
<asp:Label ID="lblVersionTitle" runat="server" /><br />
<asp:Label ID="lblVersion" runat="server" /><br />
<asp:Label ID="lblDownloadDesc" runat="server" /><br />
<asp:Button ID="btnDownloadNow" runat="server" Text="Download now" OnClick="BTN_DownloadNow_Click" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
