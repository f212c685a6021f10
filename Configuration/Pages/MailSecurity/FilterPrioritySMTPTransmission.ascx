<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.FilterPrioritySMTPTransmission" %>
<%-- SMTP transmission tab of FilterPriority.aspx: which filters run during the SMTP transmission and which on the full e-mail. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblSMTPTransHeader" />
  <me:StringsProviderSetting ControlID="lblFiltersTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblSMTPTransHeader" runat="server" /><br />
<asp:Label ID="lblFiltersTitle" runat="server" /><br />
<asp:Literal ID="ltrFullOrSMTP" runat="server" /><br />
<asp:Literal ID="ltrSMTPOnly" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
