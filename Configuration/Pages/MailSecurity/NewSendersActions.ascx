<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.NewSendersActions" %>
<%-- Actions tab of NewSender.aspx. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblActionHeader" />
  <me:StringsProviderSetting ControlID="RB_Quarantine" />
  <me:StringsProviderSetting ControlID="RB_DelMail" />
  <me:StringsProviderSetting ControlID="RB_PerformActions" />
  <me:StringsProviderSetting ControlID="chkDeliverToMailbox" />
  <me:StringsProviderSetting ControlID="RB_Inbox" />
  <me:StringsProviderSetting ControlID="RB_ExchangeJunk" />
  <me:StringsProviderSetting ControlID="RB_ExchangeSub" />
  <me:StringsProviderSetting ControlID="chkSendToEmail" />
  <me:StringsProviderSetting ControlID="chkMoveToFolder" />
  <me:StringsProviderSetting ControlID="chkTagEmail" />
  <me:StringsProviderSetting ControlID="chkAppendBlockReason" />
  <me:StringsProviderSetting ControlID="lblLoggingOptionsHeader" />
  <me:StringsProviderSetting ControlID="CHK_Log" />
  <me:StringsProviderSetting ControlID="lbMoveExchangeSubDisabled" CustomStringID="actions.lbMoveExchangeSubDisabled" />
  <me:StringsProviderSetting ControlID="lblSpecifyTag" CustomStringID="actions.lblSpecifyTag" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblActionHeader" runat="server" /><br />
<asp:RadioButton ID="RB_Quarantine" runat="server" GroupName="g0" /><br />
<asp:RadioButton ID="RB_DelMail" runat="server" GroupName="g0" /><br />
<asp:RadioButton ID="RB_PerformActions" runat="server" GroupName="g0" /><br />
<asp:CheckBox ID="chkDeliverToMailbox" runat="server" /><br />
<asp:RadioButton ID="RB_Inbox" runat="server" GroupName="g1" /><br />
<asp:RadioButton ID="RB_ExchangeJunk" runat="server" GroupName="g1" /><br />
<asp:RadioButton ID="RB_ExchangeSub" runat="server" GroupName="g1" /><br />
<asp:Label ID="lbMoveExchangeSubDisabled" runat="server" Visible="false" /><br />
<asp:TextBox ID="TXB_SubFolder" runat="server" /><br />
<asp:CheckBox ID="chkSendToEmail" runat="server" /><br />
<asp:TextBox ID="TXB_Email" runat="server" /><br />
<asp:CheckBox ID="chkMoveToFolder" runat="server" /><br />
<asp:TextBox ID="TXB_Folder" runat="server" /><br />
<asp:CheckBox ID="chkTagEmail" runat="server" /><br />
<asp:TextBox ID="TXB_Tag" runat="server" /><br />
<asp:Label ID="lblSpecifyTag" runat="server" /><br />
<asp:DropDownList ID="ddlTag" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /></asp:DropDownList><br />
<asp:CheckBox ID="chkAppendBlockReason" runat="server" /><br />
<asp:Label ID="lblLoggingOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="CHK_Log" runat="server" /><br />
<asp:TextBox ID="TXB_LogFile" runat="server" /><br />
<asp:HiddenField ID="hfJunkEmailPermanentlyDisabled" runat="server" /><br />
<asp:HiddenField ID="hfSubFolderPermanentlyDisabled" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
