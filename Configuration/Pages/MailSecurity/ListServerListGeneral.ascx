<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ListServerListGeneral" %>
<%-- List tab of ListServerList.aspx (filled from the page methods LoadList and DeleteListServer). --%>
<a href="ListServer.aspx?Id=new">New</a>
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
