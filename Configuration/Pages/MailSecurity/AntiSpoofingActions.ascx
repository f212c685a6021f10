<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AntiSpoofingActions" %>
<%-- Actions tab of AntiSpoofing.aspx: what happens to a spoofed e-mail (the action labels are the shared actions.* strings). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblActionHeader" CustomStringID="actions.lblActionHeader" />
  <me:StringsProviderSetting ControlID="RB_Quarantine" CustomStringID="actions.RB_Quarantine" />
  <me:StringsProviderSetting ControlID="RB_DelMail" CustomStringID="actions.RB_DelMail" />
  <me:StringsProviderSetting ControlID="RB_PerformActions" CustomStringID="actions.RB_PerformActions" />
  <me:StringsProviderSetting ControlID="chkDeliverToMailbox" CustomStringID="actions.chkDeliverToMailbox" />
  <me:StringsProviderSetting ControlID="RB_Inbox" CustomStringID="actions.RB_Inbox" />
  <me:StringsProviderSetting ControlID="RB_ExchangeJunk" CustomStringID="actions.RB_ExchangeJunk" />
  <me:StringsProviderSetting ControlID="RB_ExchangeSub" CustomStringID="actions.RB_ExchangeSub" />
  <me:StringsProviderSetting ControlID="lbMoveExchangeSubDisabled" CustomStringID="actions.lbMoveExchangeSubDisabled" />
  <me:StringsProviderSetting ControlID="chkSendToEmail" CustomStringID="actions.chkSendToEmail" />
  <me:StringsProviderSetting ControlID="chkMoveToFolder" CustomStringID="actions.chkMoveToFolder" />
  <me:StringsProviderSetting ControlID="chkTagEmail" CustomStringID="actions.chkTagEmail" />
  <me:StringsProviderSetting ControlID="lblSpecifyTag" CustomStringID="actions.lblSpecifyTag" />
  <me:StringsProviderSetting ControlID="chkAppendBlockReason" CustomStringID="actions.chkAppendBlockReason" />
  <me:StringsProviderSetting ControlID="lblLoggingOptionsHeader" CustomStringID="actions.lblLoggingOptionsHeader" />
  <me:StringsProviderSetting ControlID="CHK_Log" CustomStringID="actions.CHK_Log" />
</me:MEStringsProvider>
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Label ID="lblActionHeader" runat="server" /><br />
<asp:RadioButton ID="RB_Quarantine" runat="server" GroupName="action" /><br />
<asp:RadioButton ID="RB_DelMail" runat="server" GroupName="action" /><br />
<asp:RadioButton ID="RB_PerformActions" runat="server" GroupName="action" /><br />
<asp:CheckBox ID="chkDeliverToMailbox" runat="server" /><br />
<asp:RadioButton ID="RB_Inbox" runat="server" GroupName="delivery" /><br />
<span id="<%= ClientID %>_ExchangeActions"><asp:RadioButton ID="RB_ExchangeJunk" runat="server" GroupName="delivery" /><br />
<asp:RadioButton ID="RB_ExchangeSub" runat="server" GroupName="delivery" /> <asp:TextBox ID="TXB_SubFolder" runat="server" /> <asp:Label ID="lbMoveExchangeSubDisabled" runat="server" Visible="false" /><br /></span>
<asp:CheckBox ID="chkSendToEmail" runat="server" /> <asp:TextBox ID="TXB_Email" runat="server" /><br />
<asp:CheckBox ID="chkMoveToFolder" runat="server" /> <asp:TextBox ID="TXB_Folder" runat="server" /><br />
<asp:CheckBox ID="chkTagEmail" runat="server" /> <asp:Label ID="lblSpecifyTag" runat="server" /> <asp:TextBox ID="TXB_Tag" runat="server" />
<asp:DropDownList ID="ddlTag" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /></asp:DropDownList><br />
<asp:CheckBox ID="chkAppendBlockReason" runat="server" /><br />
<asp:Label ID="lblLoggingOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="CHK_Log" runat="server" /> <asp:TextBox ID="TXB_LogFile" runat="server" />
<%-- Relay (SMTP) mode: no Exchange mailbox to move the e-mail into, so the code-behind calls HideAction. --%>
<script type="text/javascript">function HideAction() { document.getElementById("<%= ClientID %>_ExchangeActions").style.display = "none"; }</script>
<asp:Literal ID="LtToHideActions" runat="server" />
<asp:HiddenField ID="hfJunkEmailPermanentlyDisabled" runat="server" />
<asp:HiddenField ID="hfSubFolderPermanentlyDisabled" runat="server" />
<asp:Literal ID="SuffixContainer" runat="server" />
