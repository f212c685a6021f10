<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.VersionInfoControl31" %>
<%-- Version tab of versioninfo.aspx: version, build, copyright, and the check for a newer build. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LBL_Version1" />
  <me:StringsProviderSetting ControlID="LBL_Build1" />
  <me:StringsProviderSetting ControlID="BTN_CheckBuild" />
  <me:StringsProviderSetting ControlID="lblNewName" />
  <me:StringsProviderSetting ControlID="lblNewVerson" />
  <me:StringsProviderSetting ControlID="lblNewBuild" />
  <me:StringsProviderSetting ControlID="lblNewURL" />
  <me:StringsProviderSetting ControlID="lblNewKB" />
</me:MEStringsProvider>
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Label ID="LBL_Desc1" runat="server" /><br />
<asp:Label ID="LBL_Desc2" runat="server" /><br />
<asp:Label ID="LBL_AVDesc" runat="server" /><br />
<asp:Literal ID="LtCurentBuildVersion" runat="server" />
<table>
  <tr><td><asp:Label ID="LBL_Version1" runat="server" /></td><td><asp:Label ID="LBL_Version" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LBL_Build1" runat="server" /></td><td><asp:Label ID="LBL_Build" runat="server" /></td></tr>
</table>
<asp:Button ID="BTN_CheckBuild" runat="server" OnClick="BTN_CheckBuild_Click" /> <asp:Label ID="LBL_NewBuild" runat="server" />
<div id="dvNewVersion" runat="server" style="display:none">
  <asp:Label ID="lblNewName" runat="server" /> <asp:Label ID="lblNewNameValue" runat="server" /><br />
  <asp:Label ID="lblNewVerson" runat="server" /> <asp:Label ID="lblNewVersonValue" runat="server" /><br />
  <asp:Label ID="lblNewBuild" runat="server" /> <asp:Label ID="lblNewBuildValue" runat="server" /><br />
  <asp:Label ID="lblNewURL" runat="server" /> <a id="lnkNewURL" runat="server" target="_blank"><asp:Label ID="lblNewURLValue" runat="server" /></a><br />
  <asp:Label ID="lblNewKB" runat="server" /> <a id="lnkNewKB" runat="server" target="_blank"><asp:Label ID="lblNewKBValue" runat="server" /></a>
</div>
<asp:Literal ID="SuffixContainer" runat="server" />
