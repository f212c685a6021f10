<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.MailboxLookup" %>
<%-- Mailbox lookup popup (109 MailboxLookup): the page method SearchUsers(searchText) lists the directory's mailboxes. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <telerik:RadTabStrip ID="rtsLookups" runat="server" MultiPageID="mpLookups" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="tbUserLookups" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="mpLookups" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="rpvLookups" runat="server">
      <asp:Label ID="prefixContainer" runat="server" />
      <input type="text" id="txtSearch" /> <input type="button" id="btnSearch" value="Search" />
      <table id="tblMailboxes"></table>
      <asp:Label ID="suffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
