<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.VirusscanListUpdates" %>
<%-- Engine updates tab; no page of the tree hosts it. --%>
<me:MEStringsProvider ID="strProvider" runat="server" />
<asp:Label ID="lblPrefix" runat="server" /><br />
<asp:Label ID="lblEngineInfo" runat="server" /><br />
<asp:PlaceHolder ID="phEngineInfo" runat="server" /><br />
<asp:Label ID="lblUpdateAllEngines" runat="server" /><br />
<asp:Label ID="lblForceDownload" runat="server" /><br />
<asp:Panel ID="Panel2" runat="server" /><br />
<asp:Button ID="btnUpdate" runat="server" /><br />
<asp:Label ID="lblSuffix" runat="server" /><br />
<telerik:RadPanelBar ID="pnlUpdates" runat="server" />
