<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.NewSendersException" %>
<%-- Exceptions tab of NewSender.aspx. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDesc" />
  <me:StringsProviderSetting ControlID="chkEnableExceptionList" />
  <me:StringsProviderSetting ControlID="lblEmailAddressHeader" />
  <me:StringsProviderSetting ControlID="lblEditEmailsTitle" />
  <me:StringsProviderSetting ControlID="lblEmailListHeader" />
  <me:StringsProviderSetting ControlID="lblCurrentEmailsTitle" />
  <me:StringsProviderSetting ControlID="BTN_EmailsADD" />
  <me:StringsProviderSetting ControlID="BTN_EmailsUPDATE" />
  <me:StringsProviderSetting ControlID="BTN_EmailsREMOVE" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:CheckBox ID="chkEnableExceptionList" runat="server" /><br />
<asp:Label ID="lblEmailAddressHeader" runat="server" /><br />
<asp:Label ID="lblEditEmailsTitle" runat="server" /><br />
<asp:TextBox ID="TXB_Emails" runat="server" /><br />
<input type="button" id="BTN_EmailsADD" runat="server" onclick="addEmail()" /><br />
<input type="button" id="BTN_EmailsUPDATE" runat="server" onclick="updateSelectedEmail()" /><br />
<asp:Label ID="lblEmailListHeader" runat="server" /><br />
<asp:Label ID="lblCurrentEmailsTitle" runat="server" /><br />
<asp:ListBox ID="LB_Emails" runat="server" onchange="editEmail()"></asp:ListBox><br />
<input type="button" id="BTN_EmailsREMOVE" runat="server" onclick="removeEmail()" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<input type="hidden" id="hiddenInput1" runat="server" /><br />
