<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.MailMonitoringListGeneral" %>
<%-- List tab of MailMonitoringList.aspx (the list is filled from the page methods). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<a href="MailMonitoring.aspx?Id=new">New</a>
<asp:Label ID="SuffixContainer" runat="server" />
