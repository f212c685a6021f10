<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.QuarantineSettingsUserSettings" %>
<%-- User settings tab of QuarantineSettings.aspx: when users get their quarantine report, who gets it, the address list with its import and export. --%>
<me:MEStringsProvider ID="stringsProvider" runat="server">
  <me:StringsProviderSetting ControlID="CbSendAtIntervals" CustomStringID="/QuarantineSettingsUserSettings_ascx.CbSendAtIntervals" />
  <me:StringsProviderSetting ControlID="LblDesc" CustomStringID="/QuarantineSettingsUserSettings_ascx.LblDesc" />
  <me:StringsProviderSetting ControlID="LbUserQuarantineReportTitle" CustomStringID="/QuarantineSettingsUserSettings_ascx.LbUserQuarantineReportTitle" />
  <me:StringsProviderSetting ControlID="LbUserQuarantineSpecifyDayTime" CustomStringID="/QuarantineSettingsUserSettings_ascx.LbUserQuarantineSpecifyDayTime" />
  <me:StringsProviderSetting ControlID="LbSendEvery" CustomStringID="/QuarantineSettingsUserSettings_ascx.LbSendEvery" />
  <me:StringsProviderSetting ControlID="LbAt" CustomStringID="/QuarantineSettingsUserSettings_ascx.LbAt" />
  <me:StringsProviderSetting ControlID="LbListOfEmailForReport" CustomStringID="/QuarantineSettingsUserSettings_ascx.LbListOfEmailForReport" />
  <me:StringsProviderSetting ControlID="lbDescEmailUpload" CustomStringID="/QuarantineSettingsUserSettings_ascx.lbDescEmailUpload" />
</me:MEStringsProvider>
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Label ID="LblDesc" runat="server" /><br />
<asp:Literal ID="LbUserQuarantineReportTitle" runat="server" /><br />
<asp:CheckBox ID="CbSendAtIntervals" runat="server" /><br />
<asp:Literal ID="LbUserQuarantineSpecifyDayTime" runat="server" /><br />
<asp:Label ID="LbSendEvery" runat="server" /> <asp:DropDownList ID="DdlRuleType" runat="server" />
<asp:Label ID="LbAt" runat="server" /> <asp:DropDownList ID="DdlRuleHour" runat="server" />
<asp:Button ID="BtnAddRule" runat="server" Text="Add" OnClientClick="addRule(); return false;" /><br />
<telerik:RadListBox ID="RlbRuleList" runat="server" SelectionMode="Multiple" />
<asp:Button ID="BtnRemoveRule" runat="server" Text="Remove" OnClientClick="removeRules(); return false;" /><br />
<asp:Literal ID="LbListOfEmailForReport" runat="server" /><br />
<asp:RadioButtonList ID="RblWhoReceivedReports" runat="server" /><br />
<asp:TextBox ID="TxtAddEmail" runat="server" />
<asp:Button ID="BtnAddEmail" runat="server" Text="Add" OnClientClick="addEmail(); return false;" /><br />
<telerik:RadListBox ID="RlbEmails" runat="server" SelectionMode="Multiple" DataTextField="EmailAddress" DataValueField="ActionToDo" />
<asp:Button ID="BtnRemoveEmail" runat="server" Text="Remove" OnClientClick="removeEmails(); return false;" />
<asp:HiddenField ID="HfDeleteEmails" runat="server" />
<asp:Button ID="BtnExportEmails" runat="server" Text="Export" OnClick="BtnExportEmails_Click" /><br />
<asp:Label ID="lbDescEmailUpload" runat="server" />
<asp:FileUpload ID="FuEmailImport" runat="server" />
<asp:Button ID="BtnImportEmails" runat="server" Text="Import" OnClick="BtnImportEmails_Click" />
<asp:Label ID="lbLoadingEmails" runat="server" />
<asp:Label ID="LtNoOfEmailsAdded" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
<script type="text/javascript">
  // the schedule's items are "day;hour" (SavePage), new addresses "Add"; removed addresses not added here go to HfDeleteEmails
  function addRule() {
    var day = document.getElementById('<%= DdlRuleType.ClientID %>'), hour = document.getElementById('<%= DdlRuleHour.ClientID %>');
    var list = document.getElementById('<%= RlbRuleList.ClientID %>'), value = day.value + ';' + hour.value;
    for (var i = 0; i < list.options.length; i++) if (list.options[i].value == value) return;
    list.options.add(new Option(day.options[day.selectedIndex].text + ' ' + hour.options[hour.selectedIndex].text, value));
  }
  function removeRules() {
    var list = document.getElementById('<%= RlbRuleList.ClientID %>');
    for (var i = list.options.length - 1; i >= 0; i--) if (list.options[i].selected) list.remove(i);
  }
  function addEmail() {
    var box = document.getElementById('<%= TxtAddEmail.ClientID %>'), address = box.value.trim();
    var added = new Option(address, 'Add');
    added.added = true;
    if (address.length > 0) document.getElementById('<%= RlbEmails.ClientID %>').options.add(added);
    box.value = '';
  }
  function removeEmails() {
    var list = document.getElementById('<%= RlbEmails.ClientID %>'), deleted = document.getElementById('<%= HfDeleteEmails.ClientID %>');
    for (var i = list.options.length - 1; i >= 0; i--)
      if (list.options[i].selected) {
        if (!list.options[i].added) deleted.value += list.options[i].text + ';';
        list.remove(i);
      }
  }
</script>
