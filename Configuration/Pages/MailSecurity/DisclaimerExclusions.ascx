<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DisclaimerExclusions" %>
<%-- Exclusions tab of Disclaimer.aspx: the e-mail addresses the disclaimer is not added for (kept by the page's
     script in the hidden fields and sent with Save). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblEmailAddress" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblEmailAddress" runat="server" /> <asp:TextBox ID="txtEmail" runat="server" />
<asp:TextBox ID="txtResolved" runat="server" /> <asp:TextBox ID="txtUserOrGroup" runat="server" /><br />
<asp:ListBox ID="lsbEmailAddresses" runat="server" />
<asp:HiddenField ID="hdfEmailAddressesText" runat="server" />
<asp:HiddenField ID="hdfEmailAddressesValue" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
