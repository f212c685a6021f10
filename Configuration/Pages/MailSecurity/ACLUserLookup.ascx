<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ACLUserLookup" %>
<%-- Account lookup of the access control page: searches accounts and groups by name; the selected ones join the
     session's user management as basic users, and the popup returns to its opener (returnToParent). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="BtnSearch" />
  <me:StringsProviderSetting ControlID="BtnCloseWindow" />
</me:MEStringsProvider>
<script type="text/javascript">
  function returnToParent(reload) {
    if (window.opener && reload) { var b = window.opener.document.querySelector("input[id$='BtnOpenWin']"); if (b) b.click(); }
    window.close();
  }
</script>
<telerik:RadAjaxManager ID="radajaxmanager" runat="server" />
<telerik:RadAjaxLoadingPanel ID="ldgBar" runat="server"><asp:Image ID="imgLoadingBar" runat="server" ImageUrl="~/Img/loading.gif" /></telerik:RadAjaxLoadingPanel>
<telerik:RadTabStrip ID="rtb1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
  <Tabs><telerik:RadTab /></Tabs>
</telerik:RadTabStrip>
<telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
  <telerik:RadPageView ID="RadPageView1" runat="server">
    <asp:Literal ID="PrefixContainer" runat="server" />
    <asp:TextBox ID="TxtUser_Group" runat="server" /> <asp:Button ID="BtnSearch" runat="server" OnClick="BtnSearchClick" />
    <asp:Label ID="LbError" runat="server" CssClass="error" />
    <asp:GridView ID="GvUserGroupList" runat="server" AutoGenerateColumns="false" DataKeyNames="SID,IsGroup,Username">
      <Columns>
        <asp:TemplateField>
          <HeaderTemplate><asp:CheckBox ID="cbSelectedHeader" runat="server" AutoPostBack="true" OnCheckedChanged="cbSelectedHeader_CheckedChanged" /></HeaderTemplate>
          <ItemTemplate><asp:CheckBox ID="cbSelected" runat="server" /></ItemTemplate>
        </asp:TemplateField>
        <asp:ImageField DataImageUrlField="imgURL" />
        <asp:BoundField DataField="DisplayName" />
        <asp:BoundField DataField="Email" />
        <asp:BoundField DataField="Alias" HtmlEncode="false" />
      </Columns>
    </asp:GridView>
    <asp:Button ID="BtnCloseWindow" runat="server" OnClick="BtnCloseWindowClick" />
    <asp:Literal ID="LtScript" runat="server" />
    <asp:Literal ID="SuffixContainer" runat="server" />
  </telerik:RadPageView>
</telerik:RadMultiPage>
