<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.BitDefender31" %>
<%-- General tab of virusscan.aspx (?engine=): the engine's options, licence and update state. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Literal ID="LtOptions" runat="server" /><br />
<asp:CheckBox ID="CHK_Enable" runat="server" AutoPostBack="true" OnCheckedChanged="CHK_Enable_CheckedChanged" /><br />
<asp:CheckBox ID="CHK_Inbound" runat="server" /><br />
<asp:CheckBox ID="CHK_Outbound" runat="server" /><br />
<asp:CheckBox ID="CHK_ScanInternal" runat="server" /><br />
<asp:CheckBox ID="CHK_Cloud" runat="server" AutoPostBack="true" OnCheckedChanged="CHK_Cloud_CheckedChanged" /><br />
<asp:Label ID="Label_KAVCloudDisclaimer" runat="server" /><br />
<asp:CheckBox ID="CHK_CloudSendFiles" runat="server" /><br />
<asp:CheckBox ID="CHK_Sandbox" runat="server" /><br />
<asp:CheckBox ID="CHK_Crawling" runat="server" /><br />
<asp:Label ID="lblProxyNote" runat="server" /><br />
<asp:Button ID="btnCrawling" runat="server" OnClick="btnCrawling_Click" /><br />
<asp:Panel ID="PN_Macro" runat="server" /><br />
<asp:Label ID="LBL_Macro" runat="server" /><br />
<asp:RadioButton ID="RB_NoMacros" runat="server" GroupName="macros" /><br />
<asp:RadioButton ID="RB_Macros" runat="server" GroupName="macros" AutoPostBack="true" OnCheckedChanged="RB_Macros_CheckedChanged" /><br />
<asp:Panel ID="Panel2" runat="server" /><br />
<asp:Label ID="LBL_DisplayName" runat="server" /><br />
<asp:Literal ID="LBL_EngineInfo" runat="server" /><br />
<asp:Literal ID="LtEngineLicensing" runat="server" /><br />
<asp:Literal ID="LtEngLicStat" runat="server" /><br />
<asp:Label ID="LBL_UpdateStatus" runat="server" /><br />
<asp:Literal ID="LtAutomaticUpdataLicStat" runat="server" /><br />
<asp:Label ID="LBL_UpdatesExpiry" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<input type="hidden" id="vsestatushidden" runat="server" />
<input type="hidden" id="thisengine" runat="server" />
