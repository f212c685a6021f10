<%@ Page Language="C#" AutoEventWireup="true" Inherits="MEC.Reporting.UI.GetFile1" %>
<%-- GetFile.aspx?filename=<file> (054 GetFile1): sends a file of export/ (an export of the user communication report) as
     an attachment; a name leading out of export/ gets 404. --%>
