<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DisclaimerExclusions" %>
<%-- Exclusions tab of Disclaimer.aspx: the e-mail addresses the disclaimer is not added for (Add and Remove keep them
     in the list box; the page's script sends them with Save). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblEmailAddress" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblEmailAddress" runat="server" /> <asp:TextBox ID="txtEmail" runat="server" />
<asp:TextBox ID="txtResolved" runat="server" Visible="false" /> <asp:TextBox ID="txtUserOrGroup" runat="server" Visible="false" />
<input type="button" value="Add" onclick="addExclusion();" /><br />
<asp:ListBox ID="lsbEmailAddresses" runat="server" /> <input type="button" value="Remove" onclick="removeExclusion();" />
<asp:HiddenField ID="hdfEmailAddressesText" runat="server" />
<asp:HiddenField ID="hdfEmailAddressesValue" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
