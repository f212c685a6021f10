<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.NewSendersGeneral" %>
<%-- General tab of NewSender.aspx. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDesc" />
  <me:StringsProviderSetting ControlID="lblOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkNewSenders" />
  <me:StringsProviderSetting ControlID="lblNoteHeader" />
  <me:StringsProviderSetting ControlID="lblNote" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:Panel ID="PN_Options" runat="server" /><br />
<asp:Label ID="lblOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="chkNewSenders" runat="server" /><br />
<asp:Panel ID="PN_Note" runat="server" /><br />
<asp:Label ID="lblNoteHeader" runat="server" /><br />
<asp:Label ID="lblNote" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
