<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ListServerFooter" %>
<%-- Footer tab of ListServer.aspx: the footer added to list mail. --%>
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="lblHTMLFooterHeader" runat="server" /><br />
<textarea id="txtHTMLFooter"></textarea><br />
<asp:Label ID="lblTextFooterHeader" runat="server" /><br />
<textarea id="txtTextFooter"></textarea><br />
<asp:ListBox ID="lsbVariables" runat="server">
  <asp:ListItem Value="[Email_To]" /><asp:ListItem Value="[FirstName_To]" /><asp:ListItem Value="[LastName_To]" />
  <asp:ListItem Value="[FullName_To]" /><asp:ListItem Value="[Company]" />
</asp:ListBox>
<input type="hidden" id="hdnDialogType" runat="server" />
<input type="hidden" id="hdnDialogText" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblHTMLFooterHeader" CustomStringID="/ListServerFooter_ascx.lblHTMLFooterHeader" />
  <me:StringsProviderSetting ControlID="lblTextFooterHeader" CustomStringID="/ListServerFooter_ascx.lblTextFooterHeader" />
</me:MEStringsProvider>
