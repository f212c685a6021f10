<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.PhishingExport" %>
<%-- Phishing keywords export (109 PhishingExport): writes the session's keywords as exported_keywords.xml (ADO rowset). --%>
