<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Quarantine.itemPage" %>
<%-- A quarantined item (011 itemPage, ?longID=<item id>[&pastPageValue=&pastPageCategory=]): source, sender,
     recipients, date, subject, scan modules and threats, body parts and attachments; approve, delete, resubmit,
     approve stripped, delete and notify. ?itemID=&partNumber=-1&fileName=&contentType= sends the item's raw data. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Quarantined e-mail</title>
</head>
<body>
  <form id="form1" runat="server">
    <me:MEStringsProvider ID="StringsProvider1" runat="server" />
    <asp:Label ID="ContainerPrefix" runat="server" />
    <asp:Label ID="Label1" runat="server" CssClass="message_warning" />
    <asp:Button ID="ApproveButton" runat="server" Text="Approve" />
    <asp:Button ID="ApproveStripBtn" runat="server" Text="Approve stripped" />
    <asp:Button ID="ResubmitButton" runat="server" Text="Rescan" />
    <asp:Button ID="DeleteButton" runat="server" Text="Delete" />
    <asp:Button ID="DeleteNotifyBtn" runat="server" Text="Delete and notify" />
    <asp:Button ID="BackButton" runat="server" Text="Back" />
    <asp:Button ID="Button1" runat="server" Visible="false" />
    <table>
      <tr><td><asp:Image ID="itemWarningIcon" runat="server" Visible="false" /></td>
          <td><asp:Label ID="itemThreatDetail" runat="server" /><asp:Label ID="txtAllItemThreats" runat="server" /><asp:Image ID="itemLevelExpand" runat="server" /></td></tr>
      <tr><td><asp:Label ID="txtSource" runat="server" Text="Source:" /></td><td><asp:Label ID="sourceLBL" runat="server" /></td></tr>
      <tr><td><asp:Label ID="txtFrom" runat="server" Text="From:" /></td><td><asp:Label ID="senderLBL" runat="server" /></td></tr>
      <tr><td><asp:Label ID="txtTo" runat="server" Text="To:" /></td><td><asp:Label ID="toLBL" runat="server" /></td></tr>
      <tr><td><asp:Label ID="txtDate" runat="server" Text="Date:" /></td><td><asp:Label ID="dateLBL" runat="server" /></td></tr>
      <tr><td><asp:Label ID="txtSubject" runat="server" Text="Subject:" /></td><td><asp:Label ID="subjectLBL" runat="server" /></td></tr>
      <tr><td><asp:Label ID="txtModule" runat="server" Text="Module:" /></td><td><asp:Label ID="moduleLBL" runat="server" /><asp:Image ID="allModulesExpand" runat="server" /><asp:Label ID="txtAllModules" runat="server" /></td></tr>
      <tr><td colspan="2" id="allModulesCell"></td></tr>
    </table>
    <asp:Label ID="infoStore_HTML" runat="server" />
    <asp:Label ID="downloadEmailTxtLabel" runat="server"><a id="sdownloadButton" href="javascript:downloadEmail();">Download the e-mail</a></asp:Label>
    <asp:Label ID="texthtmlpartheader" runat="server" />
    <iframe id="texthtmlpartFrame" name="texthtmlpartFrame" style="width: 100%; height: 300px;"></iframe>
    <asp:Label ID="txtAttachments" runat="server" Text="Attachments:" />
    <asp:Label ID="attachmentTable" runat="server" />
    <iframe id="dataDownloadFrame" style="display: none;"></iframe>
    <asp:Label ID="ContainerSuffix" runat="server" />
  </form>
</body>
</html>
