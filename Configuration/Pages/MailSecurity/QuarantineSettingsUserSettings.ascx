<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.QuarantineSettingsUserSettings" %>
<%-- User settings tab of QuarantineSettings.aspx: when users get their quarantine report, who gets it, the address list with its import and export. --%>
<me:MEStringsProvider ID="stringsProvider" runat="server" />
<asp:Literal ID="PrefixContainer" runat="server" />
<asp:Label ID="LblDesc" runat="server" /><br />
<asp:Literal ID="LbUserQuarantineReportTitle" runat="server" /><br />
<asp:CheckBox ID="CbSendAtIntervals" runat="server" /><br />
<asp:Literal ID="LbUserQuarantineSpecifyDayTime" runat="server" /><br />
<asp:Label ID="LbSendEvery" runat="server" /> <asp:DropDownList ID="DdlRuleType" runat="server" />
<asp:Label ID="LbAt" runat="server" /> <asp:DropDownList ID="DdlRuleHour" runat="server" />
<asp:Button ID="BtnAddRule" runat="server" Text="Add" /><br />
<telerik:RadListBox ID="RlbRuleList" runat="server" SelectionMode="Multiple" />
<asp:Button ID="BtnRemoveRule" runat="server" Text="Remove" /><br />
<asp:Literal ID="LbListOfEmailForReport" runat="server" /><br />
<asp:RadioButtonList ID="RblWhoReceivedReports" runat="server" /><br />
<asp:TextBox ID="TxtAddEmail" runat="server" />
<asp:Button ID="BtnAddEmail" runat="server" Text="Add" /><br />
<telerik:RadListBox ID="RlbEmails" runat="server" SelectionMode="Multiple" DataTextField="EmailAddress" DataValueField="ActionToDo" />
<asp:Button ID="BtnRemoveEmail" runat="server" Text="Remove" />
<asp:HiddenField ID="HfDeleteEmails" runat="server" />
<asp:Button ID="BtnExportEmails" runat="server" Text="Export" OnClick="BtnExportEmails_Click" /><br />
<asp:Label ID="lbDescEmailUpload" runat="server" />
<asp:FileUpload ID="FuEmailImport" runat="server" />
<asp:Button ID="BtnImportEmails" runat="server" Text="Import" OnClick="BtnImportEmails_Click" />
<asp:Label ID="lbLoadingEmails" runat="server" />
<asp:Label ID="LtNoOfEmailsAdded" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" />
