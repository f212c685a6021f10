<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AdvancedFilteringActions" %>
<%-- Actions tab of advancedfiltering.aspx: block, quarantine, delete or move, notify and log (rbDelete, which the code names
     only in its script and neither reads nor writes, is not shown). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtActions" CustomStringID="/ContentCheckingAdd3_ascx.LtActions" />
  <me:StringsProviderSetting ControlID="chkBlock" CustomStringID="/ContentCheckingAdd3_ascx.CHK_Block" />
  <me:StringsProviderSetting ControlID="rbQuarantine" CustomStringID="actions.RB_Quarantine" />
  <me:StringsProviderSetting ControlID="rbDelMail" CustomStringID="actions.RB_DelMail" />
  <me:StringsProviderSetting ControlID="rbMoveToFolder" CustomStringID="actions.chkMoveToFolder" />
  <me:StringsProviderSetting ControlID="chkAutoSanitize" CustomStringID="/ContentCheckingAdd3_ascx.chkAutoSanitize" />
  <me:StringsProviderSetting ControlID="LtNotifOptions" CustomStringID="/ContentCheckingAdd3_ascx.LtNotificationOptions" />
  <me:StringsProviderSetting ControlID="chkNotifyManager" CustomStringID="/ContentCheckingAdd3_ascx.CHK_NotifyManager" />
  <me:StringsProviderSetting ControlID="chkNotifyUser" CustomStringID="/ContentCheckingAdd3_ascx.CHK_NotifyUser" />
  <me:StringsProviderSetting ControlID="LtLoggingOptions" CustomStringID="actions.lblLoggingOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkLog" CustomStringID="actions.CHK_Log" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Literal ID="LtActions" runat="server" />
<asp:CheckBox ID="chkBlock" runat="server" />
<asp:RadioButton ID="rbQuarantine" runat="server" GroupName="action" />
<asp:RadioButton ID="rbDelMail" runat="server" GroupName="action" />
<asp:RadioButton ID="rbMoveToFolder" runat="server" GroupName="action" />
<asp:TextBox ID="txtFolder" runat="server" />
<asp:CheckBox ID="chkAutoSanitize" runat="server" />
<asp:RadioButton ID="rbDelete" runat="server" GroupName="action" Visible="false" />
<asp:Literal ID="LtNotifOptions" runat="server" />
<asp:CheckBox ID="chkNotifyManager" runat="server" />
<asp:CheckBox ID="chkNotifyUser" runat="server" />
<asp:Literal ID="LtLoggingOptions" runat="server" />
<asp:CheckBox ID="chkLog" runat="server" />
<asp:TextBox ID="txtLogFile" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
<input type="hidden" id="logFullPath" runat="server" />
