#!/usr/bin/env bash
# The installer's part on this machine, run once after the build (as root: Mono keeps HKLM in /etc/mono/registry).
# Writes the registry values that the installer writes and the code reads at run time: the product key that
# bin/registrykey.ini names (usekey, with the product Path = bin/) and the suite's product and company names
# (suitekey, also named by Configuration/settings/registrykey_web.ini), the product's version, and the rules that
# the registry rules database (REGRDBLib) reads below the product key: sales address, shop link, product name and
# version, and the product id that the licence component (031) reads (<usekey>\Attendant\Param<ProductType of the host config>).
# It also lays the attendant's settings where the product's tools read them: <Path>/Attendant/Data/csettings.xml is the Cassini plug-in's bin/CSettings.xml.
# The troubleshooter (042) reads both folders' path from the 32-bit view (SOFTWARE\Wow6432Node) on a 64-bit system, where the
# installer's keys are. Under suitekey it writes the product folder (path) and the SMTP relay mode (Config\use_local_smtp = 1: no Exchange
# here, the relay manager 048 runs the relay) and the installed language (Config\language, which the quarantine digest reads).
# Mono's registry tells value names by case, Windows' does not: the suite's path is written as both names that readers use.
# The user mode (EmailSecurity\Config\usermode): the installer's USERMODE 2 on a machine outside a domain, ADO (local users in userlist.mdb).
# The MiddleMan queue of the older QAS coordinator (005), which names no queue itself: <usekey>\MiddleMan.
# The anti-spam settings key <usekey>\antispam\Config, where the REST API (127) keeps the grey listing periods.
# The admin site's address (<usekey>\WEBAddress), which the quarantine actions (026, 094) give quarantined items for
# their links when the quarantine settings name no address.
# The same address under suitekey (WebAddress): the multi-server page offers this machine by its host name as the quarantine host.
# The address of the site's RSS viewer under suitekey (RssWebAddress), before the feed names in the RSS page's and the OPML's links.
# It maps Firebird's embedded client (fbembed) to Debian's libfbclient for Mono, and creates the e-mail log
# database Data/LOGS.FDB with LogsFDBCreator and lays the report definitions in Data/, as the installer does.
set -euo pipefail
cd "$(dirname "$0")"
bin="$(pwd)/bin"
out=$(csharp -e '
var hklm = @"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\";
Microsoft.Win32.Registry.SetValue(hklm + "MailEssentials", "Path", "'"$bin"'");
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\config", "PFBase", 32);
Microsoft.Win32.Registry.SetValue(hklm + "MailEssentials", "Build", 20250101);
Microsoft.Win32.Registry.SetValue(hklm + "MailEssentials", "WEBAddress", "http://127.0.0.1:49000/Configuration/");
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\Attendant", "ParamME", 91);
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\WEBSITES\SALES", "EMAIL", "sales@contoso.example");
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\WEBSITES\ECOM", "URL", "http://127.0.0.1/redirect");
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\PRODUCTNAME\<default>", "SHORT", "MailGuard");
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\PRODUCTNAME\<default>", "MAJORVER", 21);
Microsoft.Win32.Registry.SetValue(hklm + "Suite", "path", "'"$bin"'");
Microsoft.Win32.Registry.SetValue(hklm + "Suite", "Path", "'"$bin"'");
Microsoft.Win32.Registry.SetValue(hklm + "Suite", "WebAddress", "http://127.0.0.1:49000/Configuration/");
Microsoft.Win32.Registry.SetValue(hklm + "Suite", "RssWebAddress", "http://127.0.0.1:49000/Configuration/RssViewer");
Microsoft.Win32.Registry.SetValue(hklm.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node") + "MailEssentials", "path", "'"$bin"'");
Microsoft.Win32.Registry.SetValue(hklm.Replace("SOFTWARE", @"SOFTWARE\Wow6432Node") + "Suite", "path", "'"$bin"'");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\Config", "use_local_smtp", 1);
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\Config", "language", "en");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\EmailSecurity\Config", "usermode", "ADO");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\StandardSchema\CSEC\ProductName", "Short", "MailGuard");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\StandardSchema\CSEC\ProductName", "Long", "MailGuard Server");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\StandardSchema\CSEC\CompanyName", "Short", "Contoso");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\StandardSchema\CSEC\CompanyName", "Long", "Contoso Ltd");
Microsoft.Win32.Registry.SetValue(hklm + @"SelraNix\MailSecurity", "Build", "1");
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\MiddleMan", "MidManDir", "'"$(pwd)/MiddleQueue"'");
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\MiddleMan", "qname_base", "antispamqueue");
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\antispam", "Path", "'"$(pwd)/Antispam/"'");
Microsoft.Win32.Registry.SetValue(hklm + @"MailEssentials\antispam\Engines\ENGCFG", "Refresh", 0);
Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LANDETRO\MailEssentials\antispam\Config").Close();
Microsoft.Win32.Registry.SetValue(hklm + @"SelraNix\MailSecurity\StandardSchema\MSECGW\ProductName", "MajorVer", "1");
Microsoft.Win32.Registry.SetValue(hklm + @"SelraNix\MailSecurity\StandardSchema\MSECGW\ProductName", "MinorVer", "0");
Microsoft.Win32.Registry.SetValue(hklm + @"SelraNix\MailSecurity\StandardSchema\MSECGW\ProductName", "Long", "MailGuard Server");
')
# csharp exits 0 on a compile error: any output is one.
[ -z "$out" ] || { echo "$out" >&2; exit 1; }
# The web interface's users, as the installer lays them on a machine without a domain (kept when there): directory off,
# the machine's administrator account (root) a locked full configuration administrator.
if [ ! -f "$bin/Usermanagement.xml" ]; then
  out=$(csharp -r:"$bin/MEC.Configuration.Base.dll" -r:"$bin/MEC.Sid.dll" -e '
var users = new MEC.Configuration.Base.UserManagement(false);
var added = users.AddUser(MEC.Sid.GetSId.GetSID("root"), "FullConfigAdmin", false, true);
using (var fs = System.IO.File.Create("'"$bin"'/Usermanagement.xml"))
  new System.Xml.Serialization.XmlSerializer(typeof(MEC.Configuration.Base.UserManagement)).Serialize(fs, users);
')
  [ -z "$out" ] || { echo "$out" >&2; exit 1; }
fi
# The quarantine's URL, which the user quarantine digest (124) reads through the MECS configuration (040) and links its
# items to: the post-install wizard stores it (hlp_as2k.SetQuarURL, 040's SetQuarURL) in the configuration back end's
# quarantine settings (bin/QuarantineSettings.xml); written here the same way, the admin site's address. The spam store
# folder is left empty, which keeps the saved one (this process is not the program's folder). A retention below the
# settings page's least (1 day), as a fresh install's settings give it, is laid as that least.
out=$(csharp -r:"$bin/MEC.Configuration.dll" -r:"$bin/MEC.Configuration.Base.dll" -e '
var backEnd = new MEC.Configuration.RemotingHelper();
var init = backEnd.Init("'"$bin"'/");
var qs = backEnd.GetQuarantineSettings();
qs.GeneralSettings.SpamQuarantineStoreFolder = null;
qs.UserSettingsObj.QuarantineUrl = "http://127.0.0.1:49000/Configuration/";
if (qs.GeneralSettings.EmailRetention < 1) qs.GeneralSettings.EmailRetention = 1;
backEnd.SaveQuarantineSettings(qs);
')
[ -z "$out" ] || { echo "$out" >&2; exit 1; }
mkdir -p "$bin/Attendant/Data"
ln -sfn ../../CSettings.xml "$bin/Attendant/Data/csettings.xml"
# The admin site's bin (Configuration/bin, copies the build makes of assemblies in bin/): links to bin/, so that the site's
# domain (no shadow copy, its web.config) loads the same files as the back end's, as Mono needs to pass by-value data
# such as the quarantine store's item data between two domains of the program.
for f in Configuration/bin/*; do
  if cmp -s "$f" "bin/${f##*/}"; then ln -sfn "../../bin/${f##*/}" "$f"; fi
done
# The admin site's folder under the product's name for it, wwwconf (CSettings.xml's root), beside patches/, where the
# updating page looks for the patch status that the patch checker (110) writes.
ln -sfn Configuration wwwconf
# The service host's plug-ins read registrykey.ini in the host's ProductPath, the checkout root (the coordinators,
# the log action plug-in).
ln -sfn bin/registrykey.ini registrykey.ini
# The notification templates that the parts ship into bin/Templates, at the host's TemplatePath (Templates).
ln -sfn bin/Templates Templates
# FirebirdClient asks for fbembed from generated code, so a dll's own .config is not read: map it for the user.
mkdir -p "$HOME/.mono"
map='<dllmap dll="fbembed" target="libfbclient.so.2" os="!windows"/>'
if [ ! -f "$HOME/.mono/config" ]; then
  echo "<configuration>$map</configuration>" > "$HOME/.mono/config"
elif ! grep -q 'dll="fbembed"' "$HOME/.mono/config"; then
  sed -i "s|</configuration>|$map</configuration>|" "$HOME/.mono/config"
fi
# Data, Temp: the product folder's temporary folder (the store scan writes its threat reports there), and RSS, where
# the RSS plug-in writes its feeds
mkdir -p Data Temp RSS
mono bin/LogsFDBCreator.exe
# the report manager's definitions (kept when there: custom reports are saved into it) and the shipped ones of this
# version (always laid: the report manager brings the predefined reports of a newer version into the kept file)
[ -f Data/MECES_Reporting.xml ] || cp 099_MECReportingUtilities/Data/MECES_Reporting.xml Data/
cp 099_MECReportingUtilities/Data/MECES_Reporting_Upg.xml Data/
# The Jet (Access) databases: SQLite files that the Jet stand-in (stubs/Microsoft.Jet.OLEDB) opens at the paths the code
# names, laid from the scripts that ship with their parts, as the installer lays its databases (kept when there).
jet() { mkdir -p "$(dirname "$2")"; [ -f "$2" ] || sqlite3 "$2" < "$1"; }
# The 119 configuration's three databases under the host's SuitePath (.), the e-mail security one being the rules
# database of ConfigurationService (014, the host's DbPath), mesadmin's (016) in its program folder, the
# user list under the product Path (bin/) that the report generator (114) reads.
jet 119_MailEssentialsConfiguration/db/antispam_config.sql Antispam/config.mdb
jet 014_MECConfigurationServices/config.sql EmailSecurity/Data/avapicfg.mdb
jet 119_MailEssentialsConfiguration/db/config.sql config.mdb
jet 016_mesadmin/db/config.sql bin/config.mdb
jet 114_MECReportingGenerator/db/userlist.sql bin/EmailSecurity/Data/userlist.mdb
# The transport agents' settings (bin/<agent>.dll.config), as the installer writes them: an agent's product folder is
# its component's folder under the suite (the host's SuitePath, .): EmailSecurity for the AV routing agent (029),
# Antispam for FenroTia (050) and ZalmeZa (095). There it archives a failed mail (FailedMails, the folders the
# failed-mails monitor 079 watches) and reads its client settings (data/rclientsettings.xml: the build's one).
# The folder is Data (the back end's and the site's name, where the control lists' ControlLists.sdf is); the agents'
# data is a link to it: two folders told apart by case only are one for Mono's path mapping and two for SQLite.
for a in MEC.ExchangeAgents.LandetroAvRoutingAgent:EmailSecurity SelraNix.ExchangeAgents.fenrotia:Antispam SelraNix.ExchangeAgents.zalmeza:Antispam; do
  mkdir -p "${a#*:}/Data"
  [ -L "${a#*:}/data" ] || { [ ! -d "${a#*:}/data" ] || { cp -an "${a#*:}/data/." "${a#*:}/Data/"; rm -rf "${a#*:}/data"; }; ln -s Data "${a#*:}/data"; }
  ln -sfn ../../bin/data/rclientsettings.xml "${a#*:}/data/rclientsettings.xml"
  echo "<configuration><appSettings><add key=\"ProductPath\" value=\"$(pwd)/${a#*:}\"/></appSettings></configuration>" > "bin/${a%%:*}.dll.config"
done
# The anti-virus engines' update folders under the product Path, as the engines' packages lay them: meta/meta.xml with the
# engine's display name (no vendor updater here), which the auto-update driver (105) reads before it hands an engine's
# update to the core (the dashboard's update button); kept when there.
for e in "Avira:Avira AntiVirus" "AVX:BitDefender AntiVirus" "sophos:Sophos AntiVirus"; do
  mkdir -p "$bin/updater/${e%%:*}/meta"
  [ -f "$bin/updater/${e%%:*}/meta/meta.xml" ] || echo "<avengine><DisplayName value=\"${e#*:}\"/></avengine>" > "$bin/updater/${e%%:*}/meta/meta.xml"
done
