<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.IsEWS" %>
<%-- EWS scanning tab of isoptions.aspx. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="lblServiceStatusTitle" runat="server" /><br />
<asp:Label ID="lblCurrentStatusTitle" runat="server" /><br />
<asp:Label ID="lblCurrentStatus" runat="server" /><br />
<asp:Label ID="lblEWSTitle" runat="server" /><br />
<asp:Label ID="lblUsername" runat="server" /><br />
<asp:Label ID="lblUsernameValue" runat="server" /> <input type="button" id="btnTestUser" value="Test" onclick="testEwsUser()" /><br />
<asp:Label ID="lblTestMessage" runat="server" /><br />
<asp:Label ID="lblConfigureUserDesc" runat="server" /><br />
<asp:Label ID="lblURL" runat="server" /><br />
<asp:RadioButton ID="rdbAutoDiscovery" runat="server" GroupName="url" /><br />
<asp:RadioButton ID="rdbManual" runat="server" GroupName="url" /><br />
<asp:TextBox ID="txtManual" runat="server" /><br />
<asp:CheckBox ID="chkPublicFolders" runat="server" /><br />
<asp:Label ID="lblSimultaneousMailboxes" runat="server" /><br />
<asp:TextBox ID="txtSimultaneousMailboxes" runat="server" /><br />
<asp:Label ID="lblScanningScheduleTitle" runat="server" /><br />
<asp:Label ID="lblScanningScheduleDesc" runat="server" /><br />
<asp:RadioButton ID="rdbContinuous" runat="server" GroupName="schedule" /><br />
<asp:RadioButton ID="rdbTimed" runat="server" GroupName="schedule" /><br />
<asp:RadioButton ID="rdbDaily" runat="server" GroupName="day" /><br />
<asp:Label ID="lblDaily" runat="server" /><br />
<asp:DropDownList ID="ddlDailyTime" runat="server" /><br />
<asp:RadioButton ID="rdbOn" runat="server" GroupName="day" /><br />
<asp:Label ID="lblOn" runat="server" /><br />
<asp:CheckBox ID="chkMon" runat="server" /><br />
<asp:CheckBox ID="chkTue" runat="server" /><br />
<asp:CheckBox ID="chkWed" runat="server" /><br />
<asp:CheckBox ID="chkThu" runat="server" /><br />
<asp:CheckBox ID="chkFri" runat="server" /><br />
<asp:CheckBox ID="chkSat" runat="server" /><br />
<asp:CheckBox ID="chkSun" runat="server" /><br />
<asp:Label ID="lblAt" runat="server" /><br />
<asp:DropDownList ID="ddlDayTime" runat="server" /><br />
<asp:Label ID="lblStopScan" runat="server" /><br />
<asp:TextBox ID="txtStopScan" runat="server" /><br />
<asp:Label ID="lblExcludedMailboxesTitle" runat="server" /><br />
<asp:ListBox ID="lbxExclusions" runat="server" /><br />
<asp:HiddenField ID="hdfEmailAddressesText" runat="server" /><br />
<input type="text" id="txtEwsExclusion" /> <input type="button" value="Add" onclick="addEwsExclusion()" /> <input type="button" value="Remove" onclick="removeEwsExclusion()" /><br />
<script type="text/javascript">
  // the excluded mailboxes as the code reads and writes them: addresses separated by '|' in hdfEmailAddressesText
  (function () {
    var list = document.getElementById('<%= lbxExclusions.ClientID %>'), hidden = document.getElementById('<%= hdfEmailAddressesText.ClientID %>');
    list.removeAttribute('name');
    hidden.value.split('|').forEach(function (a) { if (a) list.options.add(new Option(a, a)); });
    function keep() { hidden.value = Array.prototype.map.call(list.options, function (o) { return o.value; }).join('|'); }
    window.addEwsExclusion = function () { var t = document.getElementById('txtEwsExclusion'); list.options.add(new Option(t.value, t.value)); t.value = ''; keep(); };
    window.removeEwsExclusion = function () { if (list.selectedIndex >= 0) list.remove(list.selectedIndex); keep(); };
  })();
</script>
<asp:Label ID="SuffixContainer" runat="server" /><br />
