<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.VirusUpdates31" %>
<%-- Updates tab of virusscan.aspx. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:DropDownList ID="DDL_DLOption" runat="server"><asp:ListItem Value="0" /><asp:ListItem Value="1" /></asp:DropDownList><br />
<asp:TextBox ID="TXB_Frequency" runat="server" /><br />
<asp:Label ID="LBL_LastUpdate" runat="server" /><br />
<asp:Label ID="LBL_Table2" runat="server" /><br />
<asp:Label ID="LBL_Table3" runat="server" /><br />
<asp:Label ID="LBL_Table1" runat="server" /><br />
<asp:Label ID="LBL_Hrs" runat="server" /><br />
<asp:Button ID="BTN_DownloadNow" runat="server" /><br />
<asp:Button ID="BTN_ForceFullUpdate" runat="server" /><br />
<asp:CheckBox ID="CHK_CheckForUpdates" runat="server" /><br />
<asp:Label ID="PrefixContainer" runat="server" /><br />
<asp:Label ID="SuffixContainer" runat="server" /><br />
<asp:CheckBox ID="CHK_NotifyOnSuccess" runat="server" /><br />
<input type="hidden" id="txtComponentID" runat="server" />
<input type="hidden" id="txtBaseNameID" runat="server" />
