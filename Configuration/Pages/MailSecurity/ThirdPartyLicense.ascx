<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ThirdPartyLicenses" %>
<%-- Third-party licences tab of versioninfo.aspx; the list comes from the licensing page method Load3rdPartyData. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Literal ID="PrefixContainer" runat="server" />
<h4><asp:Literal ID="lblTitle" runat="server" /></h4>
<table id="tbl3rdParty"></table>
<script type="text/javascript">
  // the list comes from the page method Load3rdPartyData of licensing.aspx (this tab's page has no page methods of its own)
  window.addEventListener('load', function () {
    Sys.Net.WebServiceProxy.invoke('licensing.aspx', 'Load3rdPartyData', false, {}, function (data) {
      var table = document.getElementById('tbl3rdParty');
      table.innerHTML = '<tr><th>Component</th><th>Version</th><th>Licence</th><th>File</th></tr>';
      ((data && data.Licenses) || []).forEach(function (l) {
        var row = table.insertRow(-1);
        [l.Component, l.Version, l.LicenseType, l.FileName].forEach(function (v) { row.insertCell(-1).textContent = v || ''; });
      });
    }, function (err) { document.getElementById('tbl3rdParty').insertRow(-1).insertCell(-1).textContent = 'Error: ' + err.get_message(); });
  });
</script>
<asp:Literal ID="SuffixContainer" runat="server" />
