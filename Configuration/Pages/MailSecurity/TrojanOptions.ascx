<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.TrojanOptions" %>
<%-- Options tab of trojanengine.aspx: engine on or off, inbound/outbound, security level. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="CHK_Enable" CustomStringID="/trojanoptions_ascx.CHK_Enable" />
  <me:StringsProviderSetting ControlID="CHK_Inbound" CustomStringID="/trojanoptions_ascx.CHK_Inbound" />
  <me:StringsProviderSetting ControlID="CHK_Outbound" CustomStringID="/trojanoptions_ascx.CHK_Outbound" />
  <me:StringsProviderSetting ControlID="LBL_Desc1" CustomStringID="/trojanoptions_ascx.LBL_Desc1" />
  <me:StringsProviderSetting ControlID="RB_High" CustomStringID="/trojanoptions_ascx.RB_High" />
  <me:StringsProviderSetting ControlID="RB_Medium" CustomStringID="/trojanoptions_ascx.RB_Medium" />
  <me:StringsProviderSetting ControlID="RB_Low" CustomStringID="/trojanoptions_ascx.RB_Low" />
  <me:StringsProviderSetting ControlID="LBL_DescHigh" CustomStringID="/trojanoptions_ascx.LBL_DescHigh" />
  <me:StringsProviderSetting ControlID="LBL_DescMedium" CustomStringID="/trojanoptions_ascx.LBL_DescMedium" />
  <me:StringsProviderSetting ControlID="LBL_DescLow" CustomStringID="/trojanoptions_ascx.LBL_DescLow" />
</me:MEStringsProvider>
<asp:CheckBox ID="CHK_Inbound" runat="server" /><br />
<asp:CheckBox ID="CHK_Outbound" runat="server" /><br />
<asp:Label ID="LBL_Desc1" runat="server" /><br />
<asp:RadioButton ID="RB_High" runat="server" GroupName="level" /><br />
<asp:RadioButton ID="RB_Medium" runat="server" GroupName="level" /><br />
<asp:RadioButton ID="RB_Low" runat="server" GroupName="level" /><br />
<asp:Label ID="LBL_DescHigh" runat="server" /><br />
<asp:Label ID="LBL_DescMedium" runat="server" /><br />
<asp:Label ID="LBL_DescLow" runat="server" /><br />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<asp:CheckBox ID="CHK_Enable" runat="server" /><br />
