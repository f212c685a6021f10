<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.QuarantineSettingsGeneral" %>
<%-- General tab of QuarantineSettings.aspx: days the spam quarantine keeps an e-mail. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LbDesc" CustomStringID="/QuarantineSettingsGeneral_ascx.LbDesc" />
  <me:StringsProviderSetting ControlID="LbRetentionPeriodTitle" CustomStringID="/QuarantineSettingsGeneral_ascx.LbRetentionPeriodTitle" />
  <me:StringsProviderSetting ControlID="LtSpmQurEmailReten" CustomStringID="/QuarantineSettingsGeneral_ascx.LtSpmQurEmailReten" />
  <me:StringsProviderSetting ControlID="LtDayRecommended" CustomStringID="/QuarantineSettingsGeneral_ascx.LtDayRecommended" />
  <me:StringsProviderSetting ControlID="LtNote" CustomStringID="/QuarantineSettingsGeneral_ascx.LtNote" />
</me:MEStringsProvider>
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Label ID="LbDesc" runat="server" /><br />
<asp:Literal ID="LbRetentionPeriodTitle" runat="server" /><br />
<asp:Literal ID="LtSpmQurEmailReten" runat="server" />
<telerik:RadNumericTextBox ID="TxtDaysToHoldQuarantine" runat="server" MinValue="1" MaxValue="9999" />
<asp:Literal ID="LtDayRecommended" runat="server" /><br />
<asp:Literal ID="LtNote" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
