<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.AclUserLookup" %>
<%@ Register TagPrefix="uc" TagName="ACLUserLookup" Src="ACLUserLookup.ascx" %>
<%-- Account lookup popup of the access control page (109 AclUserLookup). --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <uc:ACLUserLookup ID="ACLUserLookup1" runat="server" />
</asp:Content>
