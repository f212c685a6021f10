<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.MailMonitoringList" %>
<%@ Register TagPrefix="uc" TagName="General" Src="MailMonitoringListGeneral.ascx" %>
<%-- Mail monitoring rules (109 MailMonitoringList): listed on open, enabled, disabled and deleted through the page methods LoadList,
     EnableItem, DisableItem and DeleteItem; MailMonitoring.aspx?Id=<n>|new edits one. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="MailMonitoringList" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <span id="lblSaved"></span>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <script type="text/javascript">
    function showError(e) { document.getElementById('lblSaved').innerHTML = e.get_message(); }
    function showList(list) {
      var table = document.getElementById('mailMonitoring');
      table.innerHTML = '<tr><th>Enabled</th><th>Name</th><th></th></tr>';
      for (var i = 0; i < list.length; i++) {
        var m = list[i], row = table.insertRow(-1), link = document.createElement('a');
        row.insertCell(-1).innerHTML = '<input type="checkbox"' + (m.IsEnabled ? ' checked="checked"' : '') + ' onclick="PageMethods.'
          + (m.IsEnabled ? 'DisableItem(' : 'EnableItem(') + m.Id + ', showList, showError);" />';
        link.href = 'MailMonitoring.aspx?Id=' + m.Id;
        link.appendChild(document.createTextNode(m.Name));
        row.insertCell(-1).appendChild(link);
        row.insertCell(-1).innerHTML = '<input type="button" value="Delete" onclick="PageMethods.DeleteItem(' + m.Id + ', showList, showError);" />';
      }
    }
    window.onload = function () { PageMethods.LoadList(showList, showError); };
  </script>
</asp:Content>
