<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AdvancedFilteringActions" %>
<%-- Actions tab of advancedfiltering.aspx: block, quarantine, delete or move, notify and log. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Literal ID="LtActions" runat="server" />
<asp:CheckBox ID="chkBlock" runat="server" />
<asp:RadioButton ID="rbQuarantine" runat="server" />
<asp:RadioButton ID="rbDelMail" runat="server" />
<asp:RadioButton ID="rbMoveToFolder" runat="server" />
<asp:TextBox ID="txtFolder" runat="server" />
<asp:CheckBox ID="chkAutoSanitize" runat="server" />
<asp:RadioButton ID="rbDelete" runat="server" />
<asp:Literal ID="LtNotifOptions" runat="server" />
<asp:CheckBox ID="chkNotifyManager" runat="server" />
<asp:CheckBox ID="chkNotifyUser" runat="server" />
<asp:Literal ID="LtLoggingOptions" runat="server" />
<asp:CheckBox ID="chkLog" runat="server" />
<asp:TextBox ID="txtLogFile" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
<input type="hidden" id="logFullPath" runat="server" />
