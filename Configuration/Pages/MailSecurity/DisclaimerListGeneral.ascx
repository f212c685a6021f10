<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DisclaimerListGeneral" %>
<%-- Disclaimers tab of DisclaimerList.aspx: the page's script fills the list from LoadList. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<input type="button" value="+" onclick="addDisclaimer();" />
<table id="disclaimers"></table>
<asp:Label ID="SuffixContainer" runat="server" />
