<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ContentCheckingAdd3" %>
<%-- Actions tab of contentchecking.aspx: block, quarantine, delete or move, notify and log (RB_Delete,
     which the code names only in its script and neither reads nor writes, is not shown). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtActions" CustomStringID="/ContentCheckingAdd3_ascx.LtActions" />
  <me:StringsProviderSetting ControlID="CHK_Block" CustomStringID="/ContentCheckingAdd3_ascx.CHK_Block" />
  <me:StringsProviderSetting ControlID="RB_Quarantine" CustomStringID="actions.RB_Quarantine" />
  <me:StringsProviderSetting ControlID="RB_DelMail" CustomStringID="actions.RB_DelMail" />
  <me:StringsProviderSetting ControlID="RB_MoveToFolder" CustomStringID="actions.chkMoveToFolder" />
  <me:StringsProviderSetting ControlID="chkAutoSanitize" CustomStringID="/ContentCheckingAdd3_ascx.chkAutoSanitize" />
  <me:StringsProviderSetting ControlID="LtNotificationOptions" CustomStringID="/ContentCheckingAdd3_ascx.LtNotificationOptions" />
  <me:StringsProviderSetting ControlID="CHK_NotifyManager" CustomStringID="/ContentCheckingAdd3_ascx.CHK_NotifyManager" />
  <me:StringsProviderSetting ControlID="CHK_NotifyUser" CustomStringID="/ContentCheckingAdd3_ascx.CHK_NotifyUser" />
  <me:StringsProviderSetting ControlID="LtLoggingOptions" CustomStringID="actions.lblLoggingOptionsHeader" />
  <me:StringsProviderSetting ControlID="CHK_Log" CustomStringID="actions.CHK_Log" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Literal ID="LtActions" runat="server" />
<asp:CheckBox ID="CHK_Block" runat="server" />
<asp:RadioButton ID="RB_Quarantine" runat="server" GroupName="action" />
<asp:RadioButton ID="RB_Delete" runat="server" GroupName="action" Visible="false" />
<asp:RadioButton ID="RB_DelMail" runat="server" GroupName="action" />
<asp:RadioButton ID="RB_MoveToFolder" runat="server" GroupName="action" />
<asp:TextBox ID="TXB_Folder" runat="server" />
<asp:CheckBox ID="chkAutoSanitize" runat="server" />
<asp:Literal ID="LtNotificationOptions" runat="server" />
<asp:CheckBox ID="CHK_NotifyManager" runat="server" />
<asp:CheckBox ID="CHK_NotifyUser" runat="server" />
<asp:Literal ID="LtLoggingOptions" runat="server" />
<asp:CheckBox ID="CHK_Log" runat="server" />
<asp:TextBox ID="TXB_LogFile" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
<input type="hidden" id="logFullPath" runat="server" />
