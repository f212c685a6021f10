<%@ Control Language="C#" %>
<%-- Header template of the selection column of ItemListView (128) for single selection. --%>
&nbsp;
