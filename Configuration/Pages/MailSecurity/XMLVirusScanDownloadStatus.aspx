<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.XmlVirusScanDownloadStatus" %>
<%-- Update status of a virus engine (109 XmlVirusScanDownloadStatus, ?id=<component>), polled by the engine pages' script; plain text. --%>
