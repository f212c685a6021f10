<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" ValidateRequest="false" Inherits="SelraNix.Configuration.TemplateEdit" %>
<%-- One notification template (109 TemplateEdit, ?templateId=): subject, text and HTML bodies, and its images, whose
     files are replaced one by one (same extension) through the grid's edit form. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <telerik:RadWindowManager ID="radWinMan" runat="server" />
  <telerik:RadAjaxManager ID="radAjaxManager" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <h3><%# HttpUtility.HtmlEncode(Model.Name) %></h3>
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs>
      <telerik:RadTab Value="Subject" />
      <telerik:RadTab Value="Text" />
      <telerik:RadTab Value="HTML" />
      <telerik:RadTab Value="Images" />
    </Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><asp:TextBox ID="subjectTextBox" runat="server" Columns="80" Text="<%# Model.Subject %>" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><asp:TextBox ID="textTextBox" runat="server" TextMode="MultiLine" Rows="20" Columns="80" Text="<%# Model.Text %>" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><asp:TextBox ID="htmlTextBox" runat="server" TextMode="MultiLine" Rows="20" Columns="80" Text="<%# Model.HTML %>" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server">
      <telerik:RadGrid ID="grdImages" runat="server" AutoGenerateColumns="false" OnUpdateCommand="RadGrid1_UpdateCommand">
        <MasterTableView>
          <Columns>
            <telerik:GridTemplateColumn UniqueName="Name">
              <ItemTemplate><img src="<%# Eval("Url") %>" alt="<%# Eval("Name") %>" /> <%# Eval("Name") %><%# Eval("Extension") %></ItemTemplate>
              <EditItemTemplate><asp:FileUpload ID="FileUpload1" runat="server" template-id='<%# Request["templateId"] %>' file-name='<%# Eval("RemotePath") %>' /></EditItemTemplate>
            </telerik:GridTemplateColumn>
            <telerik:GridEditCommandColumn UniqueName="EditCommandColumn" />
          </Columns>
        </MasterTableView>
      </telerik:RadGrid>
      <span id="noteLabel" runat="server"></span>
    </telerik:RadPageView>
  </telerik:RadMultiPage>
  <asp:Panel ID="PN_Space" runat="server" />
  <asp:Button ID="btnApply" runat="server" Text="Apply" OnClick="BTNApply_Click" CommandArgument='<%# Request["templateId"] %>' />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="BTNCancel_Click" />
  <asp:Label ID="lblError" runat="server" Visible="false" />
</asp:Content>
