<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SenderPolicyFrameworkIPExceptions" %>
<%-- IPExceptions tab of SenderPolicyFramework.aspx. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkIPException" />
  <me:StringsProviderSetting ControlID="btnAddIP" />
  <me:StringsProviderSetting ControlID="btnDeleteIP" />
  <me:StringsProviderSetting ControlID="lblIPException" />
  <me:StringsProviderSetting ControlID="lblIPExceptionItem" />
  <me:StringsProviderSetting ControlID="lblIPExceptionDescription" />
  <me:StringsProviderSetting ControlID="lblIPExceptionList" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkIPException" runat="server" /><br />
<asp:Label ID="lblIPException" runat="server" /><br />
<asp:Label ID="lblIPExceptionItem" runat="server" /><br />
<asp:TextBox ID="txtIPItem" runat="server" /><br />
<asp:Label ID="lblIPExceptionDescription" runat="server" /><br />
<asp:TextBox ID="txtIPDescription" runat="server" /><br />
<asp:Button ID="btnAddIP" runat="server" Text="btnAddIP" OnClick="btnAddIP_Click" /><br />
<asp:Label ID="lblIPExceptionList" runat="server" /><br />
<asp:Button ID="btnDeleteIP" runat="server" Text="btnDeleteIP" OnClick="btnDeleteIP_Click" /><br />
<telerik:RadAjaxManager ID="radAjaxManager" runat="server" OnAjaxRequest="radAjaxManager_AjaxRequest" /><br />
<telerik:RadGrid ID="grdRulesIP" runat="server" AutoGenerateColumns="true" OnDataBound="grdRulesIP_DataBound" OnItemDataBound="grdRulesIP_ItemDataBound">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkHeaderIP" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedStateIP" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsEnabledIP" runat="server" /></ItemTemplate>
      </telerik:GridTemplateColumn>
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
