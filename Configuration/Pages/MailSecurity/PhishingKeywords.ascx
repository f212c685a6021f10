<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.PhishingKeywords" %>
<%-- Keywords tab of Phishing.aspx: the phishing keywords (kept in hiddenInput3 by the page's script), import with its status timer, export. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="chkURIKeywords" />
  <me:StringsProviderSetting ControlID="lblKeywordsHeader" />
  <me:StringsProviderSetting ControlID="lblEditKeywords" />
  <me:StringsProviderSetting ControlID="lblKeywordListHeader" />
  <me:StringsProviderSetting ControlID="lblCurrentKeywords" />
  <me:StringsProviderSetting ControlID="lbUpDesc" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="chkURIKeywords" runat="server" onclick="setBodyControls();" /><br />
<asp:Label ID="lblKeywordsHeader" runat="server" /><br />
<asp:Label ID="lblEditKeywords" runat="server" /><br />
<asp:TextBox ID="TXB_Keywords" runat="server" /><br />
<input type="button" id="btnKeywordsAdd" runat="server" value="Add" onclick="addKeyword();" />
<input type="button" id="btnKeywordsUpdate" runat="server" value="Update" /><br />
<asp:Label ID="lblKeywordListHeader" runat="server" /><br />
<asp:Label ID="lblCurrentKeywords" runat="server" /><br />
<asp:ListBox ID="LB_Keywords" runat="server" SelectionMode="Multiple" /><br />
<input type="button" id="btnKeywordsRemove" runat="server" value="Remove" />
<input type="submit" id="btnExport" runat="server" value="Export" onserverclick="btnExport_Click" /><br />
<asp:Label ID="lbUpDesc" runat="server" /><br />
<div id="divFile"><asp:FileUpload ID="fuUlpload" runat="server" onchange="CheckUpload(this);" /></div>
<asp:Button ID="btnImport" runat="server" Text="Import" OnClick="btnImport_Click" /><br />
<asp:Label ID="lblImportMessage" runat="server" /><br />
<input type="hidden" id="hiddenInput3" runat="server" />
<asp:Timer ID="TmrUploadStatus" runat="server" Interval="2000" Enabled="false" OnTick="TmrUploadStatus_Tick" />
<telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
