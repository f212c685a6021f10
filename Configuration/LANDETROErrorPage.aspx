<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.LANDETROErrorPage" %>
<%-- Shown by Global.Application_Error (109) with Context.Items["unhandledError"]; the class is in SelraNix.Configuration (109). --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Error</title>
  <%# ContextMetaData %>
</head>
<body>
  <form id="form1" runat="server">
    <me:MEStringsProvider ID="StringsProvider1" runat="server" />
    <h1><asp:Label ID="lbl_Title" runat="server" Text='<%# StringsProvider1.GetString("/LANDETROErrorPage_aspx.lbl_Title") %>' /></h1>
    <h2><asp:Label ID="lbl_ErrorMsgTitle" runat="server" Text='<%# StringsProvider1.GetString("/LANDETROErrorPage_aspx.lbl_ErrorMsgTitle") %>' /></h2>
    <p><asp:Label ID="lbl_ErrorMsg" runat="server" /></p>
    <h2><asp:Label ID="lbl_StackTraceTitle" runat="server" /></h2>
    <pre><asp:Label ID="lbl_StackTrace" runat="server" /></pre>
    <h2><asp:Label ID="lbl_IssueTitle" runat="server" /></h2>
    <p><asp:Label ID="lbl_Issue" runat="server" /></p>
    <h2><asp:Label ID="lbl_AffectTitle" runat="server" /></h2>
    <p><asp:Label ID="lbl_Affect" runat="server" /></p>
    <h2><asp:Label ID="lbl_SolutionTitle" runat="server" /></h2>
    <ol>
      <li><asp:Label ID="lbl_Solution1" runat="server" /></li>
      <li><asp:Label ID="lbl_Solution2" runat="server" /></li>
      <li><asp:Label ID="lbl_Solution3" runat="server" /></li>
      <li><asp:Label ID="lbl_Solution4" runat="server" /></li>
      <li><asp:Label ID="lbl_Solution5" runat="server" /></li>
      <li><asp:Label ID="lbl_Solution6" runat="server" /></li>
    </ol>
  </form>
</body>
</html>
