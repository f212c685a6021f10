<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SpamDigestRecip" %>
<%-- Recip digest tab of SpamDigest.aspx: whether, how often and when the digest is sent, and what it holds. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDesc" CustomStringID="/SpamDigestRecip_ascx.lblDesc" />
  <me:StringsProviderSetting ControlID="chkEnableRecipDigest" CustomStringID="/SpamDigestRecip_ascx.chkEnableRecipDigest" />
  <me:StringsProviderSetting ControlID="ltRecipOptions" CustomStringID="/SpamDigestRecip_ascx.ltRecipOptions" />
  <me:StringsProviderSetting ControlID="lblRecipFrequency" CustomStringID="/SpamDigestRecip_ascx.lblRecipFrequency" />
  <me:StringsProviderSetting ControlID="lblRecipDay" CustomStringID="/SpamDigestRecip_ascx.lblRecipDay" />
  <me:StringsProviderSetting ControlID="lblRecipTime" CustomStringID="/SpamDigestRecip_ascx.lblRecipTime" />
  <me:StringsProviderSetting ControlID="ltDigestContents" CustomStringID="/SpamDigestRecip_ascx.ltDigestContents" />
  <me:StringsProviderSetting ControlID="chkTotalRecipCount" CustomStringID="/SpamDigestRecip_ascx.chkTotalRecipCount" />
  <me:StringsProviderSetting ControlID="chkTotalSpamPerFilter" CustomStringID="/SpamDigestRecip_ascx.chkTotalSpamPerFilter" />
  <me:StringsProviderSetting ControlID="chkBlockedSpamList" CustomStringID="/SpamDigestRecip_ascx.chkBlockedSpamList" />
</me:MEStringsProvider>
<telerik:RadAjaxManagerProxy ID="radAjaxManagerProxyLogsForRecip" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:CheckBox ID="chkEnableRecipDigest" runat="server" onclick="setRecipControls();" /><br />
<asp:Label ID="ltRecipOptions" runat="server" /><br />
<asp:Label ID="lblRecipFrequency" runat="server" />
<asp:DropDownList ID="ddlRecipFrequency" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlRecipFrequency_SelectedIndexChanged">
  <asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" />
</asp:DropDownList><br />
<asp:Label ID="lblRecipDay" runat="server" /> <asp:DropDownList ID="ddlRecipDay" runat="server" /><br />
<asp:Label ID="lblRecipTime" runat="server" /> <asp:DropDownList ID="ddlRecipTime" runat="server"><asp:ListItem Value="0">00:00</asp:ListItem><asp:ListItem Value="1">01:00</asp:ListItem><asp:ListItem Value="2">02:00</asp:ListItem><asp:ListItem Value="3">03:00</asp:ListItem><asp:ListItem Value="4">04:00</asp:ListItem><asp:ListItem Value="5">05:00</asp:ListItem><asp:ListItem Value="6">06:00</asp:ListItem><asp:ListItem Value="7">07:00</asp:ListItem><asp:ListItem Value="8">08:00</asp:ListItem><asp:ListItem Value="9">09:00</asp:ListItem><asp:ListItem Value="10">10:00</asp:ListItem><asp:ListItem Value="11">11:00</asp:ListItem><asp:ListItem Value="12">12:00</asp:ListItem><asp:ListItem Value="13">13:00</asp:ListItem><asp:ListItem Value="14">14:00</asp:ListItem><asp:ListItem Value="15">15:00</asp:ListItem><asp:ListItem Value="16">16:00</asp:ListItem><asp:ListItem Value="17">17:00</asp:ListItem><asp:ListItem Value="18">18:00</asp:ListItem><asp:ListItem Value="19">19:00</asp:ListItem><asp:ListItem Value="20">20:00</asp:ListItem><asp:ListItem Value="21">21:00</asp:ListItem><asp:ListItem Value="22">22:00</asp:ListItem><asp:ListItem Value="23">23:00</asp:ListItem></asp:DropDownList><br />
<asp:Literal ID="ltDigestContents" runat="server" /><br />
<asp:CheckBox ID="chkTotalRecipCount" runat="server" /><br />
<asp:CheckBox ID="chkTotalSpamPerFilter" runat="server" /><br />
<asp:CheckBox ID="chkBlockedSpamList" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
