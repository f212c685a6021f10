<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Quarantine.qSubRoot" %>
<%-- Quarantine search page (011 qSubRoot): the folders beside its node with their item counts, quick search by
     address, reason or subject (opens quarantine.aspx?searchuser=/searchreason=/searchsubject=; an empty field is
     refused), new search folder. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Quarantine</title>
</head>
<body>
  <form id="form1" runat="server">
    <me:MEStringsProvider ID="StringsProvider1" runat="server" />
    <asp:Label ID="ContainerPrefix" runat="server" />
    <asp:Image ID="topleft" runat="server" Visible="false" />
    <asp:Image ID="topright" runat="server" Visible="false" />
    <asp:Label ID="title" runat="server" />
    <asp:Label ID="warningLabel" runat="server" CssClass="message_warning" Visible="false" />
    <asp:Label ID="searchSubTitle" runat="server" Text="Quick search" />
    <asp:Label ID="addressSearchLabel" runat="server" Text="Sender or recipient:" />
    <asp:TextBox ID="AddressTextBox" runat="server" />
    <asp:Label ID="AsterixLabel1" runat="server" />
    <asp:Button ID="Button1" runat="server" Text="Search" />
    <asp:Label ID="reasonSearchLabel" runat="server" Text="Reason:" />
    <asp:TextBox ID="ReasonTextBox" runat="server" />
    <asp:Label ID="AsterixLabel2" runat="server" />
    <asp:Button ID="Button2" runat="server" Text="Search" />
    <asp:Label ID="subjectSearchLabel" runat="server" Text="Subject:" />
    <asp:TextBox ID="SubjectTextBox" runat="server" />
    <asp:Label ID="AsterixLabel3" runat="server" />
    <asp:Button ID="Button3" runat="server" Text="Search" />
    <asp:CheckBox ID="c1" runat="server" Visible="false" />
    <asp:Label ID="txtSender" runat="server" Visible="false" />
    <asp:TextBox ID="senderBox" runat="server" Visible="false" />
    <asp:CheckBox ID="c2" runat="server" Visible="false" />
    <asp:Label ID="txtRecipients" runat="server" Visible="false" />
    <asp:TextBox ID="recipientsBox" runat="server" Visible="false" />
    <asp:CheckBox ID="c3" runat="server" Visible="false" />
    <asp:Label ID="txtReport" runat="server" Visible="false" />
    <asp:TextBox ID="reportBox" runat="server" Visible="false" />
    <asp:Label ID="Label1" runat="server" />
    <asp:Button ID="newFolder" runat="server" Text="New search folder" />
    <asp:Label ID="ContainerSuffix" runat="server" />
  </form>
</body>
</html>
