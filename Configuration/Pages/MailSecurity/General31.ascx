<%@ Control Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.TabPage" %>
<%@ Import Namespace="MEC.Configuration.Base" %>
<%-- General tab of general.aspx (tbGen; no code of its own in the tree): the administrator's e-mail address and the
     scanning groups, read from and written into the shared settings object that the page hands each tab. --%>
<script runat="server">
	public override void InitPage(string tabId, object obj, bool postback)
	{
		SharedSettingsObj c = (SharedSettingsObj)obj;
		TXB_AdminEmail.Text = c.AdministratorEmail;
		CHK_AntiMalware.Checked = c.SharedGroupsManager.IsAntiMalwareEnabled;
		CHK_ContentFiltering.Checked = c.SharedGroupsManager.IsContentFilteringEnabled;
		CHK_AntiSpam.Checked = c.SharedGroupsManager.IsAntiSpamEnabled;
	}

	public override object SavePage(object obj)
	{
		SharedSettingsObj c = (SharedSettingsObj)obj;
		c.AdministratorEmail = TXB_AdminEmail.Text.Trim();
		c.SharedGroupsManager = new ScanningGroupsManagerObj { IsAntiMalwareEnabled = CHK_AntiMalware.Checked,
			IsContentFilteringEnabled = CHK_ContentFiltering.Checked, IsAntiSpamEnabled = CHK_AntiSpam.Checked };
		return c;
	}
</script>
<me:MEStringsProvider ID="StringsProvider1" runat="server">
  <me:StringsProviderSetting ControlID="LBL_AdminEmail" CustomStringID="/General_ascx.LBL_AdminEmail" />
  <me:StringsProviderSetting ControlID="CHK_AntiMalware" CustomStringID="/General_ascx.CHK_AntiMalware" />
  <me:StringsProviderSetting ControlID="CHK_ContentFiltering" CustomStringID="/General_ascx.CHK_ContentFiltering" />
  <me:StringsProviderSetting ControlID="CHK_AntiSpam" CustomStringID="/General_ascx.CHK_AntiSpam" />
</me:MEStringsProvider>
<asp:Label ID="LBL_AdminEmail" runat="server" /> <asp:TextBox ID="TXB_AdminEmail" runat="server" Columns="40" /><br />
<asp:CheckBox ID="CHK_AntiMalware" runat="server" /><br />
<asp:CheckBox ID="CHK_ContentFiltering" runat="server" /><br />
<asp:CheckBox ID="CHK_AntiSpam" runat="server" />
