<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ListServerGeneral" %>
<%-- General tab of ListServer.aspx: list name, address and options. --%>
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="lblDisplayNameTitle" runat="server" /><br />
<asp:Label ID="lblDisplayName" runat="server" /><br />
<asp:TextBox ID="txtDisplayName" runat="server" /><br />
<asp:Label ID="lblListServerSettings" runat="server" /><br />
<asp:Label ID="lblType" runat="server" /><br />
<asp:RadioButton ID="rdbNewsletter" runat="server" GroupName="ListType" />
<asp:RadioButton ID="rdbDiscussion" runat="server" GroupName="ListType" />
<asp:Label ID="lblListName" runat="server" /><br />
<asp:TextBox ID="txtListName" runat="server" /><br />
<asp:Label ID="lblDomain" runat="server" /><br />
<asp:DropDownList ID="ddlDomain" runat="server" />
<asp:Label ID="lblListEmailAddress" runat="server" Visible="false" /><br />
<asp:TextBox ID="txtListEmailAddresses" runat="server" Visible="false" /><br />
<asp:Label ID="lblOtherOptions" runat="server" /><br />
<asp:CheckBox ID="chkUnsubscribeNDRAndMove" runat="server" />
<asp:TextBox ID="txtNDRFolder" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblDisplayNameTitle" CustomStringID="/ListServerGeneral_ascx.lblDisplayNameTitle" />
  <me:StringsProviderSetting ControlID="lblDisplayName" CustomStringID="/ListServerGeneral_ascx.lblDisplayName" />
  <me:StringsProviderSetting ControlID="lblListServerSettings" CustomStringID="/ListServerGeneral_ascx.lblListServerSettings" />
  <me:StringsProviderSetting ControlID="lblType" CustomStringID="/ListServerGeneral_ascx.lblType" />
  <me:StringsProviderSetting ControlID="rdbNewsletter" CustomStringID="/ListServerGeneral_ascx.rdbNewsletter" />
  <me:StringsProviderSetting ControlID="rdbDiscussion" CustomStringID="/ListServerGeneral_ascx.rdbDiscussion" />
  <me:StringsProviderSetting ControlID="lblListName" CustomStringID="/ListServerGeneral_ascx.lblListName" />
  <me:StringsProviderSetting ControlID="lblDomain" CustomStringID="/ListServerGeneral_ascx.lblDomain" />
  <me:StringsProviderSetting ControlID="lblOtherOptions" CustomStringID="/ListServerGeneral_ascx.lblOtherOptions" />
  <me:StringsProviderSetting ControlID="chkUnsubscribeNDRAndMove" CustomStringID="/ListServerGeneral_ascx.chkUnsubscribeNDRAndMove" />
</me:MEStringsProvider>
