<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AutoReplyGeneral" %>
<%-- General tab of AutoReply.aspx: when to reply (sent to, subject contains), the reply (from, subject, text,
     attachments) and its options; the text can be imported from and exported to a .txt file. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblAutoReplySettings" />
  <me:StringsProviderSetting ControlID="lblSentTo" />
  <me:StringsProviderSetting ControlID="lblSubjectContains" />
  <me:StringsProviderSetting ControlID="lblFrom" />
  <me:StringsProviderSetting ControlID="lblSubject" />
  <me:StringsProviderSetting ControlID="lblTextHeader" />
  <me:StringsProviderSetting ControlID="lblText" />
  <me:StringsProviderSetting ControlID="btnUpload" />
  <me:StringsProviderSetting ControlID="btnExport" />
  <me:StringsProviderSetting ControlID="lblAttachmentsHeader" />
  <me:StringsProviderSetting ControlID="lblAttachment" />
  <me:StringsProviderSetting ControlID="lblAttachments" />
  <me:StringsProviderSetting ControlID="lblOtherSettings" />
  <me:StringsProviderSetting ControlID="lblTrackingNumber" />
  <me:StringsProviderSetting ControlID="lblIncludeEmailSent" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblAutoReplySettings" runat="server" /><br />
<asp:Label ID="lblSentTo" runat="server" /> <asp:TextBox ID="txtSentTo" runat="server" /><br />
<asp:CheckBox ID="chkIsSubjectContains" runat="server" /> <asp:Label ID="lblSubjectContains" runat="server" /> <asp:TextBox ID="txtSubjectContains" runat="server" /><br />
<asp:Label ID="lblFrom" runat="server" /> <asp:TextBox ID="txtFrom" runat="server" /><br />
<asp:Label ID="lblSubject" runat="server" /> <asp:TextBox ID="txtSubject" runat="server" /><br />
<asp:Label ID="lblTextHeader" runat="server" /><br />
<asp:Label ID="lblText" runat="server" /> <asp:TextBox ID="txtText" runat="server" TextMode="MultiLine" />
<asp:ListBox ID="lsbVariables" runat="server">
  <asp:ListItem Value="[Date]" />
  <asp:ListItem Value="[Email_From]" />
  <asp:ListItem Value="[Name_From]" />
  <asp:ListItem Value="[Subject]" />
  <asp:ListItem Value="[Email_To]" />
  <asp:ListItem Value="[Name_To]" />
  <asp:ListItem Value="[Tracking_No]" />
</asp:ListBox><br />
<asp:FileUpload ID="fuImport" runat="server" /> <asp:Button ID="btnUpload" runat="server" OnClick="btnUpload_Click" />
<asp:Button ID="btnExport" runat="server" OnClick="btnExport_Click" /><br />
<asp:Label ID="lblAttachmentsHeader" runat="server" /><br />
<asp:Label ID="lblAttachment" runat="server" /> <asp:Label ID="lblAttachments" runat="server" />
<asp:ListBox ID="lstAttachments" runat="server" />
<asp:HiddenField ID="hdnAttachments" runat="server" /><br />
<asp:Label ID="lblOtherSettings" runat="server" /><br />
<asp:CheckBox ID="chkTrackingNumber" runat="server" /> <asp:Label ID="lblTrackingNumber" runat="server" /><br />
<asp:CheckBox ID="chkIncludeEmailSent" runat="server" /> <asp:Label ID="lblIncludeEmailSent" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
