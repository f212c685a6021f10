<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AttachmentCheckingAdd1" %>
<%-- General tab of attachmentchecking.aspx: rule name, directions, the extensions checked (import and export as XML) and sizes. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LBL_RuleName" CustomStringID="/AttachmentCheckingAdd1_ascx.LBL_RuleName" />
  <me:StringsProviderSetting ControlID="LtEmailChecking" CustomStringID="/AttachmentCheckingAdd1_ascx.LtEmailChecking" />
  <me:StringsProviderSetting ControlID="CHK_Inbound" CustomStringID="/AttachmentCheckingAdd1_ascx.CHK_Inbound" />
  <me:StringsProviderSetting ControlID="CHK_Outbound" CustomStringID="/AttachmentCheckingAdd1_ascx.CHK_Outbound" />
  <me:StringsProviderSetting ControlID="CHK_Internal" CustomStringID="/AttachmentCheckingAdd1_ascx.CHK_Internal" />
  <me:StringsProviderSetting ControlID="LtAttachmentBlocking" CustomStringID="/AttachmentCheckingAdd1_ascx.LtAttachmentBlocking" />
  <me:StringsProviderSetting ControlID="RB_BlockAll" CustomStringID="/AttachmentCheckingAdd1_ascx.RB_BlockAll" />
  <me:StringsProviderSetting ControlID="RB_BlockList" CustomStringID="/AttachmentCheckingAdd1_ascx.RB_BlockList" />
  <me:StringsProviderSetting ControlID="RB_BlockExcept" CustomStringID="/AttachmentCheckingAdd1_ascx.RB_BlockExcept" />
  <me:StringsProviderSetting ControlID="LbEnterFileNames" CustomStringID="/AttachmentCheckingAdd1_ascx.LbEnterFileNames" />
  <me:StringsProviderSetting ControlID="BtnExportExt" CustomStringID="/AttachmentCheckingAdd1_ascx.BtnExportExt" />
  <me:StringsProviderSetting ControlID="lbDescEmailUpload" CustomStringID="/AttachmentCheckingAdd1_ascx.lbDescEmailUpload" />
  <me:StringsProviderSetting ControlID="BtnImportExension" CustomStringID="/AttachmentCheckingAdd1_ascx.BtnImportExension" />
  <me:StringsProviderSetting ControlID="LtOptions" CustomStringID="/AttachmentCheckingAdd1_ascx.LtOptions" />
  <me:StringsProviderSetting ControlID="CHK_FileSize" CustomStringID="/AttachmentCheckingAdd1_ascx.CHK_FileSize" />
  <me:StringsProviderSetting ControlID="chkFileTypeSize" CustomStringID="/AttachmentCheckingAdd1_ascx.chkFileTypeSize" />
  <me:StringsProviderSetting ControlID="lblFilterBy" CustomStringID="/AttachmentCheckingAdd1_ascx.lblFilterBy" />
</me:MEStringsProvider>
<script type="text/javascript" src="<%= ResolveUrl("~/scripts/jquery-1.7.1.min.js") %>"></script>
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Literal ID="LBL_Title" runat="server" />
<asp:Label ID="LBL_RuleName" runat="server" />
<asp:TextBox ID="TXB_RuleName" runat="server" />
<asp:Literal ID="LtEmailChecking" runat="server" />
<asp:CheckBox ID="CHK_Inbound" runat="server" />
<asp:CheckBox ID="CHK_Outbound" runat="server" />
<asp:CheckBox ID="CHK_Internal" runat="server" />
<asp:Literal ID="LtAttachmentBlocking" runat="server" />
<asp:RadioButton ID="RB_BlockAll" runat="server" GroupName="block" />
<asp:RadioButton ID="RB_BlockList" runat="server" GroupName="block" />
<asp:RadioButton ID="RB_BlockExcept" runat="server" GroupName="block" />
<asp:Label ID="LbEnterFileNames" runat="server" />
<asp:Label ID="LBL_ExtDesc" runat="server" />
<asp:TextBox ID="TXB_AddExtension" runat="server" />
<input type="button" id="BTNAdd" value="Add" onclick="addExtension()" />
<asp:ListBox ID="LB_Ext" runat="server" />
<input type="button" id="BTNRemove" value="Remove" onclick="removeExtension()" />
<asp:Button ID="BtnExportExt" runat="server" OnClick="BtnExportLExt_Click" />
<asp:Label ID="lbDescEmailUpload" runat="server" />
<asp:FileUpload ID="FuExtensions" runat="server" onchange="CheckUpload(this);" />
<asp:Label ID="LbError" runat="server" />
<asp:Button ID="BtnImportExension" runat="server" OnClick="BtnImportExension_Click" />
<asp:Literal ID="LtOptions" runat="server" />
<asp:CheckBox ID="CHK_FileSize" runat="server" />
<asp:TextBox ID="TXB_FileSize" runat="server" />
<asp:CheckBox ID="chkFileTypeSize" runat="server" />
<asp:TextBox ID="txtMaxFileTypeSize" runat="server" />
<asp:Label ID="lblFilterBy" runat="server" />
<asp:DropDownList ID="ddlFilterBy" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /></asp:DropDownList>
<asp:Literal ID="SuffixContainer" runat="server" />
<input type="hidden" id="hiddenInput2" runat="server" />
