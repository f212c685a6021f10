<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.UserManager" %>
<%-- Local users tab of general.aspx (installations without Active Directory): the list is edited in the browser and
     posted in hiddenInput4. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtuEmail" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Literal ID="LBL_Title" runat="server" /><br />
<asp:Literal ID="LtuEmail" runat="server" /> <asp:TextBox ID="TXB_AddUser" runat="server" />
<input type="button" id="BtnAddUser" runat="server" value="Add" onclick="addUser()" /><br />
<asp:ListBox ID="LB_Users" runat="server" Rows="8" SelectionMode="Multiple" />
<input type="button" id="BtnRemoveUser" runat="server" value="Remove" onclick="removeUser()" />
<input type="hidden" id="hiddenInput4" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
