<%@ Control Language="C#" %>
<%-- Header template of the selection column of ItemListView (128) for multiple selection: the list's first check box, joined to selectAll (by the list's id before its "_"). --%>
<input type="checkbox" id="chkAll" runat="server" title="Select all" />
