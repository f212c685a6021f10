<%@ Page Language="C#" MasterPageFile="default.Master" AutoEventWireup="true" Inherits="SelraNix.Configuration.ListServer" %>
<%@ Register TagPrefix="uc" TagName="General" Src="ListServerGeneral.ascx" %>
<%@ Register TagPrefix="uc" TagName="Database" Src="ListServerDatabase.ascx" %>
<%@ Register TagPrefix="uc" TagName="Footer" Src="ListServerFooter.ascx" %>
<%@ Register TagPrefix="uc" TagName="Permissions" Src="ListServerPermissions.ascx" %>
<%@ Register TagPrefix="uc" TagName="Subscribers" Src="ListServerSubscribers.ascx" %>
<%-- List server (109 ListServer, ?Id=<id>|new): general, database, footer, permissions and subscribers tabs; read on open and saved by Save through the page methods Load and Save (strings URL-encoded, as Save decodes them; a new list's name is checked by IsNameAlreadyExist, the NDR folder by IsPathExist and the database by TestDB first); the database tab creates the subscribers table by CreateDB, lists a file's tables by LoadExistingDB, its subscribers by LoadSubscribersPaging and SQL servers and their databases by LoadSQLServers and LoadSQLServerDBs; saved, it goes back to ListServerList.aspx. The code declares the tabs as fields (tbGen, tbDB, tbFoot, tbPerm, tbSub) but never uses them; tabs of the stand-in are no controls. --%>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
  <me:MEStringsProvider ID="StringsProvider1" runat="server" />
  <asp:Label ID="expiry_label" runat="server" Visible="false" />
  <telerik:RadTabStrip ID="RadTabStrip1" runat="server" MultiPageID="RadMultiPage1" SelectedIndex="0">
    <Tabs><telerik:RadTab Value="General" /><telerik:RadTab Value="Database" /><telerik:RadTab Value="Footer" /><telerik:RadTab Value="Permissions" /><telerik:RadTab Value="Subscribers" /></Tabs>
  </telerik:RadTabStrip>
  <telerik:RadMultiPage ID="RadMultiPage1" runat="server" SelectedIndex="0">
    <telerik:RadPageView ID="PageView1" runat="server"><uc:General ID="Pv1" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview2" runat="server"><uc:Database ID="Pv2" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview3" runat="server"><uc:Footer ID="Pv3" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview4" runat="server"><uc:Permissions ID="Pv4" runat="server" /></telerik:RadPageView>
    <telerik:RadPageView ID="Pageview5" runat="server"><uc:Subscribers ID="Pv5" runat="server" /></telerik:RadPageView>
  </telerik:RadMultiPage>
  <input type="button" id="btnSave" value="Save" onclick="saveListServer();" />
  <input type="button" value="Cancel" onclick="location.href = 'ListServerList.aspx';" />
  <span id="lblSaved"></span>
  <asp:Label ID="lblError" runat="server" Visible="false" />
  <asp:Panel ID="PN_Space" runat="server" />
  <script type="text/javascript">
    var inserted = [], deleted = [], isNew = /Id=new/i.test(location.search);
    function box(id) { return document.querySelector('[id$="' + id + '"]'); }
    function say(text) { document.getElementById('lblSaved').innerHTML = text; }
    function fail(e) { say(e.get_message()); }
    function setOptions(id, values, chosen) {
      box(id).options.length = 0;
      for (var i = 0; i < values.length; i++) box(id).options.add(new Option(values[i], values[i]));
      if (chosen && values.indexOf(chosen) < 0) box(id).options.add(new Option(chosen, chosen));
      if (chosen) box(id).value = chosen;
    }
    function subscriber(s) { return [s.Email, s.FirstName, s.LastName, s.Company, s.IsUnsubscribed].join('|'); }
    window.onload = function () {
      PageMethods.Load(function (l) {
        box(l.Type == 1 ? 'rdbNewsletter' : 'rdbDiscussion').checked = true;
        box('txtDisplayName').value = l.Name;
        box('txtListName').value = l.ListName;
        if (l.Domain) box('ddlDomain').value = l.Domain;
        box('chkUnsubscribeNDRAndMove').checked = l.IsUnsubscribeNDR;
        box('txtNDRFolder').value = l.NDRFolder;
        box(l.DBSetting.Type == 1 ? 'rdbMSSQL' : 'rdbMSAccess').checked = true;
        box('txtFile').value = l.DBSetting.Path;
        setOptions('ddlServer', [], l.DBSetting.Server);
        setOptions('ddlDatabase', [], l.DBSetting.Database);
        box('txtUser').value = l.DBSetting.User;
        box('txtPassword').value = l.DBSetting.Password;
        setOptions('ddlTable', [], l.DBSetting.Type == 1 ? l.DBSetting.SQLTable : l.DBSetting.JetTable);
        box('lblDBType').textContent = document.querySelector('label[for="' + box(l.DBSetting.Type == 1 ? 'rdbMSSQL' : 'rdbMSAccess').id + '"]').textContent;
        box('lblDBLocation').textContent = l.DBSetting.Type == 1 ? l.DBSetting.Server + ' / ' + l.DBSetting.Database : l.DBSetting.Path;
        document.getElementById('txtHTMLFooter').value = l.HTMLFooter;
        document.getElementById('txtTextFooter').value = l.PlainTextFooter;
        for (var i = 0; i < l.Permissions.length; i++) box('lstPermissions').options.add(new Option(l.Permissions[i].Email, l.Permissions[i].Id + '|' + l.Permissions[i].Email));
        box('chkPermissionPasswordRequired').checked = l.IsPermissionPasswordRequired;
        box('txtPermissionPassword').value = l.PermissionPassword;
        box('chkDeleteUsersOnUnsubscribe').checked = l.IsDeleteUserWhenUnsubscribe;
        listSubscribers();
      }, fail);
    };
    function listSubscribers() { // Load leaves them out: one page of up to 1000, rows email, first name, last name, company, unsubscribed, id
      var e = encodeURIComponent;
      PageMethods.LoadSubscribersPaging('1', '6', '', '0', '1000', '', '', '', '', '', '', '0', 'asc', '1', '', '', '', '', '', '', dbType(),
        e(box('txtFile').value), e(box('ddlServer').value), e(box('ddlDatabase').value), e(box('txtUser').value), e(box('txtPassword').value),
        e(box('ddlTable').value), '', '', function (page) {
          for (var i = 0; i < page.aaData.length; i++) document.getElementById('lstSubscribers').options.add(new Option(page.aaData[i][0], page.aaData[i].slice(0, 5).join('|')));
        }, fail);
    }
    function dbType() { return box('rdbMSSQL').checked ? 1 : 0; }
    function table() { return box('ddlTable').value || box('txtListName').value + '_subscribers'; }
    function createDB() {
      var e = encodeURIComponent;
      PageMethods.CreateDB(dbType(), e(box('txtFile').value), e(table()), e(table()), e(box('ddlServer').value), e(box('ddlDatabase').value),
        e(box('txtUser').value), e(box('txtPassword').value),
        function (done) { if (done) setOptions('ddlTable', [], table()); say(done ? 'Database created.' : 'The database could not be created.'); }, fail);
    }
    function loadTables() {
      var e = encodeURIComponent;
      PageMethods.LoadExistingDB(dbType(), e(box('txtFile').value), e(box('ddlServer').value), e(box('ddlDatabase').value), e(box('txtUser').value),
        e(box('txtPassword').value), function (l) {
          if (l == null) { say('The database could not be opened.'); return; }
          setOptions('ddlTable', l.DBSetting.AvailableTables || []);
        }, fail);
    }
    function loadServers() { PageMethods.LoadSQLServers(function (servers) { setOptions('ddlServer', servers); }, fail); }
    function loadDatabases() {
      var e = encodeURIComponent;
      PageMethods.LoadSQLServerDBs(e(box('ddlServer').value), e(box('txtUser').value), e(box('txtPassword').value),
        function (databases) { setOptions('ddlDatabase', databases); }, fail);
    }
    function addPermission() {
      var address = box('Pv4_txtEmail').value;
      if (address.indexOf('@') < 1) { say('Enter an e-mail address.'); return; }
      box('lstPermissions').options.add(new Option(address, '0|' + address));
    }
    function addSubscriber() {
      var s = { Email: box('Pv5_txtEmail').value, FirstName: box('txtFirstName').value, LastName: box('txtLastName').value, Company: box('txtCompany').value, IsUnsubscribed: false };
      if (s.Email.indexOf('@') < 1) { say('Enter an e-mail address.'); return; }
      inserted.push(subscriber(s));
      document.getElementById('lstSubscribers').options.add(new Option(s.Email, subscriber(s)));
    }
    function removeSubscriber() {
      var list = document.getElementById('lstSubscribers');
      if (list.selectedIndex < 0) return;
      deleted.push(list.value);
      list.remove(list.selectedIndex);
    }
    function removePermission() { if (box('lstPermissions').selectedIndex >= 0) box('lstPermissions').remove(box('lstPermissions').selectedIndex); }
    function saveListServer() {
      var e = encodeURIComponent, listName = box('txtListName').value;
      if (listName == '') { say('Enter a list name.'); return; }
      PageMethods.IsNameAlreadyExist(listName, function (exists) {
        if (exists && isNew) { say('A list named ' + listName + ' already exists.'); return; }
        PageMethods.IsPathExist(e(box('txtNDRFolder').value), function (folderExists) {
          if (box('chkUnsubscribeNDRAndMove').checked && !folderExists) { say('The NDR folder does not exist.'); return; }
          PageMethods.TestDB(dbType(), e(box('txtFile').value), e(box('ddlServer').value), e(box('ddlDatabase').value), e(box('txtUser').value),
            e(box('txtPassword').value), function (ok) {
              if (!ok) { say('The database could not be opened.'); return; }
              var permissions = [];
              for (var i = 0; i < box('lstPermissions').options.length; i++) permissions.push(box('lstPermissions').options[i].value);
              PageMethods.Save(box('rdbNewsletter').checked ? 1 : 0, e(box('txtDisplayName').value), e(listName), e(box('ddlDomain').value),
                box('chkUnsubscribeNDRAndMove').checked, e(box('txtNDRFolder').value), dbType(), e(box('txtFile').value), e(box('ddlServer').value),
                e(box('ddlDatabase').value), e(box('ddlTable').value), e(box('txtUser').value), e(box('txtPassword').value),
                e(document.getElementById('txtHTMLFooter').value), e(document.getElementById('txtTextFooter').value), e(permissions.join(',')),
                box('chkPermissionPasswordRequired').checked, e(box('txtPermissionPassword').value), box('chkDeleteUsersOnUnsubscribe').checked,
                e(inserted.join('~seperator~')), e(deleted.join('~seperator~')),
                function () { location.href = 'ListServerList.aspx'; }, fail);
            }, fail);
        }, fail);
      }, fail);
    }
  </script>
</asp:Content>
