<%@ Control Language="C#" %>
<%-- Header template of the selection column of ItemListView (128) for multiple selection. --%>
<input type="checkbox" title="Select all" />
