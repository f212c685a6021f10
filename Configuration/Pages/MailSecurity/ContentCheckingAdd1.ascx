<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.ContentCheckingAdd1" %>
<%-- General tab of contentchecking.aspx: rule name, directions and PGP blocking. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="CHK_Inbound" CustomStringID="/ContentCheckingAdd1_ascx.CHK_Inbound" />
  <me:StringsProviderSetting ControlID="CHK_Outbound" CustomStringID="/ContentCheckingAdd1_ascx.CHK_Outbound" />
  <me:StringsProviderSetting ControlID="CHK_Internal" CustomStringID="/ContentCheckingAdd1_ascx.CHK_Internal" />
  <me:StringsProviderSetting ControlID="BlockPGP" CustomStringID="/ContentCheckingAdd1_ascx.BlockPGP" />
</me:MEStringsProvider>
<asp:CheckBox ID="CHK_Inbound" runat="server" />
<asp:CheckBox ID="CHK_Outbound" runat="server" />
<asp:CheckBox ID="CHK_Internal" runat="server" />
<asp:CheckBox ID="BlockPGP" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
<asp:TextBox ID="TXB_RuleName" runat="server" />
<input type="hidden" id="hiddenInput2" runat="server" />
