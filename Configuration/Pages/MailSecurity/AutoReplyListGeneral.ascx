<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.AutoReplyListGeneral" %>
<%-- Auto-replies tab of AutoReplyList.aspx: the page's script fills the list from LoadList. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server" />
<asp:Label ID="PrefixContainer" runat="server" />
<a href="AutoReply.aspx?Id=new">+</a>
<table id="autoReplies"></table>
<asp:Label ID="SuffixContainer" runat="server" />
