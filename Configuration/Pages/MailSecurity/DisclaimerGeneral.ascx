<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DisclaimerGeneral" %>
<%-- General tab of Disclaimer.aspx: name, for a domain (the local domains) or a user or group, and the position. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDisclaimerName" />
  <me:StringsProviderSetting ControlID="lblName" />
  <me:StringsProviderSetting ControlID="lblDisclaimerGeneralHeader" />
  <me:StringsProviderSetting ControlID="lblTypeTitle" />
  <me:StringsProviderSetting ControlID="rdbDomain" />
  <me:StringsProviderSetting ControlID="rdbUser" />
  <me:StringsProviderSetting ControlID="lblDomainTitle" />
  <me:StringsProviderSetting ControlID="lblUserOrGroup" />
  <me:StringsProviderSetting ControlID="lblPositionTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDisclaimerName" runat="server" /><br />
<asp:Label ID="lblName" runat="server" /> <asp:TextBox ID="txtName" runat="server" /><br />
<asp:Label ID="lblDisclaimerGeneralHeader" runat="server" /><br />
<asp:Label ID="lblTypeTitle" runat="server" />
<asp:RadioButton ID="rdbDomain" runat="server" GroupName="type" onclick="enableDisableAndSet();" />
<asp:RadioButton ID="rdbUser" runat="server" GroupName="type" onclick="enableDisableAndSet();" />
<table id="tblDomain"><tr><td><asp:Label ID="lblDomainTitle" runat="server" /></td><td><asp:DropDownList ID="ddlDomain" runat="server" /></td></tr></table>
<table id="tblUserOrGroup"><tr><td><asp:Label ID="lblUserOrGroup" runat="server" /></td><td><asp:Label ID="txtResolved" runat="server" /> <asp:Label ID="txtUserOrGroup" runat="server" /> <asp:TextBox ID="txtUserAddress" runat="server" /></td></tr></table>
<asp:HiddenField ID="hdnResolvedUser" runat="server" />
<asp:HiddenField ID="hdnUser" runat="server" />
<asp:Label ID="lblPositionTitle" runat="server" />
<asp:DropDownList ID="ddlPosition" runat="server"><asp:ListItem Value="1" /><asp:ListItem Value="2" /></asp:DropDownList>
<asp:Label ID="SuffixContainer" runat="server" />
