<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ContentCheckingAdd3" %>
<%-- Actions tab of contentchecking.aspx: block, quarantine, delete or move, notify and log. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Literal ID="LtActions" runat="server" />
<asp:CheckBox ID="CHK_Block" runat="server" />
<asp:RadioButton ID="RB_Quarantine" runat="server" GroupName="action" />
<asp:RadioButton ID="RB_Delete" runat="server" GroupName="action" />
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
