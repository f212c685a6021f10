<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.POP2ExchangeDialup" %>
<%-- Dial-up tab of POP2Exchange.aspx: the dial-up profile (the machine's phone book) and when to dial. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkIsDialogEnabled" CustomStringID="/POP2ExchangeDialup_ascx.chkIsDialogEnabled" />
  <me:StringsProviderSetting ControlID="lblDialupProfile" CustomStringID="/POP2ExchangeDialup_ascx.lblDialupProfile" />
  <me:StringsProviderSetting ControlID="rdbIfNoConDial" CustomStringID="/POP2ExchangeDialup_ascx.rdbIfNoConDial" />
  <me:StringsProviderSetting ControlID="rdbProcessWhenCon" CustomStringID="/POP2ExchangeDialup_ascx.rdbProcessWhenCon" />
  <me:StringsProviderSetting ControlID="rdbDialOnDemand" CustomStringID="/POP2ExchangeDialup_ascx.rdbDialOnDemand" />
  <me:StringsProviderSetting ControlID="lblUsername" CustomStringID="/POP2ExchangeDialup_ascx.lblUsername" />
  <me:StringsProviderSetting ControlID="lblPassword" CustomStringID="/POP2ExchangeDialup_ascx.lblPassword" />
  <me:StringsProviderSetting ControlID="lblSchedule" CustomStringID="/POP2ExchangeDialup_ascx.lblSchedule" />
  <me:StringsProviderSetting ControlID="lblSendEvery" CustomStringID="/POP2ExchangeDialup_ascx.lblSendEvery" />
  <me:StringsProviderSetting ControlID="lblAt" CustomStringID="/POP2ExchangeDialup_ascx.lblAt" />
  <me:StringsProviderSetting ControlID="lblMailboxes" CustomStringID="/POP2ExchangeDialup_ascx.lblMailboxes" />
  <me:StringsProviderSetting ControlID="lblProcessEvery" CustomStringID="/POP2ExchangeDialup_ascx.lblProcessEvery" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkIsDialogEnabled" runat="server" /><br />
<asp:Label ID="lblMailboxes" runat="server" /><br />
<asp:Label ID="lblDialupProfile" runat="server" /> <asp:DropDownList ID="ddlDialup" runat="server" /><br />
<asp:RadioButton ID="rdbIfNoConDial" runat="server" GroupName="DialOption" /><br />
<asp:RadioButton ID="rdbProcessWhenCon" runat="server" GroupName="DialOption" /><br />
<asp:RadioButton ID="rdbDialOnDemand" runat="server" GroupName="DialOption" /><br />
<asp:Label ID="lblUsername" runat="server" /> <asp:TextBox ID="txtUsername" runat="server" />
<asp:Label ID="lblPassword" runat="server" /> <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /><br />
<asp:Label ID="lblProcessEvery" runat="server" Visible="false" /> <asp:TextBox ID="txtProcessEvery" runat="server" Visible="false" /><br />
<asp:Label ID="lblSchedule" runat="server" /><br />
<asp:Label ID="lblSendEvery" runat="server" />
<asp:DropDownList ID="ddlFrequency" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" /><asp:ListItem Value="4" /><asp:ListItem Value="5" /><asp:ListItem Value="6" /></asp:DropDownList>
<asp:Label ID="lblAt" runat="server" /> <asp:DropDownList ID="ddlTime" runat="server"><asp:ListItem Value="0">00:00</asp:ListItem><asp:ListItem Value="1">01:00</asp:ListItem><asp:ListItem Value="2">02:00</asp:ListItem><asp:ListItem Value="3">03:00</asp:ListItem><asp:ListItem Value="4">04:00</asp:ListItem><asp:ListItem Value="5">05:00</asp:ListItem><asp:ListItem Value="6">06:00</asp:ListItem><asp:ListItem Value="7">07:00</asp:ListItem><asp:ListItem Value="8">08:00</asp:ListItem><asp:ListItem Value="9">09:00</asp:ListItem><asp:ListItem Value="10">10:00</asp:ListItem><asp:ListItem Value="11">11:00</asp:ListItem><asp:ListItem Value="12">12:00</asp:ListItem><asp:ListItem Value="13">13:00</asp:ListItem><asp:ListItem Value="14">14:00</asp:ListItem><asp:ListItem Value="15">15:00</asp:ListItem><asp:ListItem Value="16">16:00</asp:ListItem><asp:ListItem Value="17">17:00</asp:ListItem><asp:ListItem Value="18">18:00</asp:ListItem><asp:ListItem Value="19">19:00</asp:ListItem><asp:ListItem Value="20">20:00</asp:ListItem><asp:ListItem Value="21">21:00</asp:ListItem><asp:ListItem Value="22">22:00</asp:ListItem><asp:ListItem Value="23">23:00</asp:ListItem></asp:DropDownList>
<input type="button" id="btnAddSchedule" value="Add" onclick="addSchedule()" /> <input type="button" id="btnRemoveSchedule" value="Remove" onclick="removeSelected($e('lstSchedule'))" /><br />
<asp:ListBox ID="lstSchedule" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
