<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.isprotection" %>
<%-- Protection tab of isoptions.aspx: information store scanning through VSAPI or EWS. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="CHK_Enable" CustomStringID="/isprotection_ascx.CHK_Enable" />
  <me:StringsProviderSetting ControlID="LBL_EnableDesc" CustomStringID="/isprotection_ascx.LBL_EnableDesc" />
  <me:StringsProviderSetting ControlID="rdbVSAPI" CustomStringID="/isprotection_ascx.rdbVSAPI" />
  <me:StringsProviderSetting ControlID="rdbEWS" CustomStringID="/isprotection_ascx.rdbEWS" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:CheckBox ID="CHK_Enable" runat="server" /><br />
<asp:Label ID="LBL_EnableDesc" runat="server" /><br />
<asp:Label ID="LBL_VSEData" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<asp:RadioButton ID="rdbVSAPI" runat="server" GroupName="protocol" /><br />
<asp:RadioButton ID="rdbEWS" runat="server" GroupName="protocol" /><br />
<table>
  <tr id="trVSAPI" runat="server"><td></td></tr>
  <tr id="trVSAPIDesc" runat="server"><td></td></tr>
  <tr id="trEWS" runat="server"><td></td></tr>
  <tr id="trEWSDesc" runat="server"><td></td></tr>
  <tr id="trEWSAlone" runat="server"><td></td></tr>
  <tr id="trProtocol" runat="server"><td></td></tr>
</table>
