<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.BayesianAnalysisGeneral" %>
<%-- General tab of BayesianAnalysis.aspx: on/off, learning from outgoing e-mail, and the counts of learnt e-mails. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblBayesianHeader" />
  <me:StringsProviderSetting ControlID="chkEnable" />
  <me:StringsProviderSetting ControlID="lblDesc1" />
  <me:StringsProviderSetting ControlID="lblDesc2" />
  <me:StringsProviderSetting ControlID="chkAutoLearn" />
  <me:StringsProviderSetting ControlID="lblEmailsAmountTitle" />
  <me:StringsProviderSetting ControlID="lblHAMTitle" />
  <me:StringsProviderSetting ControlID="lblSpamEmailsTitle" />
  <me:StringsProviderSetting ControlID="lblRecommendTitle" />
  <me:StringsProviderSetting ControlID="lblEnglishEmailsTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblBayesianHeader" runat="server" /><br />
<asp:CheckBox ID="chkEnable" runat="server" /><br />
<asp:Label ID="lblDesc1" runat="server" /><br />
<asp:Label ID="lblDesc2" runat="server" /><br />
<asp:CheckBox ID="chkAutoLearn" runat="server" /><br />
<asp:Label ID="lblEmailsAmountTitle" runat="server" /><br />
<asp:Label ID="lblHAMTitle" runat="server" /><br />
<asp:Label ID="lblHAM" runat="server" /><br />
<asp:Label ID="lblSpamEmailsTitle" runat="server" /><br />
<asp:Label ID="lblSpam" runat="server" /><br />
<asp:Label ID="lblRecommendTitle" runat="server" /><br />
<asp:Label ID="lblEnglishEmailsTitle" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
