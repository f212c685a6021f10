<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.IPBlocklistActions" %>
<%-- Actions tab of IPBlocklist.aspx: its class declares no control. --%>
