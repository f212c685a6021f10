<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.Dashboard" %>
<%@ Register TagPrefix="uc" TagName="Stats" Src="DashboardStats.ascx" %>
<%@ Register TagPrefix="uc" TagName="Logs" Src="DashboardLogs.ascx" %>
<%@ Register TagPrefix="uc" TagName="Updates" Src="DashboardUpdates.ascx" %>
<%@ Register TagPrefix="uc" TagName="Events" Src="DashboardEvents.ascx" %>
<%@ Register TagPrefix="uc" TagName="POP" Src="DashboardPOP2Exchange.ascx" %>
<%-- Dashboard (109 Dashboard): statistics, e-mail log, updates, events and POP2Exchange tabs; their lists come from
     the page's page methods. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <asp:Label ID="lblRefresh" runat="server" /> <input type="button" id="btnRefresh" runat="server" onclick="loadDashboard()" /> <span id="dashMsg"></span>
  <telerik:RadTabStrip ID="tsTabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="Dashboard" />
      <telerik:RadTab Value="Logs" />
      <telerik:RadTab Value="Updates" />
      <telerik:RadTab Value="Events" />
      <telerik:RadTab Value="POP2Exchange" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvDashboard" runat="server"><uc:Stats ID="crlDashboardStats" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="pvLogs" runat="server"><uc:Logs ID="crlDashboardLogs" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="pvUpdates" runat="server"><uc:Updates ID="crlDashboardUpdates" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="pvEvents" runat="server"><uc:Events ID="crlDashboardEvents" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="pvPOP2Exchange" runat="server"><uc:POP ID="crlDashboardPOP" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="hidden" id="hdnScrollTop" runat="server" />
  <input type="hidden" id="hdnScrollLeft" runat="server" />
  <script type="text/javascript">
    // The lists come from the page methods of the code-behind (LoadServiceStatuses, LoadQuarantineStatistics, LoadGraph,
    // LoadCentralizationStatus, LoadEmailsLogs, AddEmailToList, LoadAVUpdates, LoadASUpdates, LoadEventLogs, LoadP2ELogs).
    function $e(id) { return document.querySelector('[id$="' + id + '"]'); }
    function failed(err) { document.getElementById('dashMsg').textContent = 'Error: ' + err.get_message(); }
    // a quarantined e-mail of the logs: its view in a window of its own
    function ShowQuarInformation(url) { window.open(url, '', 'scrollbars=yes,resizable=yes,height=600,width=800'); }
    function text(id, value) { document.getElementById(id).textContent = value == null ? '' : value; }
    // rows of cells: a cell given as {html: ...} is markup the code-behind made, anything else is text
    function fillTable(id, head, rows) {
      var table = document.getElementById(id);
      table.innerHTML = '';
      var headRow = table.insertRow(-1);
      head.forEach(function (h) { var th = document.createElement('th'); th.textContent = h; headRow.appendChild(th); });
      rows.forEach(function (cells) {
        var row = table.insertRow(-1);
        cells.forEach(function (c) { var cell = row.insertCell(-1); if (c && c.html != null) cell.innerHTML = c.html; else cell.textContent = c == null ? '' : c; });
      });
      if (rows.length == 0) table.insertRow(-1).insertCell(-1).textContent = 'None.';
      return table;
    }
    function sum(list) { return list.reduce(function (a, b) { return a + b; }, 0); }
    function ShowItemInformation(url, title) { window.open(url, '_blank'); }
    function ShowEventInformation(i) { var body = document.getElementById('lblBody' + i); body.style.display = body.style.display == 'none' ? '' : 'none'; }
    function loadStats() {
      PageMethods.LoadServiceStatuses(function (services) {
        var table = fillTable('tblServices', ['', 'Service'], services.map(function (s) { return [{ html: '<img src="' + s.ImageUrl + '" />' }, s.ServiceName]; }));
        services.forEach(function (s, i) {
          var row = table.rows[i + 1];
          row.style.color = 'rgb(' + s.ForeColor.R + ',' + s.ForeColor.G + ',' + s.ForeColor.B + ')'; row.title = s.ToolTip;
          if (s.ToolTip) { row.style.cursor = 'pointer'; row.onclick = function () { PageMethods.StartService(s.InternalServiceName, loadStats, failed); }; }
        });
      }, failed);
      PageMethods.LoadQuarantineStatistics(function (q) {
        text('valMalwareInStore', q.MalwareEmailQuarantineInStore); text('valMalwareSize', q.MalwareQuarantineStoreSize);
        text('valSpamInStore', q.SpamEmailQuarantineInStore); text('valSpamSize', q.SpamQuarantineStoreSize); text('valDiskSpace', q.DiskSpace);
      }, failed);
      PageMethods.LoadCentralizationStatus(function (c) {
        $e('lblMaster').textContent = [c.ConfigurationRole, c.ConfigurationHost].join(' ');
        $e('lblQuarAndReportHost').textContent = [c.QuarAndReportRole, c.QuarAndReportHost].join(' ');
      }, failed);
      loadGraph();
    }
    function loadGraph() {
      PageMethods.LoadGraph(parseInt($e('cmbTimeFilters').value, 10), false, function (g) {
        text('valProcessed', sum(g.ProcessedEmails)); text('valLegitimate', sum(g.LegitimateEmails)); text('valMalware', sum(g.MalwareEmails));
        text('valContent', sum(g.ContentFilteringEmails)); text('valSpam', sum(g.SpamEmails)); $e('lblFailedEmailsCont').textContent = g.FailedEmailsCount;
      }, failed);
    }
    function loadLogs() {
      var from = Date.parse($e('dteFrom').value) || 0, to = Date.parse($e('dteTo').value) || Date.now() + 86400000, modules = [];
      for (var m = -1; m <= 32; m++) modules.push(m);
      PageMethods.LoadEmailsLogs('1', '7', '', '0', '50', '0', '1', '2', '3', '4', '5', '6', '1', 'desc', '1', 'true', 'true', 'true', 'true', 'true', 'true', 'true',
        document.getElementById('txtFilterSender').value, document.getElementById('txtFilterRecipient').value, document.getElementById('txtFilterSubject').value,
        $e('cmbFilterResult').value, String(from), String(to), modules.join(';'), function (list) {
          fillTable('tblLogs', ['', 'Date', 'Sender', 'Recipients', 'Subject', 'Result', ''], list.aaData.map(function (r) { return r.map(function (c) { return { html: c }; }); }));
        }, failed);
    }
    function clearFilters() {
      ['txtFilterSender', 'txtFilterSubject', 'txtFilterRecipient'].forEach(function (id) { document.getElementById(id).value = ''; });
      $e('cmbFilterResult').value = '-1'; $e('dteFrom').value = ''; $e('dteTo').value = ''; loadLogs();
    }
    function addToList(isWhiteList) {
      var email = document.getElementById('txtListEmail').value.trim();
      PageMethods.AddEmailToList(email, email.indexOf('@') > 0 ? 1 : 3, isWhiteList, function (code) {
        text('listMsg', ['Added: ' + email, 'The entry could not be added.', 'Invalid e-mail address or domain: ' + email, 'Not an address of a local domain: ' + email][code] || 'Error ' + code);
      }, failed);
    }
    function loadUpdates() {
      function rows(updates) { return updates.map(function (u) { return [{ html: u.Icon ? '<img src="' + u.Icon + '" />' : '' }, u.Engine, u.LastUpdate, { html: u.Status }]; }); }
      PageMethods.LoadAVUpdates(function (updates) { fillTable('tblAVUpdates', ['', 'Engine', 'Last update', 'Status'], rows(updates)); }, failed);
      PageMethods.LoadASUpdates(function (updates) { fillTable('tblASUpdates', ['', 'Engine', 'Last update', 'Status'], rows(updates)); }, failed);
    }
    function loadEvents() {
      PageMethods.LoadEventLogs('1', '5', '', '0', '50', '0', '1', '2', '3', '4', function (list) {
        fillTable('tblEvents', ['', 'Date', 'Event', 'Subject', ''], list.aaData.map(function (r) { return r.map(function (c) { return { html: c }; }); }));
      }, failed);
    }
    function loadDashboard() {
      document.getElementById('dashMsg').textContent = '';
      loadStats(); loadLogs(); loadUpdates(); loadEvents();
      PageMethods.LoadP2ELogs(function (lines) { document.getElementById('p2eLogs').innerHTML = lines.join('\n'); }, failed);
    }
    window.addEventListener('load', loadDashboard);
  </script>
</asp:Content>
