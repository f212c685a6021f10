<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.Licensing3" %>
<%@ Register TagPrefix="uc" TagName="Licensing" Src="Licensing31.ascx" %>
<%-- Licensing (109 Licensing3): the licence key and what it covers; a key entered by hand reaches Apply through the
     page method SetManualKey (cookie LicKey), "Sync now" through the ajax request CallHome. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" OnAjaxRequest="radAjaxManager_AjaxRequest" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <asp:Label ID="sync_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="tbLic" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Licensing ID="pv1" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  Licence key: <input type="text" id="txtManualKey" /> <input type="button" id="btnManualKey" value="Use this key" onclick="applyManualKey()" /> <span id="keyMsg"></span><br />
  <script type="text/javascript">
    // SetManualKey(key) is the page method of the code-behind: it leaves the key in the cookie that Apply reads, unless the key comes from the licence account.
    function applyManualKey() {
      var msg = document.getElementById('keyMsg');
      PageMethods.SetManualKey(document.getElementById('txtManualKey').value, function (autoSync) {
        if (autoSync) { msg.textContent = 'The key comes from the licence account; a key entered here is not used.'; return; }
        document.querySelector('[id$="BTNApply"]').click();
      }, function (err) { msg.textContent = err.get_statusCode() == 400 ? 'Enter a licence key.' : 'Error: ' + err.get_message(); });
    }
  </script>
  <asp:Button ID="BTNApply" runat="server" Text="Apply" />
  <asp:Button ID="BTNCancel" runat="server" Text="Cancel" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
