<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SmtpSnapshotsDialog" %>
<%-- SMTP relay settings snapshots (109 SmtpSnapshotsDialog, ?returnUrl=): preview, restore, delete. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title></title>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <asp:Label ID="lblMessage" runat="server" /><br />
    <asp:Label ID="lblSnapshotCount" runat="server" /><br />
    <%-- the snapshots' columns are the keys of GetSmtpConfigSnapshots' rows; a row's links give its index to ItemCommand --%>
    <telerik:RadGrid ID="grdSnapshots" runat="server" OnItemDataBound="grdSnapshots_ItemDataBound" OnItemCommand="grdSnapshots_ItemCommand" AutoGenerateColumns="false">
      <MasterTableView>
        <Columns>
          <telerik:GridBoundColumn DataField="SnapshotDate" HeaderText="Date" />
          <telerik:GridBoundColumn DataField="DisplayName" HeaderText="Snapshot" HtmlEncode="true" />
          <telerik:GridBoundColumn DataField="CreatedBy" HeaderText="Created by" HtmlEncode="true" />
          <telerik:GridBoundColumn DataField="EntryCount" HeaderText="Settings" />
          <telerik:GridTemplateColumn>
            <ItemTemplate>
              <asp:LinkButton ID="lnkPreview" runat="server" CommandName="Preview" CommandArgument='<%# Container.ItemIndex %>' Text="Preview" />
              <asp:LinkButton ID="lnkRestore" runat="server" CommandName="Restore" CommandArgument='<%# Container.ItemIndex %>' Text="Restore" />
              <asp:LinkButton ID="lnkDelete" runat="server" CommandName="Delete" CommandArgument='<%# Container.ItemIndex %>' Text="Delete" />
            </ItemTemplate>
          </telerik:GridTemplateColumn>
        </Columns>
      </MasterTableView>
    </telerik:RadGrid>
    <asp:Literal ID="litSnapshots" runat="server" /><br />
    <asp:Repeater ID="rptSnapshots" runat="server"><ItemTemplate></ItemTemplate></asp:Repeater>
    <asp:Panel ID="pnlRestoreConfirm" runat="server" Visible="false">
    <asp:Label ID="lblRestoreSnapshotDate" runat="server" /><br />
    <asp:Button ID="btnConfirmRestore" runat="server" Text="ConfirmRestore" OnClick="btnConfirmRestore_Click" /><br />
    <asp:Button ID="btnCancelRestore" runat="server" Text="CancelRestore" OnClick="btnCancelRestore_Click" /><br />
    </asp:Panel>
    <asp:Panel ID="pnlPreview" runat="server" Visible="false">
    <asp:Label ID="lblPreviewDate" runat="server" /><br />
    <telerik:RadGrid ID="grdPreview" runat="server" AutoGenerateColumns="true" />
    <asp:Button ID="btnClosePreview" runat="server" Text="ClosePreview" OnClick="btnClosePreview_Click" /><br />
    </asp:Panel>
    <asp:Button ID="btnClose" runat="server" Text="Close" OnClick="btnClose_Click" /><br />
  </form>
</body>
</html>
