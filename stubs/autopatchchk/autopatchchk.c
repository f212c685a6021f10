/*
 * Stands in for autopatchchk.dll, the product's native patch check library (absent here), which the
 * patch service (MEC.PatchService.AutoPatchCheck, part 047) calls through P/Invoke. The real one asks
 * the vendor's patch server which patches exist for a product build.
 * Really does: reads the patch list from the file that the environment variable AUTOPATCHCHK_LIST
 * names, one patch a line, fields separated by '|':
 *   productid|minbuild|maxbuild|patchnameid|yyyy-mm-dd|patchlink|kblink|patchurl|instdesc
 * (lines starting with '#' and blank lines are skipped). APC_CheckPatchUpdates keeps the patches of the
 * product whose build range holds the given build (any build when APC_Init was asked for all
 * patches) and returns their number; APC_GetPatchField returns a field of one of them as a VARIANT
 * (strings as BSTR, build numbers as VT_I4, the creation date as VT_DATE). Proxy arguments are
 * accepted and not used: the list is a local file.
 * Return codes: 0 success, 1 bad handle, 2 no list named or it cannot be read, 3 bad index,
 * 4 unknown field.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAXPATCHES 64
#define NFIELDS 9

typedef struct {
	unsigned short vt, r1, r2, r3;
	union {
		int lVal;
		double date;
		unsigned short *bstrVal;
		struct { void *pv; void *ri; } rec;
	} u;
} VARIANT;

typedef struct {
	int all;
	int count;
	char *fields[MAXPATCHES][NFIELDS];
} APC;

static const char *names[NFIELDS] = {
	"productid", "minbuildnumber", "maxbuildnumber", "patchnameid", "patchcreationdate",
	"patchlink", "kblink", "patchurl", "instdesc"
};

static void clear(APC *h)
{
	int i, j;
	for (i = 0; i < h->count; i++)
		for (j = 0; j < NFIELDS; j++)
			free(h->fields[i][j]);
	h->count = 0;
}

unsigned int APC_Init(APC **h, int allPatches)
{
	*h = calloc(1, sizeof(APC));
	if (*h == NULL)
		return 1;
	(*h)->all = allPatches;
	return 0;
}

void APC_Deinit(APC *h)
{
	if (h == NULL)
		return;
	clear(h);
	free(h);
}

unsigned int APC_CheckPatchUpdatesEx2(APC *h, const char *product, unsigned int build, int *count,
	const char *proxy, unsigned int port, const char *user, const char *pass, unsigned int scheme)
{
	const char *list = getenv("AUTOPATCHCHK_LIST");
	char line[4096];
	FILE *f;

	if (h == NULL)
		return 1;
	clear(h);
	*count = 0;
	if (list == NULL || (f = fopen(list, "r")) == NULL)
		return 2;
	while (fgets(line, sizeof(line), f) != NULL && h->count < MAXPATCHES) {
		char *field[NFIELDS], *p = line;
		int n = 0, j;
		line[strcspn(line, "\r\n")] = '\0';
		if (line[0] == '#' || line[0] == '\0')
			continue;
		while (n < NFIELDS) {
			field[n++] = p;
			p = strchr(p, '|');
			if (p == NULL)
				break;
			*p++ = '\0';
		}
		if (n < NFIELDS)
			continue;
		if (product == NULL || strcasecmp(field[0], product) != 0)
			continue;
		if (!h->all && (build < strtoul(field[1], NULL, 10) || build > strtoul(field[2], NULL, 10)))
			continue;
		for (j = 0; j < NFIELDS; j++)
			h->fields[h->count][j] = strdup(field[j]);
		h->count++;
	}
	fclose(f);
	*count = h->count;
	return 0;
}

unsigned int APC_CheckPatchUpdatesEx(APC *h, const char *product, unsigned int build, int *count,
	const char *proxy, unsigned int port)
{
	return APC_CheckPatchUpdatesEx2(h, product, build, count, proxy, port, NULL, NULL, 1);
}

unsigned int APC_CheckPatchUpdates(APC *h, const char *product, unsigned int build, int *count)
{
	return APC_CheckPatchUpdatesEx2(h, product, build, count, NULL, 0, NULL, NULL, 1);
}

unsigned int APC_CancelRequest(APC *h)
{
	return h == NULL ? 1 : 0;
}

/* Days from 1899-12-30 (the OLE date origin) to y-m-d. */
static double ole_date(const char *s)
{
	int y = 1899, m = 12, d = 30;
	long days;
	sscanf(s, "%d-%d-%d", &y, &m, &d);
	if (m < 3) {
		y--;
		m += 12;
	}
	days = 365L * y + y / 4 - y / 100 + y / 400 + (153 * (m - 3) + 2) / 5 + d;
	return (double)(days - 693899L);
}

/* A BSTR as the runtime frees it: a 4-byte length before UTF-16 text, from malloc. */
static unsigned short *bstr(const char *s)
{
	size_t n = strlen(s), i;
	char *p = malloc(4 + 2 * n + 2);
	unsigned short *w = (unsigned short *)(p + 4);
	*(unsigned int *)p = (unsigned int)(2 * n);
	for (i = 0; i < n; i++)
		w[i] = (unsigned char)s[i];
	w[n] = 0;
	return w;
}

unsigned int APC_GetPatchField(APC *h, unsigned int idx, const char *name, VARIANT *v)
{
	int j;
	if (h == NULL)
		return 1;
	if (idx >= (unsigned int)h->count)
		return 3;
	for (j = 0; j < NFIELDS; j++)
		if (name != NULL && strcasecmp(name, names[j]) == 0)
			break;
	if (j == NFIELDS)
		return 4;
	memset(v, 0, sizeof(*v));
	if (j == 1 || j == 2) {
		v->vt = 3;  /* VT_I4 */
		v->u.lVal = atoi(h->fields[idx][j]);
	} else if (j == 4) {
		v->vt = 7;  /* VT_DATE */
		v->u.date = ole_date(h->fields[idx][j]);
	} else {
		v->vt = 8;  /* VT_BSTR */
		v->u.bstrVal = bstr(h->fields[idx][j]);
	}
	return 0;
}
