<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ContentCheckingAdd4" %>
<%-- Users tab of contentchecking.aspx: the rule applies to these users only or to all but them. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LBL_Desc1" CustomStringID="/ContentCheckingAdd4_ascx.LBL_Desc1" />
  <me:StringsProviderSetting ControlID="RB_Only" CustomStringID="/ContentCheckingAdd4_ascx.RB_Only" />
  <me:StringsProviderSetting ControlID="RB_AllExcept" CustomStringID="/ContentCheckingAdd4_ascx.RB_AllExcept" />
  <me:StringsProviderSetting ControlID="BTNAddUser" CustomStringID="/ContentCheckingAdd4_ascx.BTNAddUser" />
  <me:StringsProviderSetting ControlID="BtnRemove" CustomStringID="/ContentCheckingAdd4_ascx.BtnRemove" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="LBL_Desc1" runat="server" />
<asp:RadioButton ID="RB_Only" runat="server" GroupName="users" />
<asp:RadioButton ID="RB_AllExcept" runat="server" GroupName="users" />
<asp:TextBox ID="txtResolved" runat="server" Visible="false" />
<asp:TextBox ID="txtUserOrGroup" runat="server" />
<asp:ListBox ID="lsbUsers" runat="server" />
<asp:HiddenField ID="hdfEmailAddressesText" runat="server" />
<asp:HiddenField ID="hdfEmailAddressesValue" runat="server" />
<input type="button" id="BTNAddUser" runat="server" onclick="adduser(this)" />
<input type="button" id="BtnRemove" runat="server" onclick="removeuser()" />
<asp:Label ID="SuffixContainer" runat="server" />
<input type="hidden" id="hiddenInput1" runat="server" />
