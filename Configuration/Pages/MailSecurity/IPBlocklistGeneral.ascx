<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.IPBlocklistGeneral" %>
<%-- General tab of IPBlocklist.aspx: its class declares no control. --%>
