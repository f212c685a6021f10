<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.BlocklistExport" %>
<%-- Blocklist export (109 BlocklistExport): writes the global blocklist as exported_blocklist.xml (ADO rowset). --%>
