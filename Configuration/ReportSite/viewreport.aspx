<%@ Page Language="C#" AutoEventWireup="true" Inherits="MEC.Reporting.UI.viewreport" %>
<%@ Register TagPrefix="dxxr" Namespace="DevExpress.XtraReports.Web" Assembly="DevExpress.XtraReports.v11.2" %>
<%-- Report viewer (054 viewreport): viewreport.aspx?id=<generation guid> shows the report generated into the session
     (GetReport); without one it says there is no data. --%>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
  <title>Report</title>
</head>
<body>
  <form id="Form1" runat="server">
    <input id="BtnBack" runat="server" type="button" onclick="history.back()" />
    <dxxr:ReportToolbar ID="Rt" runat="server" ReportViewerID="ReportViewerGenerated" />
    <asp:Label ID="LbNoDataToDisplay" runat="server" Visible="false" />
    <% ReportViewerGenerated.Report = GetReport; %>
    <dxxr:ReportViewer ID="ReportViewerGenerated" runat="server" />
    <asp:Label ID="LbError" runat="server" />
  </form>
</body>
</html>
