<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SmtpImportDialog" %>
<%-- SMTP relay settings import from an smtprelay.ini (109 SmtpImportDialog, ?returnUrl=): preview with a merge strategy, then import. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title></title>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <asp:Label ID="lblMessage" runat="server" /><br />
    <asp:TextBox ID="txtIniPath" runat="server" /><br />
    <asp:Label ID="lblIniStatus" runat="server" /><br />
    <asp:Button ID="btnValidate" runat="server" Text="Preview" OnClick="btnValidate_Click" /><br />
    <asp:RadioButtonList ID="rblStrategy" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rblStrategy_SelectedIndexChanged">
      <asp:ListItem Value="ReplaceAll">Replace all</asp:ListItem><asp:ListItem Value="MergeIniPriority" Selected="True">Merge, the file wins</asp:ListItem>
      <asp:ListItem Value="MergeDatabasePriority">Merge, the current settings win</asp:ListItem><asp:ListItem Value="ImportMissingOnly">Only missing settings</asp:ListItem>
    </asp:RadioButtonList>
    <div id="divStrategyHelp" runat="server"></div>
    <telerik:RadGrid ID="grdPreview" runat="server" OnNeedDataSource="grdPreview_NeedDataSource" AutoGenerateColumns="true" />
    <asp:Label ID="lblPreviewSummary" runat="server" /><br />
    <asp:Button ID="btnImport" runat="server" Text="Import" OnClick="btnImport_Click" /><br />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" /><br />
  </form>
</body>
</html>
