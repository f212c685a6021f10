<%@ Control Language="C#" %>
<%-- Item template of the selection column of ItemListView (128) with radio buttons: hiddenRowValue carries 1 for the selected row. --%>
<input type="radio" name="rowChoice" onclick="this.nextSibling.value = '1';" /><input type="hidden" id="hiddenRowValue" runat="server" value="0" />
