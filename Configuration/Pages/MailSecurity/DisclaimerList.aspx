<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.DisclaimerList" %>
<%@ Register TagPrefix="uc" TagName="General" Src="DisclaimerListGeneral.ascx" %>
<%-- Disclaimers list (109 DisclaimerList): read on open, ordered, switched on or off, added and deleted through the page
     methods LoadList, MoveUp, MoveDown, EnableDisclaimer, DisableDisclaimer, AddDisclaimer, DeleteDisclaimer;
     Disclaimer.aspx?Id=n edits one (+ adds one by AddDisclaimer and opens it). --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="DisclaimerList" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <span id="lblSaved"></span>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <script type="text/javascript">
    function showError(e) { document.getElementById('lblSaved').innerHTML = e.get_message(); }
    function button(text, call) { return '<input type="button" value="' + text + '" onclick="PageMethods.' + call + ';" />'; }
    function showList(list) {
      var table = document.getElementById('disclaimers');
      table.innerHTML = '<tr><th>Enabled</th><th>Name</th><th>Type</th><th>Position</th><th></th></tr>';
      for (var i = 0; i < list.length; i++) {
        var d = list[i], row = table.insertRow(-1), link = document.createElement('a');
        row.insertCell(-1).innerHTML = '<input type="checkbox"' + (d.IsEnabled ? ' checked="checked"' : '') + ' onclick="PageMethods.'
          + (d.IsEnabled ? 'DisableDisclaimer(' : 'EnableDisclaimer(') + d.Id + ', showList, showError);" />';
        link.href = 'Disclaimer.aspx?Id=' + d.Id;
        link.appendChild(document.createTextNode(d.Name));
        row.insertCell(-1).appendChild(link);
        row.insertCell(-1).appendChild(document.createTextNode(d.TypeText));
        row.insertCell(-1).appendChild(document.createTextNode(d.PositionText));
        row.insertCell(-1).innerHTML = button('Up', 'MoveUp(' + (i + 1) + ', showList, showError)') + button('Down', 'MoveDown(' + (i + 1) + ', showList, showError)')
          + button('Delete', 'DeleteDisclaimer(' + d.Id + ', showList, showError)');
      }
    }
    function addDisclaimer() { PageMethods.AddDisclaimer(function (id) { location.href = 'Disclaimer.aspx?Id=' + id; }, showError); }
    window.onload = function () { PageMethods.LoadList(showList, showError); };
  </script>
</asp:Content>
