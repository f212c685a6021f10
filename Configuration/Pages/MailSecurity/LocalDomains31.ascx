<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.LocalDomains31" %>
<%-- Local domains tab of general.aspx: the domains kept in the page's view state until Apply. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtDomain" />
  <me:StringsProviderSetting ControlID="LtDesc" />
  <me:StringsProviderSetting ControlID="btnAddDomain" />
  <me:StringsProviderSetting ControlID="btnRemove" />
</me:MEStringsProvider>
<telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Literal ID="ltSubTitle" runat="server" /><br />
<asp:Label ID="LtDomain" runat="server" /> <asp:TextBox ID="txtDomain" runat="server" />
<asp:Label ID="LtDesc" runat="server" /> <asp:TextBox ID="txtDescription" runat="server" />
<asp:Button ID="btnAddDomain" runat="server" OnClick="btnAddDomain_Click" />
<asp:Label ID="lblAddError" runat="server" CssClass="error" /><br />
<asp:Literal ID="LtLdl" runat="server" />
<telerik:RadGrid ID="grdRules" runat="server" AutoGenerateColumns="true" OnDataBound="grdRules_DataBound" OnItemDataBound="grdRules_ItemDataBound">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedState" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsEnabled" runat="server" /></ItemTemplate>
      </telerik:GridTemplateColumn>
    </Columns>
  </MasterTableView>
</telerik:RadGrid>
<asp:Button ID="btnRemove" runat="server" OnClick="btnRemove_Click" />
<asp:Literal ID="SuffixContainer" runat="server" />
