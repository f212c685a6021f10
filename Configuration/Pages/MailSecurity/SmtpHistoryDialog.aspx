<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SmtpHistoryDialog" %>
<%-- SMTP relay settings history (109 SmtpHistoryDialog, ?returnUrl=): changes filtered by setting, user and type, rollback of one change, and the snapshots (backups) tab. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title></title>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <asp:Label ID="lblMessage" runat="server" /><br />
    <telerik:RadTabStrip ID="tabMain" runat="server" MultiPageID="multiPage1" SelectedIndex="0">
      <Tabs><telerik:RadTab Text="History" /><telerik:RadTab Text="Snapshots" /></Tabs>
    </telerik:RadTabStrip>
    <telerik:RadMultiPage ID="multiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pageHistory" runat="server">
      <asp:DropDownList ID="ddlFilterField" runat="server" /><br />
      <asp:TextBox ID="txtFilterUser" runat="server" /><br />
      <asp:DropDownList ID="ddlChangeType" runat="server"><asp:ListItem Value="">All</asp:ListItem><asp:ListItem>CREATE</asp:ListItem><asp:ListItem>UPDATE</asp:ListItem><asp:ListItem>DELETE</asp:ListItem><asp:ListItem>INITIAL_IMPORT</asp:ListItem><asp:ListItem>SNAPSHOT</asp:ListItem><asp:ListItem>IMPORT</asp:ListItem></asp:DropDownList><br />
      <asp:Button ID="btnFilter" runat="server" Text="Filter" OnClick="btnFilter_Click" /><br />
      <asp:Button ID="btnClearFilter" runat="server" Text="ClearFilter" OnClick="btnClearFilter_Click" /><br />
      <asp:Button ID="btnCreateSnapshot" runat="server" Text="CreateSnapshot" OnClick="btnCreateSnapshot_Click" /><br />
      <telerik:RadGrid ID="grdHistory" runat="server" OnNeedDataSource="grdHistory_NeedDataSource" OnItemCommand="grdHistory_ItemCommand" AutoGenerateColumns="true" />
      <asp:Label ID="lblHistorySummary" runat="server" /><br />
      <asp:Panel ID="pnlRollbackConfirm" runat="server" /><br />
      <asp:Label ID="lblRollbackId" runat="server" /><br />
      <asp:TextBox ID="txtRollbackReason" runat="server" /><br />
      <asp:Button ID="btnConfirmRollback" runat="server" Text="ConfirmRollback" OnClick="btnConfirmRollback_Click" /><br />
      <asp:Button ID="btnCancelRollback" runat="server" Text="CancelRollback" OnClick="btnCancelRollback_Click" /><br />
      <asp:Panel ID="pnlPreview" runat="server" /><br />
      <asp:Label ID="lblPreviewId" runat="server" /><br />
      <telerik:RadGrid ID="grdPreview" runat="server" AutoGenerateColumns="true" />
      <asp:Button ID="btnClosePreview" runat="server" Text="ClosePreview" OnClick="btnClosePreview_Click" /><br />
    </telerik:RadPageView>
    <telerik:RadPageView ID="pageBackups" runat="server">
      <asp:Button ID="btnNewBackup" runat="server" Text="NewBackup" /><br />
      <telerik:RadGrid ID="grdBackups" runat="server" AutoGenerateColumns="true" />
      <asp:Label ID="lblBackupSummary" runat="server" /><br />
      <asp:Panel ID="pnlBackupPreview" runat="server" /><br />
      <asp:Label ID="lblBackupPreviewName" runat="server" /><br />
      <telerik:RadGrid ID="grdBackupPreview" runat="server" AutoGenerateColumns="true" />
      <asp:Button ID="btnCloseBackupPreview" runat="server" Text="CloseBackupPreview" /><br />
      <asp:Panel ID="pnlCreateBackup" runat="server" /><br />
      <asp:TextBox ID="txtBackupName" runat="server" /><br />
      <asp:TextBox ID="txtBackupDescription" runat="server" /><br />
      <asp:Button ID="btnConfirmCreateBackup" runat="server" Text="ConfirmCreateBackup" /><br />
      <asp:Button ID="btnCancelCreateBackup" runat="server" Text="CancelCreateBackup" /><br />
      <asp:Button ID="btnViewSnapshots" runat="server" Text="Snapshots" OnClick="btnViewSnapshots_Click" />
    </telerik:RadPageView>
    </telerik:RadMultiPage>
    <asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" /><br />
  </form>
</body>
</html>
