<%@ Control Language="C#" %>
<%-- Item template of the selection column of ItemListView (128) with check boxes, the three inputs its list script reads: hiddenRowValue carries 1 for a selected row, the next input the row's index, then the check box (rowSelected, by the list's id before its "_"). --%>
<input type="hidden" id="hiddenRowValue" runat="server" value="0" /><input type="hidden" value="0" /><input type="checkbox" id="rowCheck" runat="server" onclick="rowSelected(this);" />
