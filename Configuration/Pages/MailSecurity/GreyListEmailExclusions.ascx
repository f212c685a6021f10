<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.GreyListEmailExclusions" %>
<%-- E-mail exclusions tab of GreyList.aspx (class in GreyListEmailExclusions_ascx.ascx.cs); the list is kept in the session until Apply. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LbDirectionDesc" />
  <me:StringsProviderSetting ControlID="rbFrom" />
  <me:StringsProviderSetting ControlID="rbTo" />
  <me:StringsProviderSetting ControlID="lblEditEmailsTitle" />
  <me:StringsProviderSetting ControlID="BTN_EmailsADD" />
  <me:StringsProviderSetting ControlID="lblEmailListHeader" />
  <me:StringsProviderSetting ControlID="BTN_EmailsREMOVE" />
  <me:StringsProviderSetting ControlID="lblOptionsHeader" />
  <me:StringsProviderSetting ControlID="chkEmailExcludeWhiteList" />
  <me:StringsProviderSetting ControlID="lblEmailAddresses" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblEmailAddresses" runat="server" /><br />
<asp:Label ID="LbDirectionDesc" runat="server" /><br />
<asp:RadioButton ID="rbFrom" runat="server" GroupName="rb" /><br />
<asp:RadioButton ID="rbTo" runat="server" GroupName="rb" /><br />
<asp:Label ID="lblEditEmailsTitle" runat="server" /><br />
<asp:TextBox ID="TXB_Emails" runat="server" /><br />
<asp:Label ID="lbAddError" runat="server" /><br />
<asp:Button ID="BTN_EmailsADD" runat="server" Text="BTN_EmailsADD" OnClick="BTN_EmailsADD_Click" /><br />
<asp:Label ID="lblEmailListHeader" runat="server" /><br />
<telerik:RadGrid ID="grdRules" runat="server" AutoGenerateColumns="false" OnNeedDataSource="grdRules_NeedDataSource" OnItemDataBound="grdRules_ItemDataBound" OnDataBound="grdRules_DataBound">
  <MasterTableView>
    <Columns>
      <telerik:GridTemplateColumn UniqueName="Select">
        <HeaderTemplate><asp:CheckBox ID="chkHeader" runat="server" AutoPostBack="true" OnCheckedChanged="ToggleSelectedState" /></HeaderTemplate>
        <ItemTemplate><asp:CheckBox ID="chkIsEnabled" runat="server" Checked='<%# Eval("IsSelected") %>' /></ItemTemplate>
      </telerik:GridTemplateColumn>
      <telerik:GridBoundColumn UniqueName="GreyListExclusionDirection" DataField="GreyListExclusionDirection" />
      <telerik:GridBoundColumn UniqueName="Exclusion" DataField="Exclusion" />
    </Columns>
  </MasterTableView>
</telerik:RadGrid><br />
<asp:Button ID="BTN_EmailsREMOVE" runat="server" Text="BTN_EmailsREMOVE" OnClick="BTN_EmailsREMOVE_Click" /><br />
<asp:Label ID="lblOptionsHeader" runat="server" /><br />
<asp:CheckBox ID="chkEmailExcludeWhiteList" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<telerik:RadAjaxManager ID="RadAjaxManager1" runat="server" /><br />
<telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server" /><br />
<input type="hidden" id="hiddenInput1" runat="server" /><br />
