<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Quarantine.NewFilter" %>
<%@ Register TagPrefix="loc" Namespace="LANDETRO.Common.Web.Localization" Assembly="MailEssentials.StringsProvider" %>
<%-- New search folder (011 NewFilter): a name and the conditions (source, threat, dates and times, sender, recipient,
     subject, report text), saved as a filter of the quarantine store; auto-purge options. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Search folder</title>
</head>
<body>
  <form id="form1" runat="server">
    <loc:StringsProvider ID="StringsProvider1" runat="server" />
    <asp:Label ID="ContainerPrefix" runat="server" />
    <asp:Label ID="Label2" runat="server" CssClass="message_warning" />
    <asp:Label ID="generalWarning" runat="server" CssClass="message_warning" />
    <asp:Label ID="keywordWarning" runat="server" CssClass="message_warning" />
    <asp:Label ID="Label1" runat="server" CssClass="message_warning" />
    <asp:Label ID="warning1" runat="server" CssClass="message_warning" />
    <asp:Label ID="warning2" runat="server" CssClass="message_warning" />
    <asp:Label ID="warning3" runat="server" CssClass="message_warning" />
    <asp:Label ID="warning4" runat="server" CssClass="message_warning" />
    <asp:Label ID="txtFilterName" runat="server" Text="Name:" />
    <asp:TextBox ID="txtName" runat="server" />
    <asp:Label ID="txtModule" runat="server" Text="Source:" />
    <asp:DropDownList ID="DropDownList1" runat="server" AutoPostBack="true">
      <asp:ListItem Value="Any">All sources</asp:ListItem>
      <asp:ListItem Value="Gateway">Gateway (SMTP)</asp:ListItem>
      <asp:ListItem Value="VSAPI">Information Store (VSAPI)</asp:ListItem>
      <asp:ListItem Value="Transport">Information Store (Transport)</asp:ListItem>
    </asp:DropDownList>
    <asp:Label ID="txtDirection" runat="server" Text="Direction:" />
    <asp:DropDownList ID="DirectionList" runat="server">
      <asp:ListItem Value="0">Gateway inbound</asp:ListItem>
      <asp:ListItem Value="1">Gateway outbound</asp:ListItem>
      <asp:ListItem Value="4">Transport inbound</asp:ListItem>
      <asp:ListItem Value="5">Transport outbound</asp:ListItem>
    </asp:DropDownList>
    <asp:DropDownList ID="infoStoreList" runat="server" style="display: none" />
    <asp:CheckBox ID="CheckBox1" runat="server" Text="Found by this module:" />
    <asp:Label ID="txtSelect" runat="server" />
    <asp:DropDownList ID="DropDownList2" runat="server" />
    <asp:CheckBox ID="onlyCheckBox" runat="server" Text="Only this module found a threat" />
    <asp:DropDownList ID="IDList" runat="server" style="display: none" />
    <asp:DropDownList ID="useParentID" runat="server" style="display: none" />
    <asp:DropDownList ID="parentIDList" runat="server" style="display: none" />
    <asp:Label ID="preListCode" runat="server" />
    <asp:Label ID="postListCode" runat="server" />
    <asp:CheckBox ID="CheckBox2" runat="server" Text="Received on this date (mm/dd/yyyy)" />
    <asp:Label ID="txtDate" runat="server" />
    <asp:CheckBox ID="HiddenDayView" runat="server" style="display: none" />
    <asp:Label ID="txtDay" runat="server" />
    <asp:TextBox ID="dateBox1" runat="server" />
    <asp:HyperLink ID="HyperLink1" runat="server" />
    <asp:Label ID="txtDayTo" runat="server" Text="To day:" />
    <asp:TextBox ID="dateBox2" runat="server" />
    <asp:HyperLink ID="HyperLink2" runat="server" />
    <asp:Button ID="Button1" runat="server" Text="Range" />
    <asp:Button ID="Button2" runat="server" Text="Day" />
    <asp:Label ID="txtTime" runat="server" />
    <asp:Label ID="txtTimeFrom" runat="server" />
    <asp:CheckBox ID="CheckBox4" runat="server" Text="At this time (hh:mm:ss:AM or PM)" />
    <asp:TextBox ID="TextBox1" runat="server" />
    <asp:Label ID="txtTimeTo2" runat="server" Text="To time:" />
    <asp:CheckBox ID="CheckBox5" runat="server" Text="At this time (hh:mm:ss:AM or PM)" />
    <asp:TextBox ID="Textbox3" runat="server" />
    <asp:Label ID="txtTimeTo" runat="server" />
    <asp:Label ID="txtH" runat="server" />
    <asp:TextBox ID="H" runat="server" Visible="false" />
    <asp:Label ID="txtM" runat="server" />
    <asp:TextBox ID="M" runat="server" Visible="false" />
    <asp:Label ID="txtS" runat="server" />
    <asp:TextBox ID="S" runat="server" Visible="false" />
    <asp:DropDownList ID="Dropdownlist3" runat="server" Visible="false" />
    <asp:Label ID="txtHTO" runat="server" />
    <asp:TextBox ID="HTO" runat="server" Visible="false" />
    <asp:Label ID="txtMTO" runat="server" />
    <asp:TextBox ID="MTO" runat="server" Visible="false" />
    <asp:Label ID="txtSTO" runat="server" />
    <asp:TextBox ID="STO" runat="server" Visible="false" />
    <asp:DropDownList ID="Dropdownlist4" runat="server" Visible="false" />
    <asp:CheckBox ID="Checkbox6" runat="server" Text="Sender contains:" />
    <asp:Label ID="txtSender" runat="server" />
    <asp:TextBox ID="txtbxSender" runat="server" />
    <asp:CheckBox ID="Checkbox7" runat="server" Text="Recipient contains (several separated by ;):" />
    <asp:Label ID="txtRecipient" runat="server" />
    <asp:TextBox ID="txtbxRecipient" runat="server" />
    <asp:CheckBox ID="chkSubject" runat="server" Text="Subject contains:" />
    <asp:Label ID="txtSubject" runat="server" />
    <asp:TextBox ID="txtbxSubject" runat="server" />
    <asp:CheckBox ID="CheckBox3" runat="server" Text="Reason contains:" />
    <asp:Label ID="txtReport" runat="server" />
    <asp:TextBox ID="TextBox2" runat="server" />
    <asp:CheckBox ID="Checkbox8" runat="server" Text="Search by the direction chosen above (gateway source)" />
    <asp:Label ID="txtPurgeOptions" runat="server" Text="Auto purge" />
    <asp:Label ID="AutoPurgingLabel" runat="server" />
    <asp:CheckBox ID="enablePurging" runat="server" Text="Delete the e-mails of this folder older than:" />
    <asp:Label ID="purgeTTLLabel" runat="server" />
    <asp:TextBox ID="purgeTTLValue" runat="server" />
    <asp:Label ID="purgeTTLDays" runat="server" Text="days" />
    <asp:Label ID="purgeWarning" runat="server" CssClass="message_warning" />
    <asp:ImageButton ID="ImageButton2" runat="server" />
    <asp:Button ID="butCreate" runat="server" Text="Save" />
    <asp:Label ID="ContainerSuffix" runat="server" />
  </form>
</body>
</html>
