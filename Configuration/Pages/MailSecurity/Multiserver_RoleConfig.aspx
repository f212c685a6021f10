<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.Multiserver_RoleConfig" %>
<%@ Register TagPrefix="uc" TagName="MultiNodeSetup" Src="Multiserver_RoleConfigMultiNodeSetup.ascx" %>
<%@ Register TagPrefix="uc" TagName="Sync" Src="Multiserver_RoleConfigSync.ascx" %>
<%-- Multi-server (109 Multiserver_RoleConfig): the node's role and what it syncs; read and saved through the page
     methods Load, Save, TestMasterConnection, TestSlaveConnection and UnEnroll. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="MultiNodeSetup" />
      <telerik:RadTab Value="ConfigurationSync" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:MultiNodeSetup ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="PageView2" runat="server"><uc:Sync ID="pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="button" id="btnSave" value="Apply" onclick="saveRole()" /> <span id="roleMsg"></span>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <script type="text/javascript">
    // Load, Save, TestMasterConnection, TestSlaveConnection and UnEnroll are the page methods of the code-behind;
    // status 0 stand-alone, 1 master, 2 slave; quarantine and reporting 0 local, 2 on the host chosen.
    var syncFlags = [['IsAutoWhitelistEnabled', 'Auto-whitelist'], ['IsDecompressionEnabled', 'Decompression'], ['IsGlobalWLEnabled', 'Global whitelist'],
      ['IsGlobalBLEnabled', 'Global blocklist'], ['IsPersonalWLBLEnabled', 'Personal whitelist and blocklist'], ['IsAttachmentFilteringEnabled', 'Attachment filtering'],
      ['IsAdvancedFilteringEnabled', 'Advanced filtering'], ['IsKeywordFilteringEnabled', 'Keyword filtering'], ['IsGeneralSettingsEnabled', 'General settings'],
      ['IsLocalDomainsEnabled', 'Local domains'], ['IsAccessControlEnabled', 'Access control'], ['IsPerimeterSmtpServersEnabled', 'Perimeter SMTP servers'],
      ['IsAvConfigurationEnabled', 'Anti-virus configuration'], ['IsAdvancedEmailSecuritySettingsEnabled', 'Advanced e-mail security settings'], ['IsTemplatesEnabled', 'Templates']];
    function $e(id) { return document.querySelector('[id$="' + id + '"]'); }
    function showMsg(text) { document.getElementById('roleMsg').textContent = text; }
    function failed(err) { showMsg('Error: ' + err.get_message()); }
    function isMaster() { return $e('rdbMaster').checked; }
    function loadRole() {
      PageMethods.Load(function (o) {
        if (!o) { showMsg('The settings could not be read.'); return; }
        var m = o.MultiNodeSetup, hosts = $e('ddlQuarHost'), nodes = document.getElementById('tblNodes'), flags = document.getElementById('syncFlags');
        $e('chkMultiInstall').checked = m.Status != 0; $e(m.Status == 2 ? 'rdbSlave' : 'rdbMaster').checked = true;
        $e(m.Status == 2 ? 'txtSlaveUsername' : 'txtMasterUsername').value = m.Username || '';
        $e('txtMasterConfigPort').value = $e('txtSlaveConfigPort').value = m.LocalPort || '';
        $e('txtMasterQuarPort').value = $e('txtSlaveQuarPort').value = o.QuarantineSettings.LocalPort || '';
        $e('chkMasterSyncQuarAndReporting').checked = o.QuarantineSettings.Status != 0;
        $e('txtURL').value = m.MasterURL || '';
        // filled here, so the tab strip's postback leaves it out (the server did not render these hosts and reads none)
        hosts.removeAttribute('name'); hosts.length = 0; nodes.innerHTML = '<tr><th>Node</th><th>URL</th><th></th></tr>';
        m.HostNames.forEach(function (h) {
          var option = document.createElement('option'); option.text = option.value = h.Server; hosts.add(option);
          var row = nodes.insertRow(-1), button = document.createElement('input');
          row.insertCell(-1).textContent = h.Server; row.insertCell(-1).textContent = h.URL;
          button.type = 'button'; button.value = 'Unenroll';
          button.onclick = function () { PageMethods.UnEnroll(h.Server, function () { showMsg(h.Server + ' unenrolled.'); loadRole(); }, failed); };
          row.insertCell(-1).appendChild(button);
        });
        if (o.QuarantineSettings.RemoteServer) hosts.value = o.QuarantineSettings.RemoteServer;
        flags.innerHTML = '';
        syncFlags.forEach(function (f) {
          var label = document.createElement('label'), box = document.createElement('input');
          box.type = 'checkbox'; box.id = 'chk' + f[0]; box.checked = o.ConfigurationSync[f[0]];
          label.appendChild(box); label.appendChild(document.createTextNode(' ' + f[1])); flags.appendChild(label); flags.appendChild(document.createElement('br'));
        });
      }, failed);
    }
    function saveRole() {
      var master = isMaster(), password = $e(master ? 'txtMasterPassword' : 'txtSlavePassword').value;
      var args = [$e('chkMultiInstall').checked ? (master ? 1 : 2) : 0, encodeURIComponent($e(master ? 'txtMasterUsername' : 'txtSlaveUsername').value),
        encodeURIComponent(password), password == '', encodeURIComponent($e('txtMasterConfigPort').value), $e('chkMasterSyncQuarAndReporting').checked ? 2 : 0,
        encodeURIComponent($e('ddlQuarHost').value || ''), $e('txtMasterQuarPort').value, encodeURIComponent($e('txtURL').value), $e('txtSlaveConfigPort').value,
        $e('txtSlaveQuarPort').value];
      syncFlags.forEach(function (f) { var box = document.getElementById('chk' + f[0]); args.push(box ? box.checked : false); });
      args.push(function () { showMsg('Settings saved.'); loadRole(); }, failed);
      PageMethods.Save.apply(PageMethods, args);
    }
    function testMaster() {
      var password = $e('txtMasterPassword').value;
      PageMethods.TestMasterConnection($e('chkMasterSyncQuarAndReporting').checked, encodeURIComponent($e('ddlQuarHost').value || ''),
        encodeURIComponent($e('txtMasterQuarPort').value), encodeURIComponent($e('txtMasterUsername').value), encodeURIComponent(password), password == '',
        $e('txtMasterConfigPort').value, function (ok) { showMsg(ok ? 'Connection succeeded.' : 'Connection failed.'); }, failed);
    }
    function testSlave() {
      var password = $e('txtSlavePassword').value;
      PageMethods.TestSlaveConnection(encodeURIComponent($e('txtURL').value), encodeURIComponent($e('txtSlaveUsername').value), encodeURIComponent(password),
        password == '', encodeURIComponent($e('txtSlaveConfigPort').value), encodeURIComponent($e('txtSlaveQuarPort').value),
        $e('chkTransferDataFromThisMachine').checked, function (ok) { showMsg(ok ? 'Connection succeeded.' : 'Connection failed.'); }, failed);
    }
    window.addEventListener('load', loadRole);
  </script>
</asp:Content>
