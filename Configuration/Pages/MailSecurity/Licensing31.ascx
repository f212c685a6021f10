<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.Licensing31" %>
<%-- Licence tab of licensing.aspx: current key and edition, the vendor account login that lists the account's keys,
     and the evaluation and purchase links. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LBL_Desc1" />
  <me:StringsProviderSetting ControlID="LBL_Desc2" />
  <me:StringsProviderSetting ControlID="LBL_Desc3" />
  <me:StringsProviderSetting ControlID="LBL_Desc4" />
  <me:StringsProviderSetting ControlID="BTNLogin" />
  <me:StringsProviderSetting ControlID="lblEditionTitle" />
  <me:StringsProviderSetting ControlID="LBL_AntiSpamTitle" />
  <me:StringsProviderSetting ControlID="LBL_EmailSecurityTitle" />
  <me:StringsProviderSetting ControlID="LtMaintAgre" />
  <me:StringsProviderSetting ControlID="LtNoOfLicUser" />
  <me:StringsProviderSetting ControlID="LtCurNoUser" />
  <me:StringsProviderSetting ControlID="LBL_EvalWindow" />
  <me:StringsProviderSetting ControlID="LBL_ExtendEval" />
  <me:StringsProviderSetting ControlID="LBL_Buy" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<h4><asp:Literal ID="LBTitle" runat="server" /></h4>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
  <ContentTemplate>
    <asp:Label ID="LBL_LicenseSyncStatus" runat="server" /><br />
    <asp:Label ID="LBL_LicenseCurrent" runat="server" /><br />
    <asp:Label ID="LBL_Desc1" runat="server" /><br />
    <asp:Label ID="LBL_Desc2" runat="server" /> <asp:TextBox ID="TXB_LANDETROUsername" runat="server" /><br />
    <asp:Label ID="LBL_Desc3" runat="server" /> <asp:TextBox ID="TXB_LANDETROPassword" runat="server" TextMode="Password" />
    <asp:Button ID="BTNLogin" runat="server" OnClick="BTNLogin_Click" /><br />
    <asp:Label ID="LBL_Desc4" runat="server" /> <asp:DropDownList ID="AvailableKeysDropDownList" runat="server" /><br />
    <asp:Label ID="LBL_LoginStatus" runat="server" />
  </ContentTemplate>
</asp:UpdatePanel>
<asp:Literal ID="LbLkInfo" runat="server" />
<table>
  <tr><td><asp:Label ID="lblEditionTitle" runat="server" /></td><td><asp:Label ID="lblEdition" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LBL_AntiSpamTitle" runat="server" /></td><td><asp:Label ID="LBL_AntiSpamType" runat="server" /></td></tr>
  <tr><td><asp:Label ID="LBL_EmailSecurityTitle" runat="server" /></td><td><asp:Label ID="LBL_EmailSecurityType" runat="server" /></td></tr>
  <tr><td><asp:Literal ID="LtMaintAgre" runat="server" /></td><td><asp:Label ID="LBL_MaintenanceAgreement" runat="server" /></td></tr>
  <tr><td><asp:Literal ID="LtNoOfLicUser" runat="server" /></td><td><asp:Label ID="LBL_LicUsers" runat="server" /></td></tr>
  <tr><td><asp:Literal ID="LtCurNoUser" runat="server" /></td><td><asp:Label ID="LBL_UserCnt" runat="server" /></td></tr>
</table>
<table id="evalTable" runat="server">
  <tr><td colspan="2"><asp:Label ID="LBL_EvalWindow" runat="server" /></td></tr>
  <tr>
    <td><a id="lnkEval" runat="server"><asp:Image ID="IMG_Eval" runat="server" ImageUrl="~/Img/extend_eval.gif" /> <asp:Label ID="LBL_ExtendEval" runat="server" /></a></td>
    <td><a id="lnkBuy" runat="server" href="CallHome.aspx" target="_blank"><asp:Image ID="IBTN_BuyNow" runat="server" ImageUrl="~/Img/buy_now.gif" /> <asp:Label ID="LBL_Buy" runat="server" /></a></td>
  </tr>
</table>
<input type="hidden" id="showExpiry" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
