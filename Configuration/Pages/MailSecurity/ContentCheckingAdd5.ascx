<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.ContentCheckingAdd5" %>
<%-- Body tab of contentchecking.aspx: body keyword conditions and the attachment extensions they apply to. --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="CHK_CCBody" CustomStringID="/ContentCheckingAdd5_ascx.CHK_CCBody" />
  <me:StringsProviderSetting ControlID="CHK_WholeWords" CustomStringID="/ContentCheckingAdd5_ascx.CHK_WholeWords" />
  <me:StringsProviderSetting ControlID="CHK_AttChk" CustomStringID="/ContentCheckingAdd5_ascx.CHK_AttChk" />
  <me:StringsProviderSetting ControlID="RB_ThisList" CustomStringID="/ContentCheckingAdd5_ascx.RB_ThisList" />
  <me:StringsProviderSetting ControlID="RB_AllExcept" CustomStringID="/ContentCheckingAdd5_ascx.RB_AllExcept" />
</me:MEStringsProvider>
<asp:Label ID="LBL_Title" runat="server" />
<input type="hidden" id="hiddenInput2" runat="server" />
<asp:CheckBox ID="CHK_CCBody" runat="server" />
<asp:ListBox ID="LB_Conditions" runat="server" />
<asp:TextBox ID="TXB_Condition" runat="server" />
<input type="button" value="Add" onclick="additem(this, 'TXB_Condition', 'LB_Conditions', 'hiddenInput3')" />
<input type="button" value="Remove" onclick="removeitem(this, 'LB_Conditions', 'hiddenInput3')" />
<asp:CheckBox ID="CHK_WholeWords" runat="server" />
<asp:CheckBox ID="CHK_AttChk" runat="server" />
<asp:RadioButton ID="RB_ThisList" runat="server" GroupName="list" />
<asp:RadioButton ID="RB_AllExcept" runat="server" GroupName="list" />
<asp:ListBox ID="LB_Ext" runat="server" />
<asp:TextBox ID="TXB_AddExtension" runat="server" />
<input type="button" value="Add" onclick="additem(this, 'TXB_AddExtension', 'LB_Ext', 'hiddenInput2')" />
<input type="button" value="Remove" onclick="removeitem(this, 'LB_Ext', 'hiddenInput2')" />
<asp:Label ID="LBL_Rules" runat="server" />
<input type="hidden" id="hiddenInput3" runat="server" />
