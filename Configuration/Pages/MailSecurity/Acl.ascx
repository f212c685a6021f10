<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.acl" %>
<%-- Access control tab of ACLManager.aspx: the accounts of the user management with their roles; accounts are added
     through the lookup popup acluserlookup.aspx (BtnOpenWin reloads the list when it closes). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="rdbUseActiveDirectory" />
  <me:StringsProviderSetting ControlID="rdbUseLocalMachine" />
  <me:StringsProviderSetting ControlID="BtnOpenACLWindow" />
</me:MEStringsProvider>
<telerik:RadAjaxManager ID="radAjaxManager" runat="server" OnAjaxRequest="radAjaxManager_AjaxRequest" />
<asp:Literal ID="PrefixContainer" runat="server" />
<table>
  <tr id="rowDirectory" runat="server"><td>
    <asp:RadioButton ID="rdbUseActiveDirectory" runat="server" GroupName="source" />
    <asp:RadioButton ID="rdbUseLocalMachine" runat="server" GroupName="source" />
  </td></tr>
</table>
<asp:Label ID="lblRoleError" runat="server" CssClass="error" />
<asp:GridView ID="GvSidRoles" runat="server" AutoGenerateColumns="false" DataKeyNames="sid">
  <Columns>
    <asp:ImageField DataImageUrlField="isGroup" />
    <asp:BoundField DataField="RoleName" />
    <asp:TemplateField><ItemTemplate><asp:CheckBox ID="cbFullAdmin" runat="server" Checked='<%# Eval("gcbFullAdmin") %>' Enabled='<%# Eval("locked") %>' /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField><ItemTemplate><asp:CheckBox ID="cbQuarantineAccess" runat="server" Checked='<%# Eval("gcbQuarantine") %>' Enabled='<%# Eval("locked") %>' /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField><ItemTemplate><asp:CheckBox ID="cbReporting" runat="server" Checked='<%# Eval("gcbReporting") %>' Enabled='<%# Eval("locked") %>' /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField><ItemTemplate><asp:CheckBox ID="cbRss" runat="server" Checked='<%# Eval("gcbRSS") %>' Enabled='<%# Eval("locked") %>' /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField><ItemTemplate><asp:LinkButton ID="LbRemove" runat="server" OnClick="LbRemoveClick" CommandArgument='<%# Eval("sid") %>' Visible='<%# Eval("locked") %>'>X</asp:LinkButton></ItemTemplate></asp:TemplateField>
  </Columns>
</asp:GridView>
<asp:Label ID="lbError" runat="server" CssClass="error" />
<asp:Button ID="BtnOpenACLWindow" runat="server" OnClientClick="window.open('acluserlookup.aspx', 'acluserlookup', 'width=640,height=480'); return false;" />
<asp:Button ID="BtnOpenWin" runat="server" Text="Reload" OnClick="BtnOpenWin_Click" style="display:none" />
<asp:Literal ID="LtScript" runat="server" />
<asp:Literal ID="SuffixContainer" runat="server" />
