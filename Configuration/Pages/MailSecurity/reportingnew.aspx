<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.reportingnew" %>
<%@ Register TagPrefix="uc" TagName="AutoPurge" Src="reportAutoPurge.ascx" %>
<%-- Reporting settings (109 reportingnew): reporting on or off, the reporting database (Firebird file or SQL Server) and the auto-purge tab. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LBL_Desc" CustomStringID="/reportingnew_aspx.LBL_Desc" />
  <me:StringsProviderSetting ControlID="CHK_Enable" CustomStringID="/reportingnew_aspx.CHK_Enable" />
  <me:StringsProviderSetting ControlID="LBL_CurrDbFS" CustomStringID="/reportingnew_aspx.LBL_CurrDbFS" />
  <me:StringsProviderSetting ControlID="LBL_CurrDbType" CustomStringID="/reportingnew_aspx.LBL_CurrDbType" />
  <me:StringsProviderSetting ControlID="LBL_CurrDbLoc" CustomStringID="/reportingnew_aspx.LBL_CurrDbLoc" />
  <me:StringsProviderSetting ControlID="LBL_NewDbFS" CustomStringID="/reportingnew_aspx.LBL_NewDbFS" />
  <me:StringsProviderSetting ControlID="LtDbType" CustomStringID="/reportingnew_aspx.LtDbType" />
  <me:StringsProviderSetting ControlID="RB_Firebird" CustomStringID="/reportingnew_aspx.Firebird" />
  <me:StringsProviderSetting ControlID="RB_SQL" CustomStringID="/reportingnew_aspx.MsSql" />
  <me:StringsProviderSetting ControlID="LtMsSqlSerReporting" CustomStringID="/reportingnew_aspx.LtMsSqlSerReporting" />
  <me:StringsProviderSetting ControlID="LBL_SQLServer" CustomStringID="/reportingnew_aspx.LBL_SQLServer" />
  <me:StringsProviderSetting ControlID="LBL_SqlServerText" CustomStringID="/reportingnew_aspx.LBL_SqlServerText" />
  <me:StringsProviderSetting ControlID="LBL_SQLUser" CustomStringID="/reportingnew_aspx.LBL_SQLUser" />
  <me:StringsProviderSetting ControlID="LBL_SQLPassword" CustomStringID="/reportingnew_aspx.LBL_SQLPassword" />
  <me:StringsProviderSetting ControlID="LBL_SQLDatabase" CustomStringID="/reportingnew_aspx.LBL_SQLDatabase" />
  <me:StringsProviderSetting ControlID="LtMsAReporting" CustomStringID="/reportingnew_aspx.LtMsAReporting" />
  <me:StringsProviderSetting ControlID="lblFirebirdNote" CustomStringID="/reportingnew_aspx.lblFirebirdNote" />
  <me:StringsProviderSetting ControlID="LBL_FirebirdFile" CustomStringID="/reportingnew_aspx.LBL_FirebirdFile" />
</me:MEStringsProvider>
  <script type="text/javascript">function validateInput() { return true; }</script>
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="tsTabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="tbRep" /><telerik:RadTab Value="tbAutPurg" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvExploit" runat="server">
      <asp:Label ID="PrefixContainer" runat="server" />
      <asp:Label ID="LBL_Desc" runat="server" /><br />
      <asp:CheckBox ID="CHK_Enable" runat="server" /><br />
      <asp:Label ID="LBL_CurrDbFS" runat="server" /><br />
      <asp:Label ID="LBL_CurrDbType" runat="server" /> <asp:Label ID="LBL_CurrDbTypeSet" runat="server" /><br />
      <asp:Label ID="LBL_CurrDbLoc" runat="server" /> <asp:Label ID="LBL_CurrDbLocSet" runat="server" /><br />
      <asp:Label ID="LBL_NewDbFS" runat="server" /><br />
      <asp:Literal ID="LtDbType" runat="server" />
      <asp:RadioButton ID="RB_Firebird" runat="server" GroupName="DbType" AutoPostBack="true" OnCheckedChanged="RB_Firebird_CheckedChanged" />
      <asp:RadioButton ID="RB_SQL" runat="server" GroupName="DbType" AutoPostBack="true" OnCheckedChanged="RB_SQL_CheckedChanged" /><br />
      <asp:Panel ID="Panel1" runat="server">
        <asp:Literal ID="LtMsSqlSerReporting" runat="server" /><br />
        <asp:RadioButton ID="LBL_SQLServer" runat="server" GroupName="SqlServer" AutoPostBack="true" OnCheckedChanged="LBL_SQLServer_CheckedChanged" />
        <asp:DropDownList ID="DDL_Servers" runat="server" OnSelectedIndexChanged="DDL_Servers_SelectedIndexChanged" /><br />
        <asp:RadioButton ID="LBL_SqlServerText" runat="server" GroupName="SqlServer" AutoPostBack="true" OnCheckedChanged="LBL_SqlServerText_CheckedChanged" />
        <asp:TextBox ID="TXB_ManualServer" runat="server" OnTextChanged="TXB_ManualServer_TextChanged" /><br />
        <asp:Label ID="LBL_SQLUser" runat="server" /> <asp:TextBox ID="TXB_SqlUser" runat="server" /><br />
        <asp:Label ID="LBL_SQLPassword" runat="server" /> <asp:TextBox ID="TXB_SqlPw" runat="server" TextMode="Password" />
        <asp:Button ID="BTN_DbRefresh" runat="server" Text="Refresh" OnClick="Button2_Click" /><br />
        <asp:Label ID="LBL_SQLDatabase" runat="server" /> <asp:DropDownList ID="DDL_Databases" runat="server" /><br />
        <asp:Label ID="LBL_SQLServerOld" runat="server" /> <asp:Label ID="LBL_SQLServerTextOld" runat="server" />
      </asp:Panel>
      <asp:Panel ID="Panel2" runat="server">
        <asp:Literal ID="LtMsAReporting" runat="server" /><br />
        <asp:Label ID="lblFirebirdNote" runat="server" /><br />
        <asp:Label ID="LBL_FirebirdFile" runat="server" /> <asp:TextBox ID="TXB_FileLocation" runat="server" />
      </asp:Panel>
      <asp:Label ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
    <telerik:RadPageView ID="rpvAutoPurge" runat="server"><uc:AutoPurge ID="reportAutoPurge1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="BtnApply" runat="server" Text="Apply" OnClick="BtnApplyClick" />
  <asp:Button ID="BTN_Cancel" runat="server" Text="Cancel" OnClick="BTN_Cancel_Click" />
  <asp:Label ID="LBL_Saved" runat="server" Visible="false" />
  <asp:Label ID="LBL_Message" runat="server" Visible="false" ForeColor="Red" />
</asp:Content>
