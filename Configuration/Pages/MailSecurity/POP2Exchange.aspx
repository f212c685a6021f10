<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.POP2Exchange" %>
<%@ Register TagPrefix="uc" TagName="POP3" Src="POP2ExchangePOP3.ascx" %>
<%@ Register TagPrefix="uc" TagName="Dialup" Src="POP2ExchangeDialup.ascx" %>
<%-- POP2Exchange (109 POP2Exchange): POP3 mailboxes and dial-up tabs; read and saved through the page methods Load, Save and DownloadPOP. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="POP3" /><telerik:RadTab Value="Dialup" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:POP3 ID="Pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Dialup ID="Pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="button" id="btnSave" value="Apply" onclick="saveP2E()" />
  <input type="button" id="btnDownload" value="Download now" onclick="PageMethods.DownloadPOP(function () { showMsg('Download started.'); }, failed)" />
  <span id="p2eMsg"></span>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
  <script type="text/javascript">
    // Load and Save are the page methods of the code-behind; mailboxes are "server|login|password|alternate|sendTo|port|ssl|acceptInvalid", schedule hours "day|hour".
    function $e(id) { return document.querySelector('[id$="' + id + '"]'); }
    function showMsg(text) { document.getElementById('p2eMsg').textContent = text; }
    function failed(err) { showMsg('Error: ' + err.get_message()); }
    function addOption(list, text, value) { var o = document.createElement('option'); o.text = text; o.value = value; list.add(o); }
    function removeSelected(list) { if (list.selectedIndex >= 0) list.remove(list.selectedIndex); }
    function addMailbox() {
      var server = $e('Pv1_txtServer').value.trim(), login = $e('Pv1_txtLogin').value.trim(), port = $e('Pv1_txtPort').value.trim() || '110';
      if (!server || !login) { showMsg('Enter the POP3 server and the login.'); return; }
      var password = $e('Pv1_txtPassword').value.replace(/,/g, '~comma~').replace(/\|/g, '~pipe~');
      addOption(document.getElementById('lstMailboxes'), login + '@' + server + ':' + port, [server, login, password, $e('txtAlternativeAddress').value,
        $e('ddlSendMailTo').value, port, $e('chkSSL').checked, $e('chkAcceptInvalidCertificate').checked].join('|'));
    }
    function addSchedule() {
      var day = $e('ddlFrequency'), hour = $e('ddlTime'), value = day.value + '|' + hour.value, list = $e('lstSchedule');
      for (var i = 0; i < list.options.length; i++) if (list.options[i].value == value) return;
      addOption(list, (day.options[day.selectedIndex].text || 'Day ' + (+day.value + 1)) + ' ' + hour.options[hour.selectedIndex].text, value);
    }
    function loadP2E() {
      PageMethods.Load(function (o) {
        if (!o) { showMsg('The settings could not be read.'); return; }
        var boxes = document.getElementById('lstMailboxes'), schedule = $e('lstSchedule'), day = $e('ddlFrequency');
        // filled here, so a postback leaves it out (the server did not render these hours and reads none)
        schedule.removeAttribute('name'); boxes.length = 0; schedule.length = 0;
        $e('chkIsPOPEnabled').checked = o.POP.IsEnabled;
        o.POP.Mailboxes.forEach(function (m) {
          addOption(boxes, m.Login + '@' + m.PopServer + ':' + m.Port, [m.PopServer, m.Login, (m.Password || '').replace(/,/g, '~comma~').replace(/\|/g, '~pipe~'),
            m.AlternateAddress || '', m.SendTo || '0', m.Port, m.IsUseSSL, m.IsAcceptInvalidCertificate].join('|'));
        });
        $e('txtCheckPeriod').value = o.POP.CheckPeriod; $e('txtMaxSize').value = o.POP.MaxSize; $e('ddlIfLarger').value = o.POP.IfLarger || '0';
        $e('chkIsDialogEnabled').checked = o.Dialup.IsEnabled;
        if (o.Dialup.Profile) $e('ddlDialup').value = o.Dialup.Profile;
        if (o.Dialup.Option) $e(['rdbIfNoConDial', 'rdbProcessWhenCon', 'rdbDialOnDemand'][+o.Dialup.Option]).checked = true;
        $e('Pv2_txtUsername').value = o.Dialup.User || ''; $e('Pv2_txtPassword').value = o.Dialup.Password || '';
        for (var d = 0; d < 7; d++) {
          var hours = o.Dialup.Schedular['Day' + (d + 1)] || '';
          for (var h = 0; h < hours.length; h++) if (hours.charAt(h) == '1') { day.value = d; $e('ddlTime').value = h; addSchedule(); }
        }
      }, failed);
    }
    function saveP2E() {
      var boxes = [], hours = [], list = document.getElementById('lstMailboxes'), schedule = $e('lstSchedule');
      for (var i = 0; i < list.options.length; i++) boxes.push(list.options[i].value);
      for (var i = 0; i < schedule.options.length; i++) hours.push(schedule.options[i].value);
      var option = $e('rdbIfNoConDial').checked ? '0' : $e('rdbProcessWhenCon').checked ? '1' : '2';
      PageMethods.Save($e('chkIsPOPEnabled').checked, encodeURIComponent(boxes.join(',')), parseInt($e('txtCheckPeriod').value, 10) || 0,
        parseInt($e('txtMaxSize').value, 10) || 0, encodeURIComponent($e('ddlIfLarger').value), $e('chkIsDialogEnabled').checked,
        encodeURIComponent($e('ddlDialup').value || ''), option, encodeURIComponent($e('Pv2_txtUsername').value),
        encodeURIComponent($e('Pv2_txtPassword').value), encodeURIComponent(hours.join(',')), false,
        function () { showMsg('Settings saved.'); loadP2E(); }, failed);
    }
    window.addEventListener('load', loadP2E);
  </script>
</asp:Content>
