<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.BayesianAnalysisUpdates" %>
<%-- Updates tab of BayesianAnalysis.aspx: automatic download of the spam profile, notifications, last attempt and download now. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblAutoUpdateOptions" />
  <me:StringsProviderSetting ControlID="lblDesc" />
  <me:StringsProviderSetting ControlID="chkCheckForUpdates" />
  <me:StringsProviderSetting ControlID="lblHoursTitle" />
  <me:StringsProviderSetting ControlID="lbHour" />
  <me:StringsProviderSetting ControlID="lblUpdateOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkNotifyOnSuccess" />
  <me:StringsProviderSetting ControlID="chkNotifyOnFailure" />
  <me:StringsProviderSetting ControlID="lblAttemptDateTitle" />
  <me:StringsProviderSetting ControlID="lblAttemptResultTitle" />
  <me:StringsProviderSetting ControlID="lblVersionTitle" />
  <me:StringsProviderSetting ControlID="lblDownloadDesc" />
  <me:StringsProviderSetting ControlID="btnDownloadNow" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblAutoUpdateOptions" runat="server" /><br />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:CheckBox ID="chkCheckForUpdates" runat="server" /><br />
<asp:Label ID="lblHoursTitle" runat="server" /><br />
<asp:TextBox ID="txtInterval" runat="server" /><br />
<asp:Label ID="lbHour" runat="server" /><br />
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
<asp:Button ID="btnDownloadNow" runat="server" Text="Download now" OnClick="btnDownloadNow_Click" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
