/*
 * Stands in for landetroCentralizedVarManager.dll, the product's native library of centralized constants (the
 * vendor's update server addresses and paths), which the configuration back end (RemotingHelper.GetServerConstant),
 * the auto-update driver (105), the post-install wizard (064) and the installer's call home (039) call through
 * P/Invoke. The real one holds the vendor's servers; there are none here.
 * Really does: GetCentralizedConstant(name) returns the value of the line NAME=value of centralizedvars.ini beside
 * this library (bin/), as a BSTR laid out as Mono's marshaller reads and frees it (malloc'd, the text's byte length
 * in the 4 bytes before UTF-16 text), or NULL when the file or the name is not there.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

unsigned short *GetCentralizedConstant(const unsigned short *name)
{
	char key[128], path[4096], line[1024], *slash;
	unsigned short *text = NULL;
	size_t n = 0, len, i;
	unsigned int *bstr;
	Dl_info info;
	FILE *f;

	if (!name || !dladdr((void *)GetCentralizedConstant, &info) || !info.dli_fname)
		return NULL;
	while (name[n] && n < sizeof key - 2) { key[n] = (char)name[n]; n++; }
	key[n++] = '=';
	key[n] = 0;
	snprintf(path, sizeof path, "%s", info.dli_fname);
	slash = strrchr(path, '/');
	snprintf(slash ? slash + 1 : path, sizeof path - (slash ? (size_t)(slash + 1 - path) : 0), "centralizedvars.ini");
	if (!(f = fopen(path, "r")))
		return NULL;
	while (!text && fgets(line, sizeof line, f)) {
		if (strncmp(line, key, n) != 0)
			continue;
		len = strcspn(line + n, "\r\n");
		bstr = malloc(4 + len * 2 + 2);
		bstr[0] = (unsigned int)(len * 2);
		text = (unsigned short *)(bstr + 1);
		for (i = 0; i < len; i++)
			text[i] = (unsigned char)line[n + i];
		text[len] = 0;
	}
	fclose(f);
	return text;
}
