<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ListServerDatabase" %>
<%-- Database tab of ListServer.aspx: the subscribers database (Access file or SQL Server). --%>
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="lblListServerDBSettings" runat="server" /><br />
<asp:Label ID="lblDBTypeTitle" runat="server" /><br />
<asp:Label ID="lblDBType" runat="server" /><br />
<asp:Label ID="lblDBLocationTitle" runat="server" /><br />
<asp:Label ID="lblDBLocation" runat="server" /><br />
<asp:Label ID="lblDBTableTitle" runat="server" /><br />
<asp:DropDownList ID="ddlTable" runat="server" /> <input type="button" value="Create database" onclick="createDB();" /> <input type="button" value="List tables" onclick="loadTables();" />
<asp:RadioButton ID="rdbMSAccess" runat="server" GroupName="DBType" />
<asp:RadioButton ID="rdbMSSQL" runat="server" GroupName="DBType" />
<asp:Label ID="lblFile" runat="server" /><br />
<asp:TextBox ID="txtFile" runat="server" /><br />
<asp:Label ID="lblNewDBDesc" runat="server" /><br />
<asp:Label ID="lblServer" runat="server" /><br />
<telerik:RadComboBox ID="ddlServer" runat="server" /> <input type="button" value="List servers" onclick="loadServers();" /><br />
<asp:Label ID="lblDatabase" runat="server" /><br />
<telerik:RadComboBox ID="ddlDatabase" runat="server" /> <input type="button" value="List databases" onclick="loadDatabases();" /><br />
<asp:Label ID="lblUser" runat="server" /><br />
<asp:TextBox ID="txtUser" runat="server" /><br />
<asp:Label ID="lblPassword" runat="server" /><br />
<asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /><br />
<asp:Label ID="lblExistingFile" runat="server" Visible="false" /><br />
<asp:TextBox ID="txtExistingFile" runat="server" Visible="false" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblListServerDBSettings" CustomStringID="/ListServerDatabase_ascx.lblListServerDBSettings" />
  <me:StringsProviderSetting ControlID="lblDBTypeTitle" CustomStringID="/ListServerDatabase_ascx.lblDBTypeTitle" />
  <me:StringsProviderSetting ControlID="lblDBLocationTitle" CustomStringID="/ListServerDatabase_ascx.lblDBLocationTitle" />
  <me:StringsProviderSetting ControlID="lblDBTableTitle" CustomStringID="/ListServerDatabase_ascx.lblDBTableTitle" />
  <me:StringsProviderSetting ControlID="rdbMSAccess" CustomStringID="/ListServerDatabase_ascx.rdbMSAccess" />
  <me:StringsProviderSetting ControlID="rdbMSSQL" CustomStringID="/ListServerDatabase_ascx.rdbMSSQL" />
  <me:StringsProviderSetting ControlID="lblFile" CustomStringID="/ListServerDatabase_ascx.lblFile" />
  <me:StringsProviderSetting ControlID="lblNewDBDesc" CustomStringID="/ListServerDatabase_ascx.lblNewDBDesc" />
  <me:StringsProviderSetting ControlID="lblServer" CustomStringID="/ListServerDatabase_ascx.lblServer" />
  <me:StringsProviderSetting ControlID="lblDatabase" CustomStringID="/ListServerDatabase_ascx.lblDatabase" />
  <me:StringsProviderSetting ControlID="lblUser" CustomStringID="/ListServerDatabase_ascx.lblUser" />
  <me:StringsProviderSetting ControlID="lblPassword" CustomStringID="/ListServerDatabase_ascx.lblPassword" />
</me:MEStringsProvider>
