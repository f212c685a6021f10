<%@ Page Language="C#" AutoEventWireup="true" Inherits="MEC.RssViewer._default" %>
<%-- RSS viewer (123): Default.aspx?feedName=<folder id>.xml|foldersOPML.xml&uniqueid=<feed guid> answers with the
     quarantine folder's feed from the RSS remote plug-in (032); users without RSS access go to AccessDenied.aspx. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>RSS</title>
</head>
<body>
  <form id="form1" runat="server">
    <asp:Label ID="LbError" runat="server" />
    <asp:TextBox ID="TextBox1" runat="server" />
    <asp:Button ID="Button1" runat="server" Text="Show" />
    <asp:Label ID="Label1" runat="server" />
  </form>
</body>
</html>
