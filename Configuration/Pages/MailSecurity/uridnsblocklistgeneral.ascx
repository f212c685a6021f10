<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.uridnsblocklistgeneral" %>
<%-- General tab of uridnsblocklist.aspx: the URI DNS blocklists (add, enable, disable, delete; priority moves through the AJAX manager). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkURIDNSBlocklist" />
  <me:StringsProviderSetting ControlID="lblURIDNSHeader" />
  <me:StringsProviderSetting ControlID="lblDomainTitle" />
  <me:StringsProviderSetting ControlID="btnAddURI" />
  <me:StringsProviderSetting ControlID="lblURIDNSListHeader" />
  <me:StringsProviderSetting ControlID="BTN_Enable" />
  <me:StringsProviderSetting ControlID="BTN_Disable" />
  <me:StringsProviderSetting ControlID="BTN_Delete" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkURIDNSBlocklist" runat="server" /><br />
<asp:Label ID="lblURIDNSHeader" runat="server" /><br />
<asp:Label ID="lblDomainTitle" runat="server" /> <asp:TextBox ID="TXB_URIs" runat="server" />
<asp:Button ID="btnAddURI" runat="server" Text="Add" OnClick="btnAddURI_Click" /><br />
<asp:Label ID="lblURIDNSListHeader" runat="server" /><br />
<telerik:RadGrid ID="grdRules" runat="server" AutoGenerateColumns="false" OnItemDataBound="grdRules_ItemDataBound" OnDataBound="grdRules_DataBound">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedState" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsEnabled" runat="server" /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridBoundColumn UniqueName="Name" DataField="Name" />
      <telerik:GridBoundColumn UniqueName="Status" DataField="Status" />
      <telerik:GridBoundColumn UniqueName="Priority" DataField="Priority" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Button ID="BTN_Enable" runat="server" Text="Enable" OnClick="BTN_Enable_Click1" />
<asp:Button ID="BTN_Disable" runat="server" Text="Disable" OnClick="BTN_Disable_Click1" />
<asp:Button ID="BTN_Delete" runat="server" Text="Delete" OnClick="BTN_Delete_Click1" />
<asp:Button ID="BTN_Clear" runat="server" Text="Clear" OnClick="BTN_Clear_Click1" /><br />
<input type="hidden" id="hiddenInput1" runat="server" />
<telerik:RadAjaxManager ID="radAjaxManager" runat="server" OnAjaxRequest="radAjaxManager_AjaxRequest" />
<asp:Label ID="SuffixContainer" runat="server" />
