<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ThirdPartyLicenses" %>
<%-- Third-party licences tab of versioninfo.aspx; the list comes from the licensing page method Load3rdPartyData. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Literal ID="PrefixContainer" runat="server" />
<h4><asp:Literal ID="lblTitle" runat="server" /></h4>
<table id="tbl3rdParty"></table>
<asp:Literal ID="SuffixContainer" runat="server" />
