<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ListServerPermissions" %>
<%-- Permissions tab of ListServer.aspx: who may post to the list. --%>
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="lblEmailAddress" runat="server" /><br />
<asp:TextBox ID="txtEmail" runat="server" /> <input type="button" value="Add" onclick="addPermission();" /><br />
<asp:Label ID="lblEmailList" runat="server" /><br />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:ListBox ID="lstPermissions" runat="server" /> <input type="button" value="Remove" onclick="removePermission();" />
<asp:Label ID="lblOtherOptions" runat="server" /><br />
<asp:CheckBox ID="chkPermissionPasswordRequired" runat="server" />
<asp:TextBox ID="txtPermissionPassword" runat="server" TextMode="Password" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblEmailAddress" CustomStringID="/ListServerPermissions_ascx.lblEmailAddress" />
  <me:StringsProviderSetting ControlID="lblEmailList" CustomStringID="/ListServerPermissions_ascx.lblEmailList" />
  <me:StringsProviderSetting ControlID="lblDesc" CustomStringID="/ListServerPermissions_ascx.lblDesc" />
  <me:StringsProviderSetting ControlID="lblOtherOptions" CustomStringID="/ListServerPermissions_ascx.lblOtherOptions" />
  <me:StringsProviderSetting ControlID="chkPermissionPasswordRequired" CustomStringID="/ListServerPermissions_ascx.chkPermissionPasswordRequired" />
</me:MEStringsProvider>
