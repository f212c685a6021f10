<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" ValidateRequest="false" Inherits="SelraNix.Configuration.Disclaimer" %>
<%@ Register TagPrefix="uc" TagName="General" Src="DisclaimerGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="Html" Src="DisclaimerHTML.ascx" %>
<%@ Register TagPrefix="uc" TagName="PlainText" Src="DisclaimerPlainText.ascx" %>
<%@ Register TagPrefix="uc" TagName="Exclusions" Src="DisclaimerExclusions.ascx" %>
<%-- Disclaimer editor (109 Disclaimer, ?Id=new|n): general, HTML, plain text and exclusions tabs; read on open and saved
     by Save through the page methods Load and Save (the id is kept in the session; strings URL-encoded, as Save decodes
     them); saved, it goes back to DisclaimerList.aspx. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <asp:HiddenField ID="hdnLoaded" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="General" />
      <telerik:RadTab Value="HTML" />
      <telerik:RadTab Value="PlainText" />
      <telerik:RadTab Value="Exclusions" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Html ID="Pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:PlainText ID="Pv3" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server"><uc:Exclusions ID="Pv4" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="button" id="btnSave" value="Save" onclick="saveDisclaimer();" />
  <input type="button" value="Cancel" onclick="location.href = 'DisclaimerList.aspx';" />
  <span id="lblSaved"></span>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <script type="text/javascript">
    function box(id) { return document.querySelector('[id$="' + id + '"]'); }
    function say(text) { document.getElementById('lblSaved').innerHTML = text; }
    function encodingRadios(tab) { return document.querySelectorAll('input[type=radio][id*="' + tab + '_rdb"]'); }
    function encodingIndex(tab) {
      var radios = encodingRadios(tab);
      for (var i = 0; i < radios.length; i++) if (radios[i].checked) return i;
      return 0;
    }
    window.onload = function () {
      PageMethods.Load(function (d) {
        if (!box('hdnLoaded').value) { // on open: after a postback (Import) the server's boxes hold what was posted and imported
          box('txtName').value = d.Name;
          box(d.Type == 0 ? 'rdbDomain' : 'rdbUser').checked = true;
          if (d.Type == 0) box('ddlDomain').value = d.UserOrGroupOrDomain;
          box('ddlPosition').value = d.Position + 1; // the list's values: 1 top, 2 bottom; Save takes 0 top, 1 bottom
          box('Pv2_content').value = d.HTML;
          encodingRadios('Pv2')[d.HTMLEncoding].checked = true;
          box('txtPlainText').value = d.Text;
          encodingRadios('Pv3')[d.TextEncoding].checked = true;
          if (d.Type != 0) box('txtUserAddress').value = d.UserOrGroupOrDomain;
          box('hdnLoaded').value = '1';
        }
        enableDisableAndSet();
        // a list filled here, which no postback carries
        for (var i = 0; i < d.Exclusions.length; i++) box('lsbEmailAddresses').options.add(new Option(d.Exclusions[i].Object, d.Exclusions[i].Object));
      }, function (e) { say(e.get_message()); });
    };
    function addExclusion() {
      var address = box('Pv4_txtEmail').value;
      box('lsbEmailAddresses').options.add(new Option(address, address));
      box('Pv4_txtEmail').value = '';
    }
    function removeExclusion() {
      var list = box('lsbEmailAddresses');
      if (list.selectedIndex >= 0) list.remove(list.selectedIndex);
    }
    function saveDisclaimer() {
      var isDomain = box('rdbDomain').checked, exclusions = [], e = encodeURIComponent;
      for (var i = 0; i < box('lsbEmailAddresses').options.length; i++) exclusions.push(box('lsbEmailAddresses').options[i].value);
      PageMethods.Save(e(box('txtName').value), isDomain ? 0 : 1, e(isDomain ? box('ddlDomain').value : box('txtUserAddress').value),
        box('ddlPosition').value - 1, e(box('Pv2_content').value), encodingIndex('Pv2'), e(box('txtPlainText').value),
        encodingIndex('Pv3'), e(exclusions.join(',')),
        function () { location.href = 'DisclaimerList.aspx'; }, function (x) { say(x.get_message()); });
    }
  </script>
</asp:Content>
