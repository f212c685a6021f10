<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AdvancedFilteringUsers" %>
<%-- Users tab of advancedfiltering.aspx: the rule applies to these users only or to all but them. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtInst" CustomStringID="/ContentCheckingAdd4_ascx.LBL_Desc1" />
  <me:StringsProviderSetting ControlID="rbOnly" CustomStringID="/ContentCheckingAdd4_ascx.RB_Only" />
  <me:StringsProviderSetting ControlID="rbAllExcept" CustomStringID="/ContentCheckingAdd4_ascx.RB_AllExcept" />
  <me:StringsProviderSetting ControlID="btnAddUser" CustomStringID="/ContentCheckingAdd4_ascx.BTNAddUser" />
  <me:StringsProviderSetting ControlID="btnRemoveUser" CustomStringID="/ContentCheckingAdd4_ascx.BtnRemove" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Literal ID="LtInst" runat="server" />
<asp:RadioButton ID="rbOnly" runat="server" />
<asp:RadioButton ID="rbAllExcept" runat="server" />
<asp:TextBox ID="txtResolved" runat="server" Visible="false" />
<asp:TextBox ID="txtUserOrGroup" runat="server" />
<asp:ListBox ID="lsbUsers" runat="server" />
<asp:HiddenField ID="hdfEmailAddressesText" runat="server" />
<asp:HiddenField ID="hdfEmailAddressesValue" runat="server" />
<input type="button" id="btnAddUser" runat="server" onclick="adduser(this)" />
<input type="button" id="btnRemoveUser" runat="server" onclick="removeuser()" />
<input type="hidden" id="hiddenInput1" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
