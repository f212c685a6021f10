<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpamSettingsPerimeterSMTPServer" %>
<%-- Perimeter SMTP servers tab of PerimeterSMTPServers.aspx: its class declares no control. --%>
