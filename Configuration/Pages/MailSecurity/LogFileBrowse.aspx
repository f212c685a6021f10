<%@ Page Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.LogFileBrowse" %>
<%-- Log file picker popup (109 LogFileBrowse, ?field1=<text box>&field2=<hidden folder field> of the opener): the
     product's log files; a new one can be created. --%>
<!DOCTYPE html>
<html>
<head>
  <title></title>
  <script type="text/javascript">
    function checkNewFile() { return document.getElementById("TXB_NewFile").value.replace(/\s/g, "") != ""; }
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ListBox ID="LB_LogFiles" runat="server" Rows="12" ondblclick="selectFile()" /><br />
    <input type="button" value="OK" onclick="selectFile()" /><br />
    <asp:TextBox ID="TXB_NewFile" runat="server" /> <asp:Button ID="BTN_Add" runat="server" Text="Create" />
    <input type="hidden" id="logfileFolder" runat="server" />
  </form>
</body>
</html>
