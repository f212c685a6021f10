#!/usr/bin/env bash
# The installer's part on this machine, run once after the build (as root: Mono keeps HKLM in /etc/mono/registry).
# Writes the registry values that the installer writes and the code reads at run time: the product key that
# bin/registrykey.ini names (usekey, with the product Path = bin/) and the suite's product and company names
# (suitekey, also named by Configuration/settings/registrykey_web.ini). It also lays the attendant's settings
# where the product's tools read them: <Path>/Attendant/Data/csettings.xml is the Cassini plug-in's bin/CSettings.xml.
# It maps Firebird's embedded client (fbembed) to Debian's libfbclient for Mono, and creates the e-mail log
# database Data/LOGS.FDB with LogsFDBCreator and lays the report definitions in Data/, as the installer does.
set -euo pipefail
cd "$(dirname "$0")"
bin="$(pwd)/bin"
out=$(csharp -e '
var hklm = @"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\";
Microsoft.Win32.Registry.SetValue(hklm + "MailEssentials", "Path", "'"$bin"'");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\StandardSchema\CSEC\ProductName", "Short", "MailGuard");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\StandardSchema\CSEC\ProductName", "Long", "MailGuard Server");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\StandardSchema\CSEC\CompanyName", "Short", "Contoso");
Microsoft.Win32.Registry.SetValue(hklm + @"Suite\StandardSchema\CSEC\CompanyName", "Long", "Contoso Ltd");
')
# csharp exits 0 on a compile error: any output is one.
[ -z "$out" ] || { echo "$out" >&2; exit 1; }
mkdir -p "$bin/Attendant/Data"
ln -sfn ../../CSettings.xml "$bin/Attendant/Data/csettings.xml"
# FirebirdClient asks for fbembed from generated code, so a dll's own .config is not read: map it for the user.
mkdir -p "$HOME/.mono"
map='<dllmap dll="fbembed" target="libfbclient.so.2" os="!windows"/>'
if [ ! -f "$HOME/.mono/config" ]; then
  echo "<configuration>$map</configuration>" > "$HOME/.mono/config"
elif ! grep -q 'dll="fbembed"' "$HOME/.mono/config"; then
  sed -i "s|</configuration>|$map</configuration>|" "$HOME/.mono/config"
fi
mkdir -p Data
mono bin/LogsFDBCreator.exe
# the report manager's definitions (kept when there: custom reports are saved into it)
for f in MECES_Reporting.xml MECES_Reporting_Upg.xml; do
  [ -f "Data/$f" ] || cp "099_MECReportingUtilities/Data/$f" Data/
done
