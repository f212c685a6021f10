<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.DeqOptions3" %>
<%@ Register TagPrefix="uc" TagName="Options1" Src="DeqOptions1.ascx" %>
<%@ Register TagPrefix="uc" TagName="Options2" Src="DeqOptions2.ascx" %>
<%@ Register TagPrefix="uc" TagName="Actions" Src="Deqactions.ascx" %>
<%-- Decompression check (109 DeqOptions3, ?deqrule=1..6): the check's options tabs (the page removes those the check has not) and its actions; the check is Rule://deq/&lt;n&gt; of the rules database. The page removes
     tabs in Page_Load, after a postback's view state is loaded: the tabs keep none, their values come back as posted. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <input type="hidden" id="folderhidden" runat="server" />
  <input type="hidden" id="hiddenDeqRule" runat="server" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="tbGen1" />
      <telerik:RadTab Value="tbGen2" />
      <telerik:RadTab Value="tblAct" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0" EnableViewState="false">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:Options1 ID="pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Options2 ID="Pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:Actions ID="Pv3" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Button ID="BTNApply" runat="server" Text="Apply" OnClick="BTNApply_Click" />
  <asp:Button ID="BTNCancel" runat="server" Text="Cancel" OnClick="BTNCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
