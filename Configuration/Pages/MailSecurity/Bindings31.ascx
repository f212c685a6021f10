<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.Bindings31" %>
<%-- SMTP binding tab of general.aspx: the SMTP virtual server the product binds to. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LBL_Desc" />
</me:MEStringsProvider>
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Label ID="LBL_Desc" runat="server" /><br />
<asp:RadioButtonList ID="RadioButtonList1" runat="server" />
<asp:ListBox ID="ListBox1" runat="server" Visible="false" />
<input type="hidden" id="bindinginstance" runat="server" />
<input type="hidden" id="txtError" runat="server" />
<asp:Label ID="LBL_BindingError" runat="server" CssClass="error" />
<asp:Literal ID="SuffixContainer" runat="server" />
