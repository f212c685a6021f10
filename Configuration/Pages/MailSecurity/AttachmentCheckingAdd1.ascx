<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AttachmentCheckingAdd1" %>
<%-- General tab of attachmentchecking.aspx: rule name, directions, the extensions checked (import and export as XML) and sizes. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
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
<asp:ListBox ID="LB_Ext" runat="server" />
<asp:Button ID="BtnExportExt" runat="server" OnClick="BtnExportLExt_Click" />
<asp:Label ID="lbDescEmailUpload" runat="server" />
<asp:FileUpload ID="FuExtensions" runat="server" />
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
