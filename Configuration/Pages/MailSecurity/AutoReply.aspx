<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.AutoReply" %>
<%@ Register TagPrefix="uc" TagName="General" Src="AutoReplyGeneral.ascx" %>
<%-- Auto-reply editor (109 AutoReply, ?Id=new|n): read on open and saved by Save through the page methods Load and Save
     (strings URL-encoded, as Save decodes them); saved, it goes back to AutoReplyList.aspx. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <asp:HiddenField ID="hdnLoaded" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="button" id="btnSave" value="Save" onclick="saveAutoReply();" />
  <input type="button" value="Cancel" onclick="location.href = 'AutoReplyList.aspx';" />
  <span id="lblSaved"></span>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <script type="text/javascript">
    function box(id) { return document.querySelector('[id$="' + id + '"]'); }
    function say(text) { document.getElementById('lblSaved').innerHTML = text; }
    window.onload = function () {
      PageMethods.Load(function (a) {
        // the stored values fill the boxes on open only: after a postback (Import) they hold what was posted and imported
        if (!box('hdnLoaded').value) {
          box('txtSentTo').value = a.SentTo || '';
          box('chkIsSubjectContains').checked = a.IsSubjectContains;
          box('txtSubjectContains').value = a.SubjectContainsText || '';
          box('txtFrom').value = a.From || '';
          box('txtSubject').value = a.Subject || '';
          box('txtText').value = a.Text || '';
          box('chkTrackingNumber').checked = a.IsGenerateTrackingNumber;
          box('chkIncludeEmailSent').checked = a.IsIncludeEmailSent;
          box('hdnLoaded').value = '1';
        }
        var list = box('lstAttachments');
        for (var i = 0; a.Attachments && i < a.Attachments.length; i++) list.options.add(new Option(a.Attachments[i], a.Attachments[i]));
      }, function (e) { say(e.get_message()); });
    };
    function saveAutoReply() {
      var attachments = [];
      for (var i = 0; i < box('lstAttachments').options.length; i++) attachments.push(box('lstAttachments').options[i].value);
      var e = encodeURIComponent;
      PageMethods.Save(e(box('txtSentTo').value), box('chkIsSubjectContains').checked, e(box('txtSubjectContains').value),
        e(box('txtFrom').value), e(box('txtSubject').value), e(box('txtText').value), e(attachments.join(',')),
        box('chkTrackingNumber').checked, box('chkIncludeEmailSent').checked,
        function () { location.href = 'AutoReplyList.aspx'; }, function (x) { say(x.get_message()); });
    }
  </script>
</asp:Content>
