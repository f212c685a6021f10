<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.SmtpServerConfigurationBasic" %>
<%-- Basic settings of SmtpServerConfiguration.aspx: host name, welcome, TLS, listen addresses. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Panel ID="PN_BasicSettings" runat="server" /><br />
Hostname: <asp:TextBox ID="txtHostname" runat="server" /><br />
Welcome Message: <asp:TextBox ID="txtWelcomeMessage" runat="server" /><br />
Listen Addresses:<br />
<asp:GridView ID="gvListenAddresses" runat="server" AutoGenerateColumns="false" OnRowDataBound="gvListenAddresses_RowDataBound" OnRowDeleting="gvListenAddresses_RowDeleting" OnRowCommand="gvListenAddresses_RowCommand">
  <Columns>
    <asp:TemplateField HeaderText="Protocol"><ItemTemplate><asp:DropDownList ID="ddlProtocol" runat="server"><asp:ListItem Value="smtp">smtp</asp:ListItem><asp:ListItem Value="starttls">starttls</asp:ListItem><asp:ListItem Value="tls">tls</asp:ListItem></asp:DropDownList></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Address"><ItemTemplate><asp:TextBox ID="txtAddress" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Port"><ItemTemplate><asp:TextBox ID="txtPort" runat="server" /></ItemTemplate></asp:TemplateField>
    <asp:CommandField ShowDeleteButton="true" />
  </Columns>
</asp:GridView><br />
<asp:Button ID="btnAddListener" runat="server" Text="Add" OnClick="btnAddListener_Click" /><br />
TLS Certificate: <asp:TextBox ID="txtTlsCertificate" runat="server" /><br />
TLS Private Key: <asp:TextBox ID="txtTlsPrivateKey" runat="server" /><br />
<asp:CheckBox ID="chkForceTLS" runat="server" Text="Force TLS" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
