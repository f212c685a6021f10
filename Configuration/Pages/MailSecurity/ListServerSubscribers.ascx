<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ListServerSubscribers" %>
<%-- Subscribers tab of ListServer.aspx: the list members (listed by the page method LoadSubscribersPaging; Add and Remove are sent with Save). --%>
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="lblSubscriber" runat="server" /><br />
<asp:Label ID="lblEmail" runat="server" /><br />
<asp:TextBox ID="txtEmail" runat="server" /><br />
<asp:Label ID="lblFirstName" runat="server" /><br />
<asp:TextBox ID="txtFirstName" runat="server" /><br />
<asp:Label ID="lblLastName" runat="server" /><br />
<asp:TextBox ID="txtLastName" runat="server" /><br />
<asp:Label ID="lblCompany" runat="server" /><br />
<asp:TextBox ID="txtCompany" runat="server" /> <input type="button" value="Add" onclick="addSubscriber();" /><br />
<select id="lstSubscribers" size="6"></select> <input type="button" value="Remove" onclick="removeSubscriber();" /><br />
<asp:Label ID="lblEmailList" runat="server" /><br />
<asp:Label ID="lblDesc" runat="server" /><br />
<asp:TextBox ID="txtSubscribersDBType" runat="server" Visible="false" /><br />
<asp:TextBox ID="txtSubscribersDBPath" runat="server" Visible="false" /><br />
<asp:TextBox ID="txtSubscribersDBServer" runat="server" Visible="false" /><br />
<asp:TextBox ID="txtSubscribersDBDatabase" runat="server" Visible="false" /><br />
<asp:TextBox ID="txtSubscribersDBUsername" runat="server" Visible="false" /><br />
<asp:TextBox ID="txtSubscribersDBPassword" runat="server" Visible="false" TextMode="Password" /><br />
<asp:TextBox ID="txtSubscribersDBTable" runat="server" Visible="false" /><br />
<asp:Label ID="lblSubscriberCount" runat="server" Visible="false" /><br />
<asp:Label ID="lblOtherOptions" runat="server" /><br />
<asp:CheckBox ID="chkDeleteUsersOnUnsubscribe" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblSubscriber" CustomStringID="/ListServerSubscribers_ascx.lblSubscriber" />
  <me:StringsProviderSetting ControlID="lblEmail" CustomStringID="/ListServerSubscribers_ascx.lblEmail" />
  <me:StringsProviderSetting ControlID="lblFirstName" CustomStringID="/ListServerSubscribers_ascx.lblFirstName" />
  <me:StringsProviderSetting ControlID="lblLastName" CustomStringID="/ListServerSubscribers_ascx.lblLastName" />
  <me:StringsProviderSetting ControlID="lblCompany" CustomStringID="/ListServerSubscribers_ascx.lblCompany" />
  <me:StringsProviderSetting ControlID="lblEmailList" CustomStringID="/ListServerSubscribers_ascx.lblEmailList" />
  <me:StringsProviderSetting ControlID="lblDesc" CustomStringID="/ListServerSubscribers_ascx.lblDesc" />
  <me:StringsProviderSetting ControlID="lblOtherOptions" CustomStringID="/ListServerSubscribers_ascx.lblOtherOptions" />
  <me:StringsProviderSetting ControlID="chkDeleteUsersOnUnsubscribe" CustomStringID="/ListServerSubscribers_ascx.chkDeleteUsersOnUnsubscribe" />
</me:MEStringsProvider>
