<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.PatchCheckingPatches" %>
<%-- Patch list of the patch checking page: filled from the page method GetPatches. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<table id="tblPatches" class="patches"></table>
<asp:Label ID="SuffixContainer" runat="server" />
