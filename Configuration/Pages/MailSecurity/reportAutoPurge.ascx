<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.reportAutoPurge" %>
<%-- Auto-purge tab of reportingnew.aspx: whether old report entries are purged and after how many months (Rule://reportingautopurge/<AutoPurge>). --%>
<me:MEStringsProvider ID="stringsProvider" runat="server">
  <me:StringsProviderSetting ControlID="LtTabTitle" CustomStringID="/reportAutoPurge_ascx.LtTabTitle" />
  <me:StringsProviderSetting ControlID="LbReportAutoPurgeDesc" CustomStringID="/reportAutoPurge_ascx.LbReportAutoPurgeDesc" />
  <me:StringsProviderSetting ControlID="CbEnableAutoPurge" CustomStringID="/reportAutoPurge_ascx.CbEnableAutoPurge" />
  <me:StringsProviderSetting ControlID="LtNumberDesc" CustomStringID="/reportAutoPurge_ascx.LtNumberDesc" />
</me:MEStringsProvider>
<telerik:RadAjaxManager ID="telAjaxMan" runat="server" />
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Label ID="LtTabTitle" runat="server" /><br />
<asp:Label ID="LbReportAutoPurgeDesc" runat="server" /><br />
<asp:CheckBox ID="CbEnableAutoPurge" runat="server" AutoPostBack="true" OnCheckedChanged="CbEnableAutoPurge_CheckedChanged" /><br />
<telerik:RadNumericTextBox ID="TxtMonthsToStore" runat="server" MinValue="1" MaxValue="120" />
<asp:Literal ID="LtNumberDesc" runat="server" />
<asp:PlaceHolder ID="PlaceHolder1" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
