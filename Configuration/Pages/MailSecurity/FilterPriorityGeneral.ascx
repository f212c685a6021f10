<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.FilterPriorityGeneral" %>
<%-- General tab of FilterPriority.aspx: the anti-spam filters in their order (up and down through the AJAX manager), set as default. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblSpecifyFilterHeader" />
  <me:StringsProviderSetting ControlID="btnSetAsDefault" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblSpecifyFilterHeader" runat="server" /><br />
<telerik:RadGrid ID="grdRules" runat="server" AutoGenerateColumns="false" OnItemDataBound="grdRules_ItemDataBound" OnDataBound="grdRules_DataBound">
  <MasterTableView>
    <Columns>
      <telerik:GridBoundColumn UniqueName="Priority" DataField="Priority" />
      <telerik:GridBoundColumn UniqueName="Name" DataField="Name" />
      <telerik:GridBoundColumn UniqueName="FilterLevel" DataField="FilterLevel" />
      <telerik:GridTemplateColumn UniqueName="UpImg" />
      <telerik:GridTemplateColumn UniqueName="DownImg" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Label ID="lblDisabledModules" runat="server" /><br />
<asp:Button ID="btnSetAsDefault" runat="server" Text="Set as default" OnClick="btnSetAsDefault_Click" /><br />
<telerik:RadAjaxManager ID="radAjaxManager" runat="server" OnAjaxRequest="radAjaxManager_AjaxRequest" />
<asp:Label ID="SuffixContainer" runat="server" />
