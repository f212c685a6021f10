/* Stands in for xs2knfo_x64.dll, the native Exchange setup probes of the post-install wizard (064):
   a role counts as installed when its setup key HKLM\SOFTWARE\Microsoft\ExchangeServer\<v15|v14|v8>\<Role>
   exists. Mono keeps HKLM as folders (lower case) under $MONO_REGISTRY_PATH/LocalMachine, else
   /etc/mono/registry/LocalMachine; the probes look there. */
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>

static int has_role(const char *role)
{
	static const char *versions[] = { "v15", "v14", "v8" };
	const char *root = getenv("MONO_REGISTRY_PATH");
	char path[4096];
	struct stat st;
	int i;
	if (!root || !*root)
		root = "/etc/mono/registry";
	for (i = 0; i < 3; i++) {
		snprintf(path, sizeof path, "%s/LocalMachine/software/microsoft/exchangeserver/%s/%s", root, versions[i], role);
		if (stat(path, &st) == 0 && S_ISDIR(st.st_mode))
			return 1;
	}
	return 0;
}

int xs2knfo_setuphlp_ise2k7orlater(void)
{
	return has_role("mailboxrole") || has_role("hubtransportrole") || has_role("edgetransportrole")
		|| has_role("unifiedmessagingrole") || has_role("clientaccessrole");
}

int xs2knfo_setuphlp_ise2k7_mailboxserver(void) { return has_role("mailboxrole"); }
int xs2knfo_setuphlp_ise2k7_hubtransportserver(void) { return has_role("hubtransportrole"); }
int xs2knfo_setuphlp_ise2k7_edgeserver(void) { return has_role("edgetransportrole"); }
int xs2knfo_setuphlp_unifiedmessagingserver(void) { return has_role("unifiedmessagingrole"); }
int xs2knfo_setuphlp_clientaccessserver(void) { return has_role("clientaccessrole"); }
