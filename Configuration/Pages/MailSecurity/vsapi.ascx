<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.vsapi" %>
<%-- VSAPI tab of isoptions.aspx. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Literal ID="LtSubHeading" runat="server" /><br />
<asp:CheckBox ID="CHK_Background" runat="server" /><br />
<asp:Label ID="LBL_Desc1" runat="server" /><br />
<asp:RadioButton ID="RB_OnDemand" runat="server" GroupName="mode" /><br />
<asp:Label ID="LBL_Desc2" runat="server" /><br />
<asp:RadioButton ID="RB_ProActive" runat="server" GroupName="mode" /><br />
<asp:Label ID="LBL_Desc3" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
