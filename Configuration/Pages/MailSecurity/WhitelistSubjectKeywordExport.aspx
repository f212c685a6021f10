<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.WhitelistSubjectKeywordExport" %>
<%-- Whitelist export (109 WhitelistSubjectKeywordExport): writes the session's subject keywords as exported_subject_keyword_whitelist.xml (ADO rowset). --%>
