<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Common.Web.FEViews.warning" %>
<%-- Evaluation notice, opened by Pages/Default.aspx (evalWindow) with daysleft, isextended, dtExp, isNfr in the query. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Evaluation</title>
</head>
<body>
  <fe:ActionForm ID="Form1" runat="server">
    <me:MEStringsProvider ID="StringsProvider1" runat="server">
      <me:StringsProviderSetting ControlID="lbl_Thanks" />
      <me:StringsProviderSetting ControlID="lbl_Desc" />
      <me:StringsProviderSetting ControlID="lbl_ExpiryLabel" />
      <me:StringsProviderSetting ControlID="lbl_Processed" />
      <me:StringsProviderSetting ControlID="lbl_Quarantined" />
      <me:StringsProviderSetting ControlID="LbSpam" />
      <me:StringsProviderSetting ControlID="LbContent" />
    </me:MEStringsProvider>
    <h2><asp:Label ID="lbl_Thanks" runat="server" /></h2>
    <p><asp:Label ID="lbl_Desc" runat="server" /></p>
    <p><asp:Label ID="lbl_DaysLeft" runat="server" /> <asp:Label ID="lbl_Eval" runat="server" /></p>
    <p><asp:Label ID="lbl_ExpiryLabel" runat="server" /> <asp:Label ID="lbl_ExpiryDate" runat="server" /></p>
    <table>
      <tr><td><asp:Label ID="lbl_Processed" runat="server" /></td><td><asp:Label ID="lbl_NoOfProcessed" runat="server" /></td></tr>
      <tr><td><asp:Label ID="lbl_Quarantined" runat="server" /></td><td><asp:Label ID="lbl_NoOfQuarantined" runat="server" /></td></tr>
      <tr><td><asp:Label ID="LbSpam" runat="server" /></td><td><asp:Label ID="LbNoOfSpam" runat="server" /></td></tr>
      <tr><td><asp:Label ID="LbContent" runat="server" /></td><td><asp:Label ID="LbNoOfContent" runat="server" /></td></tr>
    </table>
    <asp:ImageButton ID="ibtn_Image" runat="server" ImageUrl="~/Img/buynow.gif" />
    <asp:Image ID="extendEvalbtn" runat="server" ImageUrl="~/Img/extendeval.gif" />
  </fe:ActionForm>
</body>
</html>
