// The configuration pages' common functions (loaded by Pages/MailSecurity/default.Master): the pages' own scripts
// and handlers call them. A page that defines a function of the same name itself uses its own.

function trm(s) {
	return s.replace(/^\s+|\s+$/g, '');
}

// true when the value is not a whole number
function isNaI(value) {
	return !/^\d+$/.test(trm(String(value)));
}

function EnableDisableControl(control, enable) {
	control.disabled = !enable;
}

// the control and everything in it
function EnableDisableChildren(control, enable) {
	control.disabled = !enable;
	var children = control.getElementsByTagName('*');
	for (var i = 0; i < children.length; i++)
		children[i].disabled = !enable;
}

function CheckEmailAddressMaster(address) {
	return /^[^@\s]+@[^@\s]+\.[^@\s]+$/.test(address);
}

function CheckEmailAddress(address) {
	return CheckEmailAddressMaster(address);
}

function CheckEmailAddressCustom(address) {
	return CheckEmailAddressMaster(address);
}

function checkEmail(address) {
	return CheckEmailAddressMaster(address);
}

// an IPv4 address (four numbers up to 255) or an IPv6 address (hex groups and colons)
function CheckIPAddress(address) {
	var parts = /^(\d{1,3})\.(\d{1,3})\.(\d{1,3})\.(\d{1,3})$/.exec(address);
	if (parts)
		return parts[1] <= 255 && parts[2] <= 255 && parts[3] <= 255 && parts[4] <= 255;
	return address.indexOf(':') >= 0 && /^[0-9A-Fa-f:.]+$/.test(address);
}

function CheckDNSAddress(address) {
	return CheckIPAddress(address);
}

// a host name or an IP address
function CheckServerAddress(address) {
	return /^[0-9A-Za-z]([\w.-]*[0-9A-Za-z])?$/.test(address) || CheckIPAddress(address);
}

// a file name extension: no character that a file name cannot hold
function checkFileFormat(extension) {
	return /^[^\\\/:"<>|?]+$/.test(extension);
}

// the file chosen in a file input ends with one of the extensions; else the user is told
function checkFileExtensionFromArray(fileInput, extensions) {
	var name = fileInput.value.toLowerCase();
	for (var i = 0; i < extensions.length; i++)
		if (name.substr(name.length - extensions[i].length - 1) == '.' + extensions[i].toLowerCase())
			return true;
	alert(fileExtensionNotAllowed);
	return false;
}

// a parameter of the page's address, or null
function getQueryString(name) {
	var match = new RegExp('[?&]' + name + '=([^&]*)', 'i').exec(location.search);
	return match ? decodeURIComponent(match[1]) : null;
}

// Apply of a page with tabs: the checks of the tabs that the page loads (actions, updates)
function isValid() {
	return (typeof validateInput != 'function' || validateInput()) && (typeof isUpdatesValid != 'function' || isUpdatesValid());
}

// the arrows of a rule list: the page's ajax manager moves the row
function MoveUp(row) {
	$find('ctl00_ContentPlaceHolder1_radAjaxManager').ajaxRequest('MoveUp' + row);
}

function MoveDown(row) {
	$find('ctl00_ContentPlaceHolder1_radAjaxManager').ajaxRequest('MoveDown' + row);
}

// Add of a user list: the user lookup popup, whose closeWindow() puts the chosen users into the caller's fields
function userfind(field1, field2) {
	window.open('UserLookup3.aspx?field1=' + field1 + '&field2=' + field2, '', 'scrollbars=yes,resizable=yes,height=500,width=600');
}

// a user list's hidden fields: its options' texts and values, each joined by '|', as the tab's code reads them
function syncHiddenFields(list, textField, valueField) {
	var texts = [], values = [];
	for (var i = 0; i < list.options.length; i++) {
		texts.push(list.options[i].text);
		values.push(list.options[i].value);
	}
	textField.value = texts.join('|');
	valueField.value = values.join('|');
}

// Add of a rule's users tab: the address typed in the tab's box joins its list; the hidden fields that SavePage reads follow the list
function adduser(button) {
	var tab = button.parentNode, box = tab.querySelector('[id$="_txtUserOrGroup"]'), list = tab.querySelector('[id$="_lsbUsers"]'), address = box.value.trim();
	if (address.length > 0) list.options.add(new Option(address, address));
	box.value = '';
	syncHiddenFields(list, tab.querySelector('[id$="_hdfEmailAddressesText"]'), tab.querySelector('[id$="_hdfEmailAddressesValue"]'));
}

// Add and Remove of a rule tab's list whose hidden field holds its items each followed by ';', as the tab's SavePage reads
// them (the keyword rule's body tab): box, list and hidden are the names of the tab's controls beside the button
function additem(button, box, list, hidden) {
	var tab = button.parentNode, field = tab.querySelector('[id$="_' + box + '"]'), item = field.value.trim();
	if (item.length > 0) tab.querySelector('[id$="_' + list + '"]').options.add(new Option(item, item));
	field.value = '';
	syncitems(tab, list, hidden);
}

function removeitem(button, list, hidden) {
	var options = button.parentNode.querySelector('[id$="_' + list + '"]');
	if (options.selectedIndex > -1) options.remove(options.selectedIndex);
	syncitems(button.parentNode, list, hidden);
}

function syncitems(tab, list, hidden) {
	var options = tab.querySelector('[id$="_' + list + '"]').options, items = '';
	for (var i = 0; i < options.length; i++)
		items += options[i].value + ';';
	tab.querySelector('[id$="_' + hidden + '"]').value = items;
}
