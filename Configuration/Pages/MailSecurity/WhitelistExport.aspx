<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.WhitelistExport" %>
<%-- Whitelist export (109 WhitelistExport): writes the global whitelist as exported_whitelist.xml (ADO rowset). --%>
