/*
 * Stands in for vsmonint.dll, the product's native monitor interface (absent here), which the
 * remote monitor (MEC.RemoteMonitor.RemotingMonitor) calls through P/Invoke.
 * Really does: InitLogInterface(dir) remembers the log directory; ReadCountLog fills the counters
 * structure from the text file "counters.txt" in that directory, one "Name=value" a line with the
 * names Quarantined, Processed, Rules and Critical (others, and the per-plugin entries, stay 0);
 * UninitLogInterface forgets the directory. ReadCountLog returns 0 on success, 1 when the interface
 * is not initialized, 2 when the file cannot be read.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define PLUGINS 30

typedef struct {
	char m_szName[64];
	int m_lQuar;
	int m_lProcessed;
	int m_lRules;
	int m_lCritical;
} CPlugDat;

typedef struct {
	int lVer;
	int m_lQuar;
	int m_lProcessed;
	int m_lRules;
	int m_lCritical;
	CPlugDat plugins[PLUGINS];
} CMonData;

static char base_dir[4096];
static int initialized;

int InitLogInterface(const char *dir)
{
	size_t i, n;
	if (dir == NULL)
		return 1;
	strncpy(base_dir, dir, sizeof(base_dir) - 1);
	base_dir[sizeof(base_dir) - 1] = '\0';
	/* the callers give Windows paths; here the separator is '/' */
	for (i = 0, n = strlen(base_dir); i < n; i++)
		if (base_dir[i] == '\\')
			base_dir[i] = '/';
	initialized = 1;
	return 0;
}

int ReadCountLog(CMonData *data)
{
	char path[4200], line[512];
	FILE *f;
	size_t n;

	memset(data, 0, sizeof(*data));
	data->lVer = 1;
	if (!initialized)
		return 1;

	n = strlen(base_dir);
	snprintf(path, sizeof(path), "%s%scounters.txt", base_dir, (n > 0 && base_dir[n - 1] != '/') ? "/" : "");
	f = fopen(path, "r");
	if (f == NULL)
		return 2;
	while (fgets(line, sizeof(line), f) != NULL) {
		char *eq = strchr(line, '=');
		int value;
		if (eq == NULL)
			continue;
		*eq = '\0';
		value = atoi(eq + 1);
		if (strcasecmp(line, "Quarantined") == 0)
			data->m_lQuar = value;
		else if (strcasecmp(line, "Processed") == 0)
			data->m_lProcessed = value;
		else if (strcasecmp(line, "Rules") == 0)
			data->m_lRules = value;
		else if (strcasecmp(line, "Critical") == 0)
			data->m_lCritical = value;
	}
	fclose(f);
	return 0;
}

int UninitLogInterface(void)
{
	initialized = 0;
	base_dir[0] = '\0';
	return 0;
}
