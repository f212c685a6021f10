<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.WhitelistBodyKeywordExport" %>
<%-- Whitelist export (109 WhitelistBodyKeywordExport): writes the session's body keywords as exported_body_keyword_whitelist.xml (ADO rowset). --%>
