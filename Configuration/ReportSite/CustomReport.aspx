<%@ Page Language="C#" AutoEventWireup="true" Inherits="MEC.Reporting.UI.CustomReport" %>
<%-- Custom report (054 CustomReport; ?id=<custom report> edits one): name, base report, date range, direction, e-mail,
     server, group-by, schedule rules, output by e-mail or to disk with its file type. Save goes on to ReportList.aspx,
     Generate submits the report to the report manager and, when done, opens viewreport.aspx?id=. --%>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Custom report</title>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <me:MEStringsProvider ID="stringsProvider" runat="server" />
    <telerik:RadAjaxManager ID="radAjaxManagerCustom" runat="server" />
    <telerik:RadCodeBlock ID="RadCodeBlock1" runat="server" />
    <asp:Label ID="expiry_label" runat="server" Visible="false" />
    <telerik:RadTabStrip ID="rtb1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
      <Tabs>
        <telerik:RadTab Value="tbCustomReports" Text="Custom report" />
      </Tabs>
    </telerik:RadTabStrip>
    <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
      <telerik:RadPageView ID="RadPageView1" runat="server">
        <asp:Literal ID="ReportPrefixContainer" runat="server" />
        <table>
          <tr><td colspan="2"><asp:Label ID="lbReportNameHeading" runat="server" /></td></tr>
          <tr><td><asp:Literal ID="lbReportName" runat="server" /></td><td><asp:TextBox ID="txtReportName" runat="server" /></td></tr>
          <tr><td colspan="2"><asp:Label ID="lbReportListHeading" runat="server" /></td></tr>
          <tr><td><asp:Literal ID="lbSelectReportToGenerate" runat="server" /></td>
            <td><asp:DropDownList ID="DdlReportList" runat="server" DataTextField="Name" DataValueField="Id" />
              <asp:Literal ID="lbViewScreenShot" runat="server" /></td></tr>
          <tr><td><asp:Label ID="LbDescription" runat="server" /></td><td><asp:Label ID="LbReportDesc" runat="server" /></td></tr>
          <tr><td colspan="2"><asp:Label ID="lbFiltersHeading" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lbDateFilterSettings" runat="server" /></td><td><asp:DropDownList ID="DdlDateRange" runat="server" AutoPostBack="true" /></td></tr>
          <tr><td><asp:Label ID="lbFromDateFilter" runat="server" /></td><td><telerik:RadDatePicker ID="TxtRdpFromDate" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lbToDateFilter" runat="server" /></td><td><telerik:RadDatePicker ID="TxtRdpToDate" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lbDirection" runat="server" /></td><td><asp:DropDownList ID="DdlDirection" runat="server" /></td></tr>
          <tr><td><asp:Label ID="LbEmailFilter" runat="server" /></td><td><asp:TextBox ID="TxtEmail" runat="server" /></td></tr>
          <tr id="trServerLable" runat="server"><td colspan="2"><asp:Label ID="lblServerFilter" runat="server" /></td></tr>
          <tr id="trServerDropDown" runat="server"><td colspan="2"><asp:DropDownList ID="ddlServer" runat="server" /></td></tr>
          <tr><td colspan="2"><asp:Literal ID="lbReportingGroupingHeader" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lbFilterGroupBy" runat="server" /></td><td><asp:DropDownList ID="DdlGroupBy" runat="server" /></td></tr>
          <tr><td colspan="2"><asp:Literal ID="lbScheduleGroupingHeader" runat="server" /></td></tr>
          <tr><td colspan="2"><asp:CheckBox ID="chkSchedule" runat="server" />
            <asp:Label ID="lblSendEvery" runat="server" />
            <asp:DropDownList ID="ddlFrequency" runat="server">
              <asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" /><asp:ListItem Value="4" />
              <asp:ListItem Value="5" /><asp:ListItem Value="6" /><asp:ListItem Value="7" /><asp:ListItem Value="8" />
            </asp:DropDownList>
            <asp:Label ID="lblAt" runat="server" />
            <asp:DropDownList ID="ddlTime" runat="server">
              <asp:ListItem Value="0">00:00</asp:ListItem><asp:ListItem Value="1">01:00</asp:ListItem><asp:ListItem Value="2">02:00</asp:ListItem>
              <asp:ListItem Value="3">03:00</asp:ListItem><asp:ListItem Value="4">04:00</asp:ListItem><asp:ListItem Value="5">05:00</asp:ListItem>
              <asp:ListItem Value="6">06:00</asp:ListItem><asp:ListItem Value="7">07:00</asp:ListItem><asp:ListItem Value="8">08:00</asp:ListItem>
              <asp:ListItem Value="9">09:00</asp:ListItem><asp:ListItem Value="10">10:00</asp:ListItem><asp:ListItem Value="11">11:00</asp:ListItem>
              <asp:ListItem Value="12">12:00</asp:ListItem><asp:ListItem Value="13">13:00</asp:ListItem><asp:ListItem Value="14">14:00</asp:ListItem>
              <asp:ListItem Value="15">15:00</asp:ListItem><asp:ListItem Value="16">16:00</asp:ListItem><asp:ListItem Value="17">17:00</asp:ListItem>
              <asp:ListItem Value="18">18:00</asp:ListItem><asp:ListItem Value="19">19:00</asp:ListItem><asp:ListItem Value="20">20:00</asp:ListItem>
              <asp:ListItem Value="21">21:00</asp:ListItem><asp:ListItem Value="22">22:00</asp:ListItem><asp:ListItem Value="23">23:00</asp:ListItem>
            </asp:DropDownList>
            <asp:Button ID="btnAddSchedule" runat="server" OnClientClick="addRule(); return false;" />
            <telerik:RadListBox ID="rblRuleList" runat="server" />
            <asp:Button ID="btnRemoveRule" runat="server" OnClientClick="removeRules(); return false;" /></td></tr>
          <tr><td colspan="2"><asp:Literal ID="lblCustomReportOutput" runat="server" /></td></tr>
          <tr><td><asp:RadioButton ID="rdbSendByEmail" runat="server" GroupName="output" Checked="true" /></td><td><asp:TextBox ID="txtSendByEmail" runat="server" /></td></tr>
          <tr><td><asp:RadioButton ID="rdbSaveToDisk" runat="server" GroupName="output" /></td><td><asp:TextBox ID="txtSaveToDisk" runat="server" /></td></tr>
          <tr><td><asp:Label ID="lblFileType" runat="server" /></td>
            <td><asp:DropDownList ID="ddlFileType" runat="server">
              <asp:ListItem Value="7">PDF</asp:ListItem><asp:ListItem Value="0">XLSX</asp:ListItem><asp:ListItem Value="1">RTF</asp:ListItem>
              <asp:ListItem Value="2">MHT</asp:ListItem><asp:ListItem Value="3">HTML</asp:ListItem><asp:ListItem Value="4">CSV</asp:ListItem>
            </asp:DropDownList></td></tr>
        </table>
        <asp:Button ID="BtnGetCustomReport" runat="server" OnClick="BtnGetReportClick" />
        <asp:Button ID="btnSave" runat="server" OnClick="btnSave_Click" />
        <asp:Button ID="btnCancel" runat="server" OnClick="btnCancel_Click" />
        <asp:Label ID="lbError" runat="server" />
        <asp:Literal ID="ReportSuffixContainer" runat="server" />
        <img id="imgReportSample" runat="server" alt="" />
      </telerik:RadPageView>
    </telerik:RadMultiPage>
    <script type="text/javascript">
      // the schedule's items are "day;hour", as the save reads them
      function addRule() {
        var day = document.getElementById('<%= ddlFrequency.ClientID %>'), hour = document.getElementById('<%= ddlTime.ClientID %>');
        var list = document.getElementById('<%= rblRuleList.ClientID %>'), value = day.value + ';' + hour.value;
        for (var i = 0; i < list.options.length; i++) if (list.options[i].value == value) return;
        list.options.add(new Option(day.options[day.selectedIndex].text + ' ' + hour.options[hour.selectedIndex].text, value));
      }
      function removeRules() {
        var list = document.getElementById('<%= rblRuleList.ClientID %>');
        for (var i = list.options.length - 1; i >= 0; i--) if (list.options[i].selected) list.remove(i);
      }
    </script>
    <asp:Timer ID="tmrGenerateCustom" runat="server" Interval="2000" Enabled="false" OnTick="tmrGenerateCustom_Tick" />
  </form>
</body>
</html>
