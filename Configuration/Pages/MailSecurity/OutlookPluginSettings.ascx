<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.OutlookPluginSettings" %>
<%-- Buttons tab of OutlookPlugin.aspx: what the add-in's spam and not-spam buttons do. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:Label ID="lblSpamButtonTitle" runat="server" /><br />
<asp:CheckBox ID="chkIsAddToSpamEnabled" runat="server" /> <asp:Label ID="lblSpamButtonDesc" runat="server" /><br />
<asp:CheckBox ID="chkIsMoveToJunkEnabled" runat="server" /><br />
<asp:Label ID="lblBlocklistDesc" runat="server" /><br />
<asp:CheckBox ID="chkIsAddSenderToPBLEnabled" runat="server" /> <asp:CheckBox ID="chkIsAddDomainToPBLEnabled" runat="server" /><br />
<asp:Label ID="lblNotSpamButtonTitle" runat="server" /><br />
<asp:CheckBox ID="chkIsAddToLegitEnabled" runat="server" /> <asp:Label ID="lblNotSpamButtonDesc" runat="server" /><br />
<asp:CheckBox ID="chkIsMoveToInboxEnabled" runat="server" /><br />
<asp:Label ID="lblWhitelistDesc" runat="server" /><br />
<asp:CheckBox ID="chkIsAddSenderToPWLEnabled" runat="server" /> <asp:CheckBox ID="chkIsAddDomainToPWLEnabled" runat="server" /><br />
<asp:CheckBox ID="chkIsAddEmailToDiscussionEnabled" runat="server" /><br />
<asp:Label ID="lblNoteTitle" runat="server" /> <asp:Label ID="lblNote" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
