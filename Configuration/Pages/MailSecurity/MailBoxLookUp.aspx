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
      <input type="text" id="txtSearch" /> <input type="button" id="btnSearch" value="Search" onclick="searchMailboxes()" />
      <table id="tblMailboxes"></table>
      <script type="text/javascript">
        // SearchUsers(searchText) is the page method of the code-behind: the directory's mailboxes whose name or address holds the text.
        function searchMailboxes() {
          var table = document.getElementById('tblMailboxes');
          table.innerHTML = '<tr><td>Searching...</td></tr>';
          PageMethods.SearchUsers(encodeURIComponent(document.getElementById('txtSearch').value), function (items) {
            table.innerHTML = '<tr><th>Name</th><th>E-mail address</th></tr>';
            items.forEach(function (item) {
              var row = table.insertRow(-1);
              row.insertCell(-1).textContent = item.DisplayName || ''; row.insertCell(-1).textContent = item.PrimarySmtpEmail || '';
            });
            if (items.length == 0) table.insertRow(-1).insertCell(-1).textContent = 'No mailboxes found.';
          }, function (err) { table.innerHTML = ''; table.insertRow(-1).insertCell(-1).textContent = 'Error: ' + err.get_message(); });
        }
      </script>
      <asp:Label ID="suffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
</asp:Content>
