<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.TemplatesControl" %>
<%-- Template list of Templates.aspx (109 TemplatesControl): one link a template folder; none on a multi-server slave. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblTemplatesControlTitle" />
  <me:StringsProviderSetting ControlID="pickTemplateMessage" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="note_label" runat="server" Visible="false" />
<asp:Label ID="lblTemplatesControlTitle" runat="server" /><br />
<asp:Label ID="pickTemplateMessage" runat="server" />
<asp:Repeater ID="allTemplatesTable" runat="server">
  <HeaderTemplate><table class="templates"></HeaderTemplate>
  <ItemTemplate><tr><td><a href="TemplateEdit.aspx?templateId=<%# HttpUtility.UrlEncode((string)Container.DataItem) %>"><%# HttpUtility.HtmlEncode((string)Container.DataItem) %></a></td></tr></ItemTemplate>
  <FooterTemplate></table></FooterTemplate>
</asp:Repeater>
<asp:Label ID="SuffixContainer" runat="server" />
