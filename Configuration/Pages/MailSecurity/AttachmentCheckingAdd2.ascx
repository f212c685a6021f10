<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.AttachmentCheckingAdd2" %>
<%-- Actions tab of attachmentchecking.aspx: block, quarantine, delete or move, notify and log. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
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
<asp:RadioButton ID="RB_Delete" runat="server" GroupName="action" />
