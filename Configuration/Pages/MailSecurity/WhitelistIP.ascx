<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.WhitelistIP" %>
<%-- IP whitelist tab of Whitelist.aspx: its class declares no control. --%>
