<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Quarantine.Today3" %>
<%@ Register TagPrefix="loc" Namespace="LANDETRO.Common.Web.Localization" Assembly="MailEssentials.StringsProvider" %>
<%@ Register TagPrefix="fe" Namespace="LANDETRO.Common.Web.FEViews" Assembly="LANDETRO.Common.Web.FEViews" %>
<%-- Quarantined items list (011 Today3): a folder (?folderID= canned or saved search folder) or a quick search
     (?searchuser=, ?searchreason=, ?searchsubject=); approve, delete, resubmit the selected items or the whole
     folder; a row opens itemPage.aspx. A row's inputs after the selection column's three: its source class (1, an
     Information Store item, is not approved or rescanned) and 1 for a virus item (approval asks first). --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Quarantined items</title>
  <script type="text/javascript">
    // the RSS link of a folder (the code's displayRSSLink) opens the page through the navigation, as qsubroot.aspx's does
    function openLink(pagePath) { var fra = window.parent.frames['fraLeftFrame']; if (fra != null) fra.window.RefreshAndOpen(pagePath); }
  </script>
</head>
<body>
  <form id="Form1" runat="server">
    <loc:StringsProvider ID="StringsProvider1" runat="server" />
    <asp:Label ID="lb_nagware" runat="server" Visible="false" />
    <asp:Label ID="lb_scripttag" runat="server" Visible="false" />
    <asp:ImageButton ID="btn_buynow" runat="server" Visible="false" />
    <asp:ImageButton ID="btn_extendeval" runat="server" Visible="false" />
    <asp:Label ID="ContainerPrefix" runat="server" />
    <asp:Label ID="autopurgeLabel" runat="server" />
    <asp:Label ID="RSSInfoLabel" runat="server" />
    <asp:Label ID="pullDownLabel" runat="server" />
    <asp:DropDownList ID="selectMode" runat="server" AutoPostBack="true">
      <asp:ListItem Value="0">All sources</asp:ListItem>
      <asp:ListItem Value="1">Gateway (SMTP)</asp:ListItem>
      <asp:ListItem Value="2">Information Store (VSAPI)</asp:ListItem>
      <asp:ListItem Value="3">Information Store (Transport)</asp:ListItem>
    </asp:DropDownList>
    <asp:Button ID="editFilter" runat="server" Text="Edit search folder" />
    <asp:Button ID="deleteFilter" runat="server" Text="Delete search folder" />
    <asp:Label ID="Label1" runat="server" CssClass="message_warning" />
    <asp:Button ID="appItems" runat="server" Text="Approve" />
    <asp:Button ID="delItems" runat="server" Text="Delete" />
    <asp:Button ID="rsItems" runat="server" Text="Rescan" />
    <asp:Button ID="appAllItems" runat="server" Text="Approve all" />
    <asp:Button ID="delAllItems" runat="server" Text="Delete all" />
    <asp:Button ID="rsAllItems" runat="server" Text="Rescan all" />
    <fe:ItemListView ID="control" runat="server" AutoGenerateColumns="false" CssClass="optiontable">
      <Columns>
        <asp:TemplateColumn><ItemTemplate><input type="hidden" id="<%# getInputSourceId() %>" value="<%# getValueFromKey(Container, "ItemSourceClassId", -1) %>" /><input type="hidden" id="<%# getInputId() %>" value="<%# getBooleanValueFromKey(Container, "ItemTopThreatPlugInDisplayName") %>" /><%# getValueFromKey(Container, "ItemIdShort", -1) %></ItemTemplate></asp:TemplateColumn>
        <asp:TemplateColumn><ItemTemplate><%# getValueFromKey(Container, "ItemTopThreatPlugInDisplayName", 30) %></ItemTemplate></asp:TemplateColumn>
        <asp:TemplateColumn><ItemTemplate><%# getValueFromKey(Container, "ItemTopThreatError", 40) %></ItemTemplate></asp:TemplateColumn>
        <asp:TemplateColumn><ItemTemplate><%# getValueFromKey(Container, "ItemDisplaySrcAddr", 40) %></ItemTemplate></asp:TemplateColumn>
        <asp:TemplateColumn><ItemTemplate><%# getValueFromKey(Container, "ItemDisplayDstAddr", 40) %></ItemTemplate></asp:TemplateColumn>
        <asp:TemplateColumn><ItemTemplate><%# getValueFromKey(Container, "ItemSubject", 60) %></ItemTemplate></asp:TemplateColumn>
        <asp:TemplateColumn><ItemTemplate><%# getValueFromKey(Container, "ItemDeliveryTime", -1) %></ItemTemplate></asp:TemplateColumn>
        <asp:TemplateColumn><ItemTemplate><%# itemSourceIdToString(getValueFromKey(Container, "ItemSourceClassId", -1)) %></ItemTemplate></asp:TemplateColumn>
      </Columns>
    </fe:ItemListView>
    <asp:Label ID="txtItemsCount" runat="server" Text="Items per page:" />
    <asp:TextBox ID="TextBox1" runat="server" />
    <asp:Button ID="Button1" runat="server" Text="Set" />
    <asp:ListBox ID="KeyHolder" runat="server" style="display: none" />
    <asp:ListBox ID="ItemIDHolder" runat="server" style="display: none" />
    <asp:Label ID="session_ID" runat="server" style="display: none" />
    <asp:Label ID="ContainerSuffix" runat="server" />
  </form>
</body>
</html>
