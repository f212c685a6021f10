<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.TrojanOptions" %>
<%-- Options tab of trojanengine.aspx: engine on or off, inbound/outbound, security level. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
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
