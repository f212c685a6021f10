<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.AttachmentCheckingAdd2" %>
<%-- Actions tab of attachmentchecking.aspx: block, quarantine, delete or move, notify and log (RB_Delete,
     which the code names only in its script and neither reads nor writes, is not shown). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="CHK_Block" CustomStringID="/AttachmentCheckingAdd2_ascx.CHK_Block" />
  <me:StringsProviderSetting ControlID="RB_Quarantine" CustomStringID="actions.RB_Quarantine" />
  <me:StringsProviderSetting ControlID="RB_DelMail" CustomStringID="actions.RB_DelMail" />
  <me:StringsProviderSetting ControlID="RB_MoveToFolder" CustomStringID="actions.chkMoveToFolder" />
  <me:StringsProviderSetting ControlID="chkAutoSanitize" CustomStringID="/AttachmentCheckingAdd2_ascx.chkAutoSanitize" />
  <me:StringsProviderSetting ControlID="CHK_Log" CustomStringID="actions.CHK_Log" />
  <me:StringsProviderSetting ControlID="CHK_NotifyUser" CustomStringID="/AttachmentCheckingAdd2_ascx.CHK_NotifyUser" />
  <me:StringsProviderSetting ControlID="CHK_NotifyManager" CustomStringID="/AttachmentCheckingAdd2_ascx.CHK_NotifyManager" />
</me:MEStringsProvider>
<asp:CheckBox ID="CHK_Block" runat="server" />
<asp:RadioButton ID="RB_Quarantine" runat="server" GroupName="action" />
<asp:RadioButton ID="RB_DelMail" runat="server" GroupName="action" />
<asp:RadioButton ID="RB_MoveToFolder" runat="server" GroupName="action" />
<asp:CheckBox ID="chkAutoSanitize" runat="server" />
<asp:TextBox ID="TXB_Folder" runat="server" />
<asp:CheckBox ID="CHK_Log" runat="server" />
<asp:TextBox ID="TXB_LogFile" runat="server" />
<asp:CheckBox ID="CHK_NotifyUser" runat="server" />
<asp:CheckBox ID="CHK_NotifyManager" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
<asp:RadioButton ID="RB_Delete" runat="server" GroupName="action" Visible="false" />
