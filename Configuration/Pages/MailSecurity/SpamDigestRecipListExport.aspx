<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SpamDigestRecipListExport" %>
<%-- The digest recipient list (Session["DigestListEmails"]) as an XML download (109 SpamDigestRecipListExport). --%>
<html><body><form id="form1" runat="server"></form></body></html>
