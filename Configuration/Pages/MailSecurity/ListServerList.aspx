<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.ListServerList" %>
<%@ Register TagPrefix="uc" TagName="General" Src="ListServerListGeneral.ascx" %>
<%-- List servers (109 ListServerList): listed on open and deleted through the page methods LoadList and DeleteListServer(id); ListServer.aspx?Id=<id>|new edits one. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="ListServers" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <table id="listServers"></table>
  <span id="lblSaved"></span>
  <script type="text/javascript">
    function showError(e) { document.getElementById('lblSaved').innerHTML = e.get_message(); }
    function showList(list) {
      var table = document.getElementById('listServers');
      table.innerHTML = '<tr><th>Name</th><th>Address</th><th></th></tr>';
      for (var i = 0; list && i < list.length; i++) {
        var l = list[i], row = table.insertRow(-1), link = document.createElement('a'), del = document.createElement('input');
        link.href = 'ListServer.aspx?Id=' + encodeURIComponent(l.Id);
        link.appendChild(document.createTextNode(l.Name));
        row.insertCell(-1).appendChild(link);
        row.insertCell(-1).appendChild(document.createTextNode(l.ListName + '@' + l.Domain));
        del.type = 'button'; del.value = 'Delete'; del.listId = l.Id;
        del.onclick = function () { PageMethods.DeleteListServer(this.listId, showList, showError); };
        row.insertCell(-1).appendChild(del);
      }
    }
    window.onload = function () { PageMethods.LoadList(showList, showError); };
  </script>
</asp:Content>
