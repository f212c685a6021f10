<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.MailMonitoringListGeneral" %>
<%-- List tab of MailMonitoringList.aspx (the page's script fills the list from the page methods). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<a href="MailMonitoring.aspx?Id=new">New</a>
<table id="mailMonitoring"></table>
<asp:Label ID="SuffixContainer" runat="server" />
