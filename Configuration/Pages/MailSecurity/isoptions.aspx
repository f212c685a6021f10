<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="false" Inherits="SelraNix.Configuration.IsOptions" %>
<%@ Register TagPrefix="uc" TagName="Protection" Src="isprotection.ascx" %>
<%@ Register TagPrefix="uc" TagName="Vsapi" Src="vsapi.ascx" %>
<%@ Register TagPrefix="uc" TagName="Ews" Src="IsEWS.ascx" %>
<%-- Information store protection (109 IsOptions): protection, VSAPI (removed unless Exchange offers it) and EWS scanning tabs. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <input type="hidden" id="vsedatahidden" runat="server" />
  <input type="hidden" id="vselicenses" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="tbisvs" /><telerik:RadTab Value="tbvs" /><telerik:RadTab Value="tbews" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Protection ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Vsapi ID="pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:Ews ID="pv3" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Button ID="BTNApply" runat="server" Text="Apply" />
  <asp:Button ID="BTNCancel" runat="server" Text="Cancel" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
  <script type="text/javascript">
    // LoadScanStatus and TestUser(isAutoDiscovery, url) are the page methods of the code-behind; both answer markup for the EWS tab's labels.
    function $e(id) { return document.querySelector('[id$="' + id + '"]'); }
    function ewsFailed(err) { $e('lblTestMessage').textContent = 'Error: ' + err.get_message(); }
    function testEwsUser() {
      $e('lblTestMessage').textContent = 'Testing...';
      PageMethods.TestUser($e('rdbAutoDiscovery').checked, encodeURIComponent($e('txtManual').value), function (html) { $e('lblTestMessage').innerHTML = html; }, ewsFailed);
    }
    window.addEventListener('load', function () { PageMethods.LoadScanStatus(function (html) { $e('lblCurrentStatus').innerHTML = html; }, ewsFailed); });
  </script>
</asp:Content>
