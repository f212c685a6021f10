<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SenderPolicyFrameworkEmailExceptions" %>
<%-- EmailExceptions tab of SenderPolicyFramework.aspx. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkEmailException" />
  <me:StringsProviderSetting ControlID="btnAddEmail" />
  <me:StringsProviderSetting ControlID="btnDeleteEmail" />
  <me:StringsProviderSetting ControlID="lblEmailException" />
  <me:StringsProviderSetting ControlID="lblEmailExceptionItem" />
  <me:StringsProviderSetting ControlID="lblEmailExceptionDescription" />
  <me:StringsProviderSetting ControlID="lblEmailExceptionList" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkEmailException" runat="server" /><br />
<asp:Label ID="lblEmailException" runat="server" /><br />
<asp:Label ID="lblEmailExceptionItem" runat="server" /><br />
<asp:TextBox ID="txtEmailItem" runat="server" /><br />
<asp:Label ID="lblEmailExceptionDescription" runat="server" /><br />
<asp:TextBox ID="txtEmailDescription" runat="server" /><br />
<asp:Button ID="btnAddEmail" runat="server" Text="btnAddEmail" OnClick="btnAddEmail_Click" /><br />
<asp:Label ID="lblEmailExceptionList" runat="server" /><br />
<asp:Button ID="btnDeleteEmail" runat="server" Text="btnDeleteEmail" OnClick="btnDeleteEmail_Click" /><br />
<telerik:RadGrid ID="grdRulesEmail" runat="server" AutoGenerateColumns="true" OnDataBound="grdRulesEmail_DataBound" OnItemDataBound="grdRulesEmail_ItemDataBound">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkHeaderEmail" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedStateEmail" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsEnabledEmail" runat="server" /></ItemTemplate>
      </telerik:GridTemplateColumn>
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
