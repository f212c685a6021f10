<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.VirusActions" %>
<%-- Actions tab of virusscan.aspx. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:RadioButton ID="RB_Delete" runat="server" GroupName="action" /><br />
<asp:CheckBox ID="CHK_NotifyUser" runat="server" /><br />
<asp:CheckBox ID="CHK_NotifyAdmin" runat="server" /><br />
<asp:Label ID="LBL_Desc" runat="server" /><br />
<asp:CheckBox ID="CHK_Log" runat="server" /><br />
<asp:TextBox ID="TXB_LogFile" runat="server" /><br />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<asp:CheckBox ID="chkAutoSanitize" runat="server" /><br />
<asp:Label ID="LBL_ScanInternalNote" runat="server" /><br />
<asp:RadioButton ID="RB_Quarantine" runat="server" GroupName="action" /><br />
