<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.AutoReplyList" %>
<%@ Register TagPrefix="uc" TagName="General" Src="AutoReplyListGeneral.ascx" %>
<%-- Auto-replies list (109 AutoReplyList): the list is read on open, switched on or off by Apply and deleted from through the
     page methods LoadList, SaveAutoReplies(isEnabled) and DeleteAutoReply(id); AutoReply.aspx?Id=new|n edits one. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="AutoReply" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="checkbox" id="chkEnabled" /><label for="chkEnabled">Auto-replies enabled</label>
  <input type="button" value="Apply" onclick="PageMethods.SaveAutoReplies(document.getElementById('chkEnabled').checked, showList, showError);" />
  <span id="lblSaved"></span>
  <script type="text/javascript">
    function showError(e) { document.getElementById('lblSaved').innerHTML = e.get_message(); }
    function showList(list) {
      var table = document.getElementById('autoReplies');
      table.innerHTML = '<tr><th>Sent to</th><th>Subject</th><th></th></tr>';
      document.getElementById('chkEnabled').checked = list.IsEnabled;
      for (var i = 0; i < list.AutoReplies.length; i++) {
        var a = list.AutoReplies[i], row = table.insertRow(-1), link = document.createElement('a');
        link.href = 'AutoReply.aspx?Id=' + a.Id;
        link.appendChild(document.createTextNode(a.SentTo));
        row.insertCell(-1).appendChild(link);
        row.insertCell(-1).appendChild(document.createTextNode(a.Subject));
        row.insertCell(-1).innerHTML = '<input type="button" value="Delete" onclick="PageMethods.DeleteAutoReply(' + a.Id + ', showList, showError);" />';
      }
    }
    window.onload = function () { PageMethods.LoadList(showList, showError); };
  </script>
</asp:Content>
