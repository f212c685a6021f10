<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.AttachmentCheckingAdd31" %>
<%-- Users tab of attachmentchecking.aspx: the rule applies to these users only or to all but them. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LBL_Desc1" CustomStringID="/AttachmentCheckingAdd3_ascx.LBL_Desc1" />
  <me:StringsProviderSetting ControlID="RB_Only" CustomStringID="/AttachmentCheckingAdd3_ascx.RB_Only" />
  <me:StringsProviderSetting ControlID="RB_AllExcept" CustomStringID="/AttachmentCheckingAdd3_ascx.RB_AllExcept" />
  <me:StringsProviderSetting ControlID="BTNAddUser" CustomStringID="/AttachmentCheckingAdd3_ascx.BTNAddUser" />
  <me:StringsProviderSetting ControlID="BtnRemove" CustomStringID="/AttachmentCheckingAdd3_ascx.BtnRemove" />
</me:MEStringsProvider>
<asp:RadioButton ID="RB_Only" runat="server" GroupName="users" />
<asp:RadioButton ID="RB_AllExcept" runat="server" GroupName="users" />
<asp:ListBox ID="lsbUsers" runat="server" />
<asp:HiddenField ID="hdfEmailAddressesText" runat="server" />
<asp:HiddenField ID="hdfEmailAddressesValue" runat="server" />
<input type="hidden" id="hiddenInput1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
<asp:TextBox ID="txtUserOrGroup" runat="server" />
<input type="button" id="BTNAddUser" runat="server" onclick="adduser(this)" />
<input type="button" id="BtnRemove" runat="server" onclick="removeuser()" />
<asp:Label ID="LBL_Desc1" runat="server" />
