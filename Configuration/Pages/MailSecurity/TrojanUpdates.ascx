<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.TrojanUpdates" %>
<%-- Updates tab of trojanengine.aspx: automatic updates of the trojan engine and download now. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtAutomaticUpdateOptions" CustomStringID="/BayesianAnalysisUpdates_ascx.lblAutoUpdateOptions" />
  <me:StringsProviderSetting ControlID="LbConfigureUpOpt" CustomStringID="/TrojanUpdates_ascx.LbConfigureUpOpt" />
  <me:StringsProviderSetting ControlID="CHK_CheckForUpdates" CustomStringID="/TrojanUpdates_ascx.CHK_CheckForUpdates" />
  <me:StringsProviderSetting ControlID="LBL_Table1" CustomStringID="/TrojanUpdates_ascx.LBL_Table1" />
  <me:StringsProviderSetting ControlID="LBL_Table2" CustomStringID="/BayesianAnalysisUpdates_ascx.lblHoursTitle" />
  <me:StringsProviderSetting ControlID="LBL_Hrs" CustomStringID="/BayesianAnalysisUpdates_ascx.lbHour" />
  <me:StringsProviderSetting ControlID="LBL_Table3" CustomStringID="/TrojanUpdates_ascx.LBL_Table3" />
  <me:StringsProviderSetting ControlID="LtUpdateOptions" CustomStringID="/BayesianAnalysisUpdates_ascx.lblUpdateOptionsHeader" />
  <me:StringsProviderSetting ControlID="CHK_NotifyOnSuccess" CustomStringID="/BayesianAnalysisUpdates_ascx.chkNotifyOnSuccess" />
  <me:StringsProviderSetting ControlID="lblDownloadDsec" CustomStringID="/BayesianAnalysisUpdates_ascx.lblDownloadDesc" />
  <me:StringsProviderSetting ControlID="BTN_DownloadNow" CustomStringID="/BayesianAnalysisUpdates_ascx.btnDownloadNow" />
  <me:StringsProviderSetting ControlID="LtUpdateStatus" CustomStringID="/TrojanUpdates_ascx.LtUpdateStatus" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Literal ID="LtAutomaticUpdateOptions" runat="server" /><br />
<asp:Label ID="LbConfigureUpOpt" runat="server" /><br />
<asp:CheckBox ID="CHK_CheckForUpdates" runat="server" /><br />
<asp:Label ID="LBL_Table1" runat="server" /><br />
<asp:DropDownList ID="DDL_DLOption" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /></asp:DropDownList><br />
<asp:Label ID="LBL_Table2" runat="server" /><br />
<asp:Label ID="LBL_Hrs" runat="server" /><br />
<asp:TextBox ID="TXB_Frequency" runat="server" /><br />
<asp:Label ID="LBL_Table3" runat="server" /><br />
<asp:Label ID="LBL_LastUpdate" runat="server" /><br />
<asp:Literal ID="LtUpdateOptions" runat="server" /><br />
<asp:CheckBox ID="CHK_NotifyOnSuccess" runat="server" /><br />
<asp:Label ID="lblDownloadDsec" runat="server" /><br />
<asp:Button ID="BTN_DownloadNow" runat="server" OnClick="BTN_DownloadNow_Click" /><br />
<asp:Literal ID="LtUpdateStatus" runat="server" /><br />
<asp:Label ID="lbUpdateStatus" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<asp:Timer ID="tmrUpdateStatus" runat="server" Enabled="false" Interval="5000" OnTick="tmrUpdateStatus_Tick" />
