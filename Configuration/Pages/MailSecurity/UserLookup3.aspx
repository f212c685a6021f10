<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.UserLookup3" %>
<%-- User lookup popup (109 UserLookup3, ?field1=&field2=&emailonly=&OnlyOne=): searches the directory's mail users;
     closeWindow() hands the checked entries (table usersList) back to the opener's fields. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title></title>
  <script type="text/javascript">
    function checkLength() { return document.getElementById("TextBox1").value.replace(/\s/g, "") != ""; }
    // ?OnlyOne: one user may be ticked
    function UntickOthers(box) { var boxes = document.getElementsByName("UserCheckBox"); for (var i = 0; i < boxes.length; i++) if (boxes[i] != box) boxes[i].checked = false; }
  </script>
</head>
<body>
  <form id="form1" runat="server">
    <me:MEStringsProvider ID="StringsProvider1" runat="server">
      <me:StringsProviderSetting ControlID="BtnSearch" CustomStringID="/ACLUserLookup_ascx.BtnSearch" />
      <me:StringsProviderSetting ControlID="BtnCloseWindow" CustomStringID="/ACLUserLookup_ascx.BtnCloseWindow" />
    </me:MEStringsProvider>
    <telerik:RadTabStrip ID="rtb1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
      <Tabs><telerik:RadTab Value="tbUserLookups" /></Tabs>
    </telerik:RadTabStrip>
    <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
      <telerik:RadPageView ID="RadPageView1" runat="server">
        <asp:Label ID="PrefixContainer" runat="server" />
        <asp:TextBox ID="TextBox1" runat="server" /> <asp:Button ID="BtnSearch" runat="server" OnClick="Button1_Click" />
        <asp:Label ID="LBL_Table" runat="server" />
        <asp:Button ID="BtnCloseWindow" runat="server" Visible="false" />
        <asp:Label ID="SuffixContainer" runat="server" />
      </telerik:RadPageView>
    </telerik:RadMultiPage>
  </form>
</body>
</html>
