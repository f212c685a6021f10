<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.VirusScan31" %>
<%-- Virus scan options tab (quarantine or delete); no page of the tree hosts it. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:RadioButton ID="RB_Quarantine" runat="server" GroupName="action" /><br />
<asp:RadioButton ID="RB_DeleteFiles" runat="server" GroupName="action" /><br />
<asp:Label ID="LBL_Title" runat="server" /><br />
<asp:Label ID="LBL_Desc1" runat="server" /><br />
<asp:RadioButton ID="RB_DeleteEmails" runat="server" GroupName="action" /><br />
