<%@ Control Language="C#" %>
<%-- Item template of the selection column of ItemListView (128) with check boxes: hiddenRowValue carries 1 for a selected row. --%>
<input type="checkbox" onclick="this.nextSibling.value = this.checked ? '1' : '0';" /><input type="hidden" id="hiddenRowValue" runat="server" value="0" />
