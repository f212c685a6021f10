<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.GreyListGeneral" %>
<%-- General tab of GreyList.aspx (class in GreyListGeneral_ascx.ascx.cs). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblGreylistDesc" />
  <me:StringsProviderSetting ControlID="lblOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkGreyList" />
  <me:StringsProviderSetting ControlID="lblNoteHeader" />
  <me:StringsProviderSetting ControlID="lblNoteDesc" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblGreylistDesc" runat="server" /><br />
<asp:Panel ID="PN_Options" runat="server" /><br />
<asp:Label ID="lblOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="chkGreyList" runat="server" /><br />
<asp:Panel ID="PN_Note" runat="server" /><br />
<asp:Label ID="lblNoteHeader" runat="server" /><br />
<asp:Label ID="lblNoteDesc" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
