<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Common.Web.FEViews.Master" %>
<!DOCTYPE html>
<html>
<head>
  <title><%# PageTitle %></title>
  <%# ContextMetaData %>
</head>
<body>
  <fe:ActionForm ID="Form1" runat="server">
    <asp:PlaceHolder ID="masterContextContainer" runat="server" />
  </fe:ActionForm>
</body>
</html>
