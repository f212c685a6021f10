<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DeqOptions32" %>
<%-- Second options tab of deqoptions.aspx (limits and exclusions of the check). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LtDecEngDesc" CustomStringID="/DeqOptions2_ascx.LtDecEngDesc" />
  <me:StringsProviderSetting ControlID="LtSelectActionToTake" CustomStringID="actions.lblActionHeader" />
  <me:StringsProviderSetting ControlID="RB_Quarantine" CustomStringID="actions.RB_Quarantine" />
  <me:StringsProviderSetting ControlID="RB_Delete" CustomStringID="actions.RB_DelMail" />
  <me:StringsProviderSetting ControlID="chkAutoSanitize" CustomStringID="/DeqOptions2_ascx.chkAutoSanitize" />
  <me:StringsProviderSetting ControlID="chkEnableExclusions" CustomStringID="/DeqOptions2_ascx.chkEnableExclusions" />
  <me:StringsProviderSetting ControlID="ltrExclusionsDest" CustomStringID="/DeqOptions2_ascx.ltrExclusionsDest" />
  <me:StringsProviderSetting ControlID="lblFileNameTitle" CustomStringID="/DeqOptions2_ascx.lblFileNameTitle" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:CheckBox ID="CHK_Enable" runat="server" />
<asp:Panel ID="Panel1" runat="server"></asp:Panel>
<asp:Literal ID="LtDecEngDesc" runat="server" />
<asp:Panel ID="PanelInput" runat="server"></asp:Panel>
<asp:Label ID="LBL_Desc2" runat="server" />
<asp:TextBox ID="TXB_Value" runat="server" />
<asp:Literal ID="LtSelectActionToTake" runat="server" />
<asp:RadioButton ID="RB_Quarantine" runat="server" GroupName="action" />
<asp:RadioButton ID="RB_Delete" runat="server" GroupName="action" />
<asp:CheckBox ID="chkAutoSanitize" runat="server" />
<asp:Panel ID="pnlExclusions" runat="server"></asp:Panel>
<asp:CheckBox ID="chkEnableExclusions" runat="server" />
<asp:Literal ID="ltrExclusionsDest" runat="server" />
<asp:Label ID="lblFileNameTitle" runat="server" />
<asp:TextBox ID="txtExtension" runat="server" />
<asp:ListBox ID="lbExtensions" runat="server" />
<asp:Label ID="SuffixContainer" runat="server" />
<input type="hidden" id="hiddenInput2" runat="server" />
