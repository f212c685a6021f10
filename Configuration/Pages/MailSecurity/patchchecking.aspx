<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.PatchChecking" %>
<%@ Register TagPrefix="uc" TagName="Patches" Src="PatchCheckingPatches.ascx" %>
<%@ Register TagPrefix="uc" TagName="Settings" Src="PatchCheckingSettings.ascx" %>
<%-- Patch checking (109 PatchChecking): the patch list and the patch settings; both read and save through the
     page methods Load, Save, GetPatches and InstallPatch. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="Patches" />
      <telerik:RadTab Value="Patch Settings" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Patches ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="PageView2" runat="server"><uc:Settings ID="pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="button" id="btnSave" value="Apply" onclick="savePatchSettings()" /> <span id="patchMsg"></span>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <script type="text/javascript">
    // Load, Save, GetPatches and InstallPatch are the page methods of the code-behind; mode 0 automatic, 1 manual;
    // frequency 0 daily, 1 weekly, 2 first day of the month, 3 last day of the month.
    var patchStates = ['None', 'Downloading', 'Pending', 'Installing', 'Failed', 'Installed', 'Requires download', 'Ready to restart', 'Skipped restart'];
    var patchWhen = [['rdbDaily', null, 'ddlDailyTime'], ['rdbWeekly', 'ddlWeeklyDay', 'ddlWeeklyTime'], ['rdbFirstDay', 'ddlFirstDay', 'ddlFirstTime'], ['rdbLastDay', 'ddlLastDay', 'ddlLastTime']];
    function $e(id) { return document.querySelector('[id$="' + id + '"]'); }
    function showMsg(text) { document.getElementById('patchMsg').textContent = text; }
    function failed(err) { showMsg('Error: ' + err.get_message()); }
    function loadPatches() {
      PageMethods.GetPatches(function (patches) {
        var table = document.getElementById('tblPatches');
        table.innerHTML = '<tr><th>Patch</th><th>Status</th><th></th></tr>';
        patches.forEach(function (p) {
          var row = table.insertRow(-1), button = document.createElement('input');
          row.insertCell(-1).textContent = p.PatchId; row.insertCell(-1).textContent = patchStates[p.PatchStatus] || p.PatchStatus;
          button.type = 'button'; button.value = 'Install';
          button.onclick = function () { PageMethods.InstallPatch(p.PatchId, function () { showMsg('Installing ' + p.PatchId + '.'); loadPatches(); }, failed); };
          row.insertCell(-1).appendChild(button);
        });
        if (patches.length == 0) table.insertRow(-1).insertCell(-1).textContent = 'No patches.';
      }, failed);
    }
    function loadPatchSettings() {
      PageMethods.Load(function (o) {
        if (!o) { showMsg('The settings could not be read.'); return; }
        $e(o.PatchMode == 1 ? 'rdbManual' : 'rdbAutomatic').checked = true;
        var when = patchWhen[o.PatchFrequency] || patchWhen[0];
        $e(when[0]).checked = true; $e(when[2]).value = o.UpdateHour;
        if (when[1]) $e(when[1]).value = o.DayOfWeek;
      }, failed);
    }
    function savePatchSettings() {
      var frequency = 0;
      for (var i = 0; i < patchWhen.length; i++) if ($e(patchWhen[i][0]).checked) frequency = i;
      var when = patchWhen[frequency];
      PageMethods.Save($e('rdbManual').checked ? 1 : 0, frequency, parseInt($e(when[2]).value, 10), when[1] ? parseInt($e(when[1]).value, 10) : 0,
        function () { showMsg('Settings saved.'); loadPatchSettings(); }, failed);
    }
    window.addEventListener('load', function () { loadPatches(); loadPatchSettings(); });
  </script>
</asp:Content>
