<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.IsEWS" %>
<%-- EWS scanning tab of isoptions.aspx (the two time lists: the hour of SCHEDULETIME, 0 to 23, at which the store scan starts). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblServiceStatusTitle" CustomStringID="/IsEWS_ascx.lblServiceStatusTitle" />
  <me:StringsProviderSetting ControlID="lblCurrentStatusTitle" CustomStringID="/IsEWS_ascx.lblCurrentStatusTitle" />
  <me:StringsProviderSetting ControlID="lblEWSTitle" CustomStringID="/IsEWS_ascx.lblEWSTitle" />
  <me:StringsProviderSetting ControlID="lblUsername" CustomStringID="/IsEWS_ascx.lblUsername" />
  <me:StringsProviderSetting ControlID="lblConfigureUserDesc" CustomStringID="/IsEWS_ascx.lblConfigureUserDesc" />
  <me:StringsProviderSetting ControlID="lblURL" CustomStringID="/IsEWS_ascx.lblURL" />
  <me:StringsProviderSetting ControlID="rdbAutoDiscovery" CustomStringID="/IsEWS_ascx.rdbAutoDiscovery" />
  <me:StringsProviderSetting ControlID="rdbManual" CustomStringID="/IsEWS_ascx.rdbManual" />
  <me:StringsProviderSetting ControlID="chkPublicFolders" CustomStringID="/IsEWS_ascx.chkPublicFolders" />
  <me:StringsProviderSetting ControlID="lblSimultaneousMailboxes" CustomStringID="/IsEWS_ascx.lblSimultaneousMailboxes" />
  <me:StringsProviderSetting ControlID="lblScanningScheduleTitle" CustomStringID="/IsEWS_ascx.lblScanningScheduleTitle" />
  <me:StringsProviderSetting ControlID="lblScanningScheduleDesc" CustomStringID="/IsEWS_ascx.lblScanningScheduleDesc" />
  <me:StringsProviderSetting ControlID="rdbContinuous" CustomStringID="/IsEWS_ascx.rdbContinuous" />
  <me:StringsProviderSetting ControlID="rdbTimed" CustomStringID="/IsEWS_ascx.rdbTimed" />
  <me:StringsProviderSetting ControlID="rdbDaily" CustomStringID="/IsEWS_ascx.rdbDaily" />
  <me:StringsProviderSetting ControlID="lblDaily" CustomStringID="/IsEWS_ascx.lblDaily" />
  <me:StringsProviderSetting ControlID="rdbOn" CustomStringID="/IsEWS_ascx.rdbOn" />
  <me:StringsProviderSetting ControlID="lblOn" CustomStringID="/IsEWS_ascx.lblOn" />
  <me:StringsProviderSetting ControlID="chkMon" CustomStringID="monday" />
  <me:StringsProviderSetting ControlID="chkTue" CustomStringID="tuesday" />
  <me:StringsProviderSetting ControlID="chkWed" CustomStringID="wednesday" />
  <me:StringsProviderSetting ControlID="chkThu" CustomStringID="thursday" />
  <me:StringsProviderSetting ControlID="chkFri" CustomStringID="friday" />
  <me:StringsProviderSetting ControlID="chkSat" CustomStringID="saturday" />
  <me:StringsProviderSetting ControlID="chkSun" CustomStringID="sunday" />
  <me:StringsProviderSetting ControlID="lblAt" CustomStringID="/IsEWS_ascx.lblAt" />
  <me:StringsProviderSetting ControlID="lblStopScan" CustomStringID="/IsEWS_ascx.lblStopScan" />
  <me:StringsProviderSetting ControlID="lblExcludedMailboxesTitle" CustomStringID="/IsEWS_ascx.lblExcludedMailboxesTitle" />
</me:MEStringsProvider>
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
<asp:DropDownList ID="ddlDailyTime" runat="server"><asp:ListItem Value="0">00:00</asp:ListItem><asp:ListItem Value="1">01:00</asp:ListItem><asp:ListItem Value="2">02:00</asp:ListItem><asp:ListItem Value="3">03:00</asp:ListItem><asp:ListItem Value="4">04:00</asp:ListItem><asp:ListItem Value="5">05:00</asp:ListItem><asp:ListItem Value="6">06:00</asp:ListItem><asp:ListItem Value="7">07:00</asp:ListItem><asp:ListItem Value="8">08:00</asp:ListItem><asp:ListItem Value="9">09:00</asp:ListItem><asp:ListItem Value="10">10:00</asp:ListItem><asp:ListItem Value="11">11:00</asp:ListItem><asp:ListItem Value="12">12:00</asp:ListItem><asp:ListItem Value="13">13:00</asp:ListItem><asp:ListItem Value="14">14:00</asp:ListItem><asp:ListItem Value="15">15:00</asp:ListItem><asp:ListItem Value="16">16:00</asp:ListItem><asp:ListItem Value="17">17:00</asp:ListItem><asp:ListItem Value="18">18:00</asp:ListItem><asp:ListItem Value="19">19:00</asp:ListItem><asp:ListItem Value="20">20:00</asp:ListItem><asp:ListItem Value="21">21:00</asp:ListItem><asp:ListItem Value="22">22:00</asp:ListItem><asp:ListItem Value="23">23:00</asp:ListItem></asp:DropDownList><br />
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
<asp:DropDownList ID="ddlDayTime" runat="server"><asp:ListItem Value="0">00:00</asp:ListItem><asp:ListItem Value="1">01:00</asp:ListItem><asp:ListItem Value="2">02:00</asp:ListItem><asp:ListItem Value="3">03:00</asp:ListItem><asp:ListItem Value="4">04:00</asp:ListItem><asp:ListItem Value="5">05:00</asp:ListItem><asp:ListItem Value="6">06:00</asp:ListItem><asp:ListItem Value="7">07:00</asp:ListItem><asp:ListItem Value="8">08:00</asp:ListItem><asp:ListItem Value="9">09:00</asp:ListItem><asp:ListItem Value="10">10:00</asp:ListItem><asp:ListItem Value="11">11:00</asp:ListItem><asp:ListItem Value="12">12:00</asp:ListItem><asp:ListItem Value="13">13:00</asp:ListItem><asp:ListItem Value="14">14:00</asp:ListItem><asp:ListItem Value="15">15:00</asp:ListItem><asp:ListItem Value="16">16:00</asp:ListItem><asp:ListItem Value="17">17:00</asp:ListItem><asp:ListItem Value="18">18:00</asp:ListItem><asp:ListItem Value="19">19:00</asp:ListItem><asp:ListItem Value="20">20:00</asp:ListItem><asp:ListItem Value="21">21:00</asp:ListItem><asp:ListItem Value="22">22:00</asp:ListItem><asp:ListItem Value="23">23:00</asp:ListItem></asp:DropDownList><br />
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
