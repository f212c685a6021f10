<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.DashboardUpdates" %>
<%-- Updates tab of dashboard.aspx: engine updates (page methods LoadAVUpdates, LoadASUpdates, TriggerAVUpdate, TriggerASUpdate). --%>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="lblAVUpdatesTitle" />
  <me:StringsProviderSetting ControlID="lblASUpdatesTitle" />
  <me:StringsProviderSetting ControlID="btnUpdateAVs" CustomStringID="/DashboardUpdates_ascx.btnUpdateAVs" />
  <me:StringsProviderSetting ControlID="btnUpdateASs" CustomStringID="/DashboardUpdates_ascx.btnUpdateASs" />
</me:MEStringsProvider>
<asp:Label ID="PrefixContainer" runat="server" />
<asp:Label ID="lblAVUpdatesTitle" runat="server" /><br />
<input type="button" id="btnUpdateAVs" runat="server" onclick="PageMethods.TriggerAVUpdate(loadUpdates, failed)" /><br />
<table id="tblAVUpdates"></table>
<asp:Label ID="lblASUpdatesTitle" runat="server" /><br />
<input type="button" id="btnUpdateASs" runat="server" onclick="PageMethods.TriggerASUpdate(loadUpdates, failed)" /><br />
<table id="tblASUpdates"></table>
<asp:Label ID="SuffixContainer" runat="server" />
