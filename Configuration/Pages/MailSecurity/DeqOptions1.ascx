<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DeqOptions31" %>
<%-- First options tab of deqoptions.aspx (the check's own setting). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtActions" CustomStringID="/DeqOptions1_ascx.LtActions" />
  <me:StringsProviderSetting ControlID="LtPleaseSelectAction" CustomStringID="actions.lblActionHeader" />
  <me:StringsProviderSetting ControlID="RB_Quarantine" CustomStringID="actions.RB_Quarantine" />
  <me:StringsProviderSetting ControlID="RB_Delete" CustomStringID="actions.RB_DelMail" />
  <me:StringsProviderSetting ControlID="chkAutoSanitize" CustomStringID="/DeqOptions1_ascx.chkAutoSanitize" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="CHK_Enable" runat="server" />
<asp:Literal ID="LtActions" runat="server" />
<asp:Literal ID="LtPleaseSelectAction" runat="server" />
<asp:RadioButton ID="RB_Quarantine" runat="server" GroupName="action" />
<asp:RadioButton ID="RB_Delete" runat="server" GroupName="action" />
<asp:CheckBox ID="chkAutoSanitize" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
