<%@ Page Language="C#" AutoEventWireup="true" %>
<%-- The reporting entry (the page the reporting code names ReportSite/reportlist.aspx and returns to after saving a
     custom report; no code-behind of it is in the tree): the custom reports of the report manager, each opening
     CustomReport.aspx?id=, and the reporting pages. --%>
<script runat="server">
  protected void Page_Load(object sender, EventArgs e)
  {
    LvCustomReports.DataSource = MEC.Reporting.UI.RemotingHelper.GetReportManagerInstant().GetCustomReports();
    LvCustomReports.DataBind();
  }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Reporting</title>
</head>
<body>
  <form id="form1" runat="server">
    <a href="CustomReport.aspx">New custom report</a> | <a href="UserCommunicationReport.aspx">User communication report</a> |
    <a href="MIChart.aspx">Mail insights</a>
    <asp:Repeater ID="LvCustomReports" runat="server">
      <HeaderTemplate><ul></HeaderTemplate>
      <ItemTemplate><li><a href='CustomReport.aspx?id=<%# Eval("Id") %>'><%# HttpUtility.HtmlEncode((string)Eval("Name")) %></a></li></ItemTemplate>
      <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>
  </form>
</body>
</html>
