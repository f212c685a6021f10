<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.QuarantineSettingsGeneral" %>
<%-- General tab of QuarantineSettings.aspx: days the spam quarantine keeps an e-mail. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Label ID="LbDesc" runat="server" /><br />
<asp:Literal ID="LbRetentionPeriodTitle" runat="server" /><br />
<asp:Literal ID="LtSpmQurEmailReten" runat="server" />
<telerik:RadNumericTextBox ID="TxtDaysToHoldQuarantine" runat="server" MinValue="1" MaxValue="9999" />
<asp:Literal ID="LtDayRecommended" runat="server" /><br />
<asp:Literal ID="LtNote" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
