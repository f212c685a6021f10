<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AdvancedFilteringGeneral" %>
<%-- General tab of advancedfiltering.aspx: rule name, directions, the parts searched and the search string (a regular expression is checked). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtRuleName" CustomStringID="/AdvancedFilteringGeneral_ascx.LtRuleName" />
  <me:StringsProviderSetting ControlID="LtSpecigyFirendlyRuleName" CustomStringID="/AdvancedFilteringGeneral_ascx.LtSpecigyFirendlyRuleName" />
  <me:StringsProviderSetting ControlID="ltCondition" CustomStringID="/AdvancedFilteringGeneral_ascx.ltCondition" />
  <me:StringsProviderSetting ControlID="LtChooseCondition" CustomStringID="/AdvancedFilteringGeneral_ascx.LtChooseCondition" />
  <me:StringsProviderSetting ControlID="LtEmailChecking" CustomStringID="/AdvancedFilteringGeneral_ascx.LtEmailChecking" />
  <me:StringsProviderSetting ControlID="LtRuleCanBeApplied" CustomStringID="/AdvancedFilteringGeneral_ascx.LtRuleCanBeApplied" />
  <me:StringsProviderSetting ControlID="chkInbound" CustomStringID="/AdvancedFilteringGeneral_ascx.chkInbound" />
  <me:StringsProviderSetting ControlID="chkOutbound" CustomStringID="/AdvancedFilteringGeneral_ascx.chkOutbound" />
  <me:StringsProviderSetting ControlID="chkInternal" CustomStringID="/AdvancedFilteringGeneral_ascx.chkInternal" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Literal ID="LtRuleName" runat="server" />
<asp:Literal ID="LtSpecigyFirendlyRuleName" runat="server" />
<asp:TextBox ID="txtRuleName" runat="server" />
<asp:Literal ID="ltCondition" runat="server" />
<asp:Literal ID="LtChooseCondition" runat="server" />
<asp:DropDownList ID="ddlEmailPart" runat="server"><asp:ListItem Value="Headers" /><asp:ListItem Value="Subject" /><asp:ListItem Value="Body" /><asp:ListItem Value="Attachment Name" /><asp:ListItem Value="Attachment Content" /></asp:DropDownList>
<asp:DropDownList ID="ddlTextPart" runat="server"><asp:ListItem Value="Starts With" /><asp:ListItem Value="Ends With" /><asp:ListItem Value="Contains" /><asp:ListItem Value="Matches Exactly" /><asp:ListItem Value="Matches Regex" /></asp:DropDownList>
<asp:TextBox ID="txtFreeText" runat="server" />
<asp:Literal ID="LtEmailChecking" runat="server" />
<asp:Literal ID="LtRuleCanBeApplied" runat="server" />
<asp:CheckBox ID="chkInbound" runat="server" />
<asp:CheckBox ID="chkOutbound" runat="server" />
<asp:CheckBox ID="chkInternal" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
