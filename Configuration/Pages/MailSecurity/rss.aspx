<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.rss" %>
<%-- RSS feeds of the quarantine folders (109 rss): RSS on or off (rules database) and each folder's feed settings
     (quarantine store filters); the folder table and its edit rows are built by the code (tableLabel). BTN_SubmitPostback
     saves one folder's feed from hId, hEnabled, hInterval and hMaximums. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lbInfo" CustomStringID="/rss_aspx.lbInfo" />
  <me:StringsProviderSetting ControlID="CHK_EnableRSS" CustomStringID="/rss_aspx.CHK_EnableRSS" />
  <me:StringsProviderSetting ControlID="LtRssFeeds" CustomStringID="/rss_aspx.LtRssFeeds" />
  <me:StringsProviderSetting ControlID="LtUnselectedWarning" CustomStringID="/rss_aspx.LtUnselectedWarning" />
</me:MEStringsProvider>
  <script type="text/javascript">function closeAll() { return true; }
    // the folder table of the code (tableLabel): Edit opens a folder's row (htmlArray) or the OPML row (opmlContents) once
    // the open ones are closed (closeAll keeps their values in the hidden fields that Apply posts)
    function showRow(rowId, index) {
      if (closeAll() == false) return;
      document.getElementById(rowId).innerHTML = index < 0 ? opmlContents : htmlArray[index];
      document.getElementById(index < 0 ? 'sopml' : 's' + index).style.visibility = 'hidden';
    }
    function newGuid() {
      return 'xxxxxxxx-xxxx-4xxx-yxxx-xxxxxxxxxxxx'.replace(/[xy]/g, function (c) { var r = Math.random() * 16 | 0; return (c == 'x' ? r : r & 3 | 8).toString(16); });
    }
    // a new private id for a feed: its id field and the uniqueid of its address
    function generateGuid(idBox, urlBox, check) {
      idBox.value = newGuid();
      urlBox.value = urlBox.value.replace(/uniqueid=[^&]*/, 'uniqueid=' + idBox.value);
    }
    function generateGuidFromCheckBox(idBox, urlBox, check) {
      if (check.checked) generateGuid(idBox, urlBox, check);
    }
    // Reset all URLs: each folder's feed gets a new id (its closed row and the hidden field that Apply posts)
    function generateAll() {
      for (var i = 0; i < htmlArray.length; i++) {
        var guid = newGuid();
        htmlArray[i] = htmlArray[i].replace(/[0-9a-f]{8}-[0-9a-f]{4}-[0-9a-f]{4}-[0-9a-f]{4}-[0-9a-f]{12}/gi, guid);
        document.getElementById('hprivacyguidnew' + i).value = guid;
      }
    }
  </script>
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="tsTabStrip" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="pvExploit" runat="server">
      <asp:Label ID="PrefixContainer" runat="server" />
      <asp:Label ID="lbInfo" runat="server" /><br />
      <asp:CheckBox ID="CHK_EnableRSS" runat="server" /><br />
      <asp:Literal ID="LtUnselectedWarning" runat="server" />
      <asp:Literal ID="LtRssFeeds" runat="server" />
      <asp:Label ID="LbOpmlInfoAndLink" runat="server" /><br />
      <asp:Label ID="tableLabel" runat="server" />
      <asp:CheckBox ID="CheckBox1" runat="server" Visible="false" />
      <asp:Label ID="SuffixContainer" runat="server" />
    </telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="hidden" id="hEnabled" runat="server" />
  <input type="hidden" id="hInterval" runat="server" />
  <input type="hidden" id="hMaximums" runat="server" />
  <input type="hidden" id="hId" runat="server" />
  <input type="hidden" id="hFeedCount" runat="server" />
  <asp:Button ID="BTN_SubmitPostback" runat="server" Style="display:none" OnClick="BTN_SubmitPostback_Click" />
  <asp:Button ID="BtnApply" runat="server" Text="Apply" OnClick="BtnApply_Click" />
  <asp:Button ID="BTN_Cancel" runat="server" Text="Cancel" OnClick="BTN_Cancel_Click" />
  <asp:Label ID="LBL_Saved" runat="server" Visible="false" />
</asp:Content>
