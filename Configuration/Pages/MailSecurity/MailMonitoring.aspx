<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.MailMonitoring" %>
<%@ Register TagPrefix="uc" TagName="General" Src="MailMonitoringGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="Exceptions" Src="MailMonitoringExceptions.ascx" %>
<%-- Mail monitoring rule (109 MailMonitoring, ?Id=<n>|new): general and exceptions tabs; read on open and saved by Save through
     the page methods Load and Save (rules id|type|object|type|object, exceptions id|type|object, each list joined by commas;
     strings URL-encoded, as Save decodes them); saved, it goes back to MailMonitoringList.aspx. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /><telerik:RadTab Value="Exceptions" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Exceptions ID="Pv2" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="button" id="btnSave" value="Save" onclick="saveMailMonitoring();" />
  <input type="button" value="Cancel" onclick="location.href = 'MailMonitoringList.aspx';" />
  <span id="lblSaved"></span>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
  <script type="text/javascript">
    function box(id) { return document.querySelector('[id$="' + id + '"]'); }
    function say(text) { document.getElementById('lblSaved').innerHTML = text; }
    function addItem(list, value, text) { box(list).options.add(new Option(text, value)); }
    function userText(u) { return u.ResolvedObject || u.Object; }
    window.onload = function () {
      PageMethods.Load(function (m) {
        box('txtName').value = m.Name;
        document.getElementById(m.Direction == 1 ? 'radOutbound' : 'radInbound').checked = true;
        box('ddlUserType').value = m.User.ObjectType;
        box('txtUserOrGroup').value = m.User.Object;
        for (var i = 0; i < m.Rules.length; i++) {
          var r = m.Rules[i];
          addItem('lstRules', [r.Id, r.Sender.ObjectType, r.Sender.Object, r.Recipient.ObjectType, r.Recipient.Object].join('|'), userText(r.Sender) + ' -> ' + userText(r.Recipient));
        }
        for (i = 0; i < m.SenderExceptions.length; i++) addItem('lstSenderExceptions', [m.SenderExceptions[i].Id, m.SenderExceptions[i].ObjectType, m.SenderExceptions[i].Object].join('|'), userText(m.SenderExceptions[i]));
        for (i = 0; i < m.RecipientExceptions.length; i++) addItem('lstRecipientExceptions', [m.RecipientExceptions[i].Id, m.RecipientExceptions[i].ObjectType, m.RecipientExceptions[i].Object].join('|'), userText(m.RecipientExceptions[i]));
      }, function (e) { say(e.get_message()); });
    };
    function addRule() {
      var sender = box('txtSenderUserOrGroup').value, recipient = box('txtRecipientUserOrGroup').value;
      addItem('lstRules', ['0', box('ddlSenderUserType').value, sender, box('ddlRecipientUserType').value, recipient].join('|'), sender + ' -> ' + recipient);
    }
    function addException(kind) {
      var value = box('txt' + kind + 'ExceptionUserOrGroup').value;
      addItem('lst' + kind + 'Exceptions', ['0', box('ddl' + kind + 'ExceptionUserType').value, value].join('|'), value);
    }
    function removeItem(list) { if (box(list).selectedIndex >= 0) box(list).remove(box(list).selectedIndex); }
    function values(list) {
      var result = [];
      for (var i = 0; i < box(list).options.length; i++) result.push(box(list).options[i].value);
      return encodeURIComponent(result.join(','));
    }
    function saveMailMonitoring() {
      PageMethods.Save(encodeURIComponent(box('txtName').value), document.getElementById('radOutbound').checked ? 1 : 0,
        parseInt(box('ddlUserType').value), encodeURIComponent(box('txtUserOrGroup').value), values('lstRules'),
        values('lstSenderExceptions'), values('lstRecipientExceptions'),
        function () { location.href = 'MailMonitoringList.aspx'; }, function (x) { say(x.get_message()); });
    }
  </script>
</asp:Content>
