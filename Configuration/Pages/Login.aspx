<%@ Page Language="C#" AutoEventWireup="true" Inherits="LANDETRO.Common.Web.FEViews.Pages.LogIn" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Log in</title>
  <link rel="stylesheet" type="text/css" href="../Styles/login.css" />
</head>
<body>
  <form id="form1" runat="server">
    <div class="loginbox">
      <h1><asp:Label ID="lblLogin" runat="server" /></h1>
      <table>
        <tr>
          <td><asp:Label ID="lblUsernameTitle" runat="server" AssociatedControlID="txtUsername" /></td>
          <td><asp:TextBox ID="txtUsername" runat="server" /></td>
        </tr>
        <tr>
          <td><asp:Label ID="lblPasswordTitle" runat="server" AssociatedControlID="txtPassword" /></td>
          <td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></td>
        </tr>
        <tr>
          <td></td>
          <td><asp:Button ID="btnSubmit" runat="server" OnClick="btnSubmit_Click" /></td>
        </tr>
      </table>
      <asp:Label ID="lblError" runat="server" CssClass="error" EnableViewState="false" />
    </div>
  </form>
</body>
</html>
