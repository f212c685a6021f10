<%@ WebHandler Language="C#" Class="SelraNix.Configuration.Ms365PowerShellDownload" %>
