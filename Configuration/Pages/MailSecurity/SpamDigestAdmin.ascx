<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SpamDigestAdmin" %>
<%-- Admin digest tab of SpamDigest.aspx: whether, how often and when the digest is sent, and what it holds. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDesc" CustomStringID="/SpamDigestAdmin_ascx.lblDesc" />
  <me:StringsProviderSetting ControlID="chkEnableAdminDigest" CustomStringID="/SpamDigestAdmin_ascx.chkEnableAdminDigest" />
  <me:StringsProviderSetting ControlID="ltAdminOptions" CustomStringID="/SpamDigestAdmin_ascx.ltAdminOptions" />
  <me:StringsProviderSetting ControlID="lblAdminFrequency" CustomStringID="/SpamDigestAdmin_ascx.lblAdminFrequency" />
  <me:StringsProviderSetting ControlID="lblAdminDay" CustomStringID="/SpamDigestAdmin_ascx.lblAdminDay" />
  <me:StringsProviderSetting ControlID="lblAdminTime" CustomStringID="/SpamDigestAdmin_ascx.lblAdminTime" />
  <me:StringsProviderSetting ControlID="ltDigestContents" CustomStringID="/SpamDigestAdmin_ascx.ltDigestContents" />
  <me:StringsProviderSetting ControlID="chkTotalAdminCount" CustomStringID="/SpamDigestAdmin_ascx.chkTotalAdminCount" />
  <me:StringsProviderSetting ControlID="chkTotalSpamPerFilter" CustomStringID="/SpamDigestAdmin_ascx.chkTotalSpamPerFilter" />
</me:MEStringsProvider>
<telerik:RadAjaxManagerProxy ID="radAjaxManagerProxyLogs" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:CheckBox ID="chkEnableAdminDigest" runat="server" onclick="setAdminControls();" /><br />
<asp:Label ID="ltAdminOptions" runat="server" /><br />
<asp:Label ID="lblAdminFrequency" runat="server" />
<asp:DropDownList ID="ddlAdminFrequency" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlAdminFrequency_SelectedIndexChanged">
  <asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" />
</asp:DropDownList><br />
<asp:Label ID="lblAdminDay" runat="server" /> <asp:DropDownList ID="ddlAdminDay" runat="server" /><br />
<asp:Label ID="lblAdminTime" runat="server" /> <asp:DropDownList ID="ddlAdminTime" runat="server"><asp:ListItem Value="0">00:00</asp:ListItem><asp:ListItem Value="1">01:00</asp:ListItem><asp:ListItem Value="2">02:00</asp:ListItem><asp:ListItem Value="3">03:00</asp:ListItem><asp:ListItem Value="4">04:00</asp:ListItem><asp:ListItem Value="5">05:00</asp:ListItem><asp:ListItem Value="6">06:00</asp:ListItem><asp:ListItem Value="7">07:00</asp:ListItem><asp:ListItem Value="8">08:00</asp:ListItem><asp:ListItem Value="9">09:00</asp:ListItem><asp:ListItem Value="10">10:00</asp:ListItem><asp:ListItem Value="11">11:00</asp:ListItem><asp:ListItem Value="12">12:00</asp:ListItem><asp:ListItem Value="13">13:00</asp:ListItem><asp:ListItem Value="14">14:00</asp:ListItem><asp:ListItem Value="15">15:00</asp:ListItem><asp:ListItem Value="16">16:00</asp:ListItem><asp:ListItem Value="17">17:00</asp:ListItem><asp:ListItem Value="18">18:00</asp:ListItem><asp:ListItem Value="19">19:00</asp:ListItem><asp:ListItem Value="20">20:00</asp:ListItem><asp:ListItem Value="21">21:00</asp:ListItem><asp:ListItem Value="22">22:00</asp:ListItem><asp:ListItem Value="23">23:00</asp:ListItem></asp:DropDownList><br />
<asp:Literal ID="ltDigestContents" runat="server" /><br />
<asp:CheckBox ID="chkTotalAdminCount" runat="server" /><br />
<asp:CheckBox ID="chkTotalSpamPerFilter" runat="server" /><br />

<asp:Label ID="SuffixContainer" runat="server" />
