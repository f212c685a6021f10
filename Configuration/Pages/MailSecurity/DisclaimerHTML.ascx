<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DisclaimerHTML" %>
<%-- HTML tab of Disclaimer.aspx: the HTML text (import from and export to an .html file), its encoding and the
     variables it may hold (e-mail fields; directory attributes when the site uses Active Directory). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDisclaimerGeneralHeader" />
  <me:StringsProviderSetting ControlID="btnExport" />
  <me:StringsProviderSetting ControlID="btnImport" />
  <me:StringsProviderSetting ControlID="lblEncodingTitle" />
  <me:StringsProviderSetting ControlID="rdbUTF8" />
  <me:StringsProviderSetting ControlID="rdbHTML" />
  <me:StringsProviderSetting ControlID="rdbEmail" />
  <me:StringsProviderSetting ControlID="lblVariableSourceTitle" />
  <me:StringsProviderSetting ControlID="lblVariableTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDisclaimerGeneralHeader" runat="server" /><br />
<textarea id="content" runat="server"></textarea><br />
<asp:Button ID="btnExport" runat="server" OnClick="btnExport_Click" />
<asp:FileUpload ID="FuHTML" runat="server" /> <asp:Button ID="btnImport" runat="server" OnClick="btnImport_Click" /><br />
<asp:Label ID="lblEncodingTitle" runat="server" />
<asp:RadioButton ID="rdbUTF8" runat="server" GroupName="encoding" />
<asp:RadioButton ID="rdbHTML" runat="server" GroupName="encoding" />
<asp:RadioButton ID="rdbEmail" runat="server" GroupName="encoding" /><br />
<asp:Label ID="lblVariableSourceTitle" runat="server" />
<asp:DropDownList ID="ddlVariableSource" runat="server"><asp:ListItem Value="Email" /><asp:ListItem Value="AD" /></asp:DropDownList>
<asp:Label ID="lblVariableTitle" runat="server" />
<asp:ListBox ID="lsbEmailVariables" runat="server">
  <asp:ListItem Value="[Date]" /><asp:ListItem Value="[SenderName]" /><asp:ListItem Value="[SenderEmail]" />
  <asp:ListItem Value="[RecipientName]" /><asp:ListItem Value="[RecipientEmail]" />
</asp:ListBox>
<asp:ListBox ID="lsbADVariables" runat="server">
  <asp:ListItem Value="[ad_initials]" /><asp:ListItem Value="[ad_firstname]" /><asp:ListItem Value="[ad_lastname]" />
  <asp:ListItem Value="[ad_displayname]" /><asp:ListItem Value="[ad_jobtitle]" /><asp:ListItem Value="[ad_manager]" />
  <asp:ListItem Value="[ad_department]" /><asp:ListItem Value="[ad_office]" /><asp:ListItem Value="[ad_company]" />
  <asp:ListItem Value="[ad_webpage]" /><asp:ListItem Value="[ad_email]" /><asp:ListItem Value="[ad_telnumber]" />
  <asp:ListItem Value="[ad_telhome]" /><asp:ListItem Value="[ad_telmobile]" /><asp:ListItem Value="[ad_telpager]" />
  <asp:ListItem Value="[ad_telfax]" /><asp:ListItem Value="[ad_telipphone]" /><asp:ListItem Value="[ad_pobox]" />
  <asp:ListItem Value="[ad_street]" /><asp:ListItem Value="[ad_city]" /><asp:ListItem Value="[ad_state]" />
  <asp:ListItem Value="[ad_country]" /><asp:ListItem Value="[ad_zipcode]" /><asp:ListItem Value="[ad_description]" />
  <asp:ListItem Value="[ad_information]" /><asp:ListItem Value="[adv_ATTRIBUTE]" />
</asp:ListBox>
<input type="hidden" id="hdnDialogType" runat="server" />
<input type="hidden" id="hdnDialogText" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
