/*
 * Stands in for msi.dll, the Windows Installer engine (absent here), for the calls that the DTF
 * library (Microsoft.Deployment.WindowsInstaller) makes for a custom action that only reads and
 * writes session properties and the log.
 * Really does: MsiOpenPackageEx opens an empty session (its only property is OriginalDatabase,
 * the package path); MsiGetProperty/MsiSetProperty keep the session's properties in memory (an
 * empty value removes one); records hold string fields; MsiProcessMessage formats a record the way
 * the installer does ("[1]" placeholders in field 0, else "1: a 2: b") and appends the line to the
 * log file that MsiEnableLog named. There is no package database: MsiGetActiveDatabase gives no
 * handle, so an action that reads tables fails as it would without one. Strings are UTF-16.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

typedef uint16_t WCHAR;
typedef uint32_t UINT;

#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define MAXHANDLES 4096
#define MSIERR_MAXFIELDS 65535

typedef struct Prop { WCHAR *name, *value; struct Prop *next; } Prop;
typedef struct { int kind; Prop *props; UINT count; WCHAR **fields; } Handle; /* kind 1 session, 2 record */

static Handle handles[MAXHANDLES];
static char logPath[4096];

static size_t wlen(const WCHAR *s) { size_t n = 0; if (s) while (s[n]) n++; return n; }
static WCHAR *wdup(const WCHAR *s)
{
	size_t n = wlen(s);
	WCHAR *d = malloc((n + 1) * sizeof(WCHAR));
	if (n) memcpy(d, s, n * sizeof(WCHAR));
	d[n] = 0;
	return d;
}
static int weq(const WCHAR *a, const WCHAR *b) { size_t n = wlen(a); return n == wlen(b) && !memcmp(a, b, n * sizeof(WCHAR)); }

static Handle *get(int h, int kind)
{
	if (h <= 0 || h >= MAXHANDLES || handles[h].kind != kind) return NULL;
	return &handles[h];
}
static int newHandle(int kind)
{
	for (int h = 1; h < MAXHANDLES; h++)
		if (!handles[h].kind) { memset(&handles[h], 0, sizeof(Handle)); handles[h].kind = kind; return h; }
	return 0;
}

/* Copies a string out the way the installer's API does: size in characters, without the NUL. */
static UINT copyOut(const WCHAR *value, WCHAR *buf, UINT *size)
{
	size_t n = wlen(value);
	if (!size) return ERROR_INVALID_PARAMETER;
	if (!buf || *size <= n) { *size = (UINT)n; return buf ? ERROR_MORE_DATA : ERROR_SUCCESS; }
	if (n) memcpy(buf, value, n * sizeof(WCHAR));
	buf[n] = 0;
	*size = (UINT)n;
	return ERROR_SUCCESS;
}

static void setProp(Handle *s, const WCHAR *name, const WCHAR *value)
{
	Prop **p = &s->props;
	while (*p && !weq((*p)->name, name)) p = &(*p)->next;
	if (*p) { Prop *old = *p; *p = old->next; free(old->name); free(old->value); free(old); }
	if (wlen(value)) { Prop *n = malloc(sizeof(Prop)); n->name = wdup(name); n->value = wdup(value); n->next = s->props; s->props = n; }
}

UINT MsiEnableLog(UINT mode, const WCHAR *file, UINT attributes)
{
	size_t n = 0;
	for (size_t i = 0; file && file[i] && n < sizeof(logPath) - 4; i++) {
		WCHAR c = file[i];
		if (c < 0x80) logPath[n++] = (char)c;
		else if (c < 0x800) { logPath[n++] = 0xC0 | (c >> 6); logPath[n++] = 0x80 | (c & 0x3F); }
		else { logPath[n++] = 0xE0 | (c >> 12); logPath[n++] = 0x80 | ((c >> 6) & 0x3F); logPath[n++] = 0x80 | (c & 0x3F); }
	}
	logPath[n] = 0;
	return ERROR_SUCCESS;
}

UINT MsiOpenPackageEx(const WCHAR *path, UINT options, int *handle)
{
	static const WCHAR original[] = { 'O','r','i','g','i','n','a','l','D','a','t','a','b','a','s','e',0 };
	int h = newHandle(1);
	if (!h) return ERROR_INVALID_HANDLE;
	setProp(&handles[h], original, path);
	*handle = h;
	return ERROR_SUCCESS;
}

UINT MsiGetProperty(int h, const WCHAR *name, WCHAR *buf, UINT *size)
{
	static const WCHAR empty[] = { 0 };
	Handle *s = get(h, 1);
	if (!s) return ERROR_INVALID_HANDLE;
	for (Prop *p = s->props; p; p = p->next)
		if (weq(p->name, name)) return copyOut(p->value, buf, size);
	return copyOut(empty, buf, size);
}

UINT MsiSetProperty(int h, const WCHAR *name, const WCHAR *value)
{
	Handle *s = get(h, 1);
	if (!s) return ERROR_INVALID_HANDLE;
	if (!wlen(name)) return ERROR_INVALID_PARAMETER;
	setProp(s, name, value);
	return ERROR_SUCCESS;
}

int MsiGetMode(int h, UINT mode) { return 0; }
uint16_t MsiGetLanguage(int h) { return get(h, 1) ? 1033 : 0; }
int MsiGetActiveDatabase(int h) { return 0; }
int MsiGetLastErrorRecord(void) { return 0; }

int MsiCreateRecord(UINT count)
{
	if (count > MSIERR_MAXFIELDS) return 0;
	int h = newHandle(2);
	if (!h) return 0;
	handles[h].count = count;
	handles[h].fields = calloc(count + 1, sizeof(WCHAR *));
	return h;
}

UINT MsiRecordGetFieldCount(int h) { Handle *r = get(h, 2); return r ? r->count : (UINT)-1; }

UINT MsiRecordSetString(int h, UINT field, const WCHAR *value)
{
	Handle *r = get(h, 2);
	if (!r) return ERROR_INVALID_HANDLE;
	if (field > r->count) return ERROR_INVALID_PARAMETER;
	free(r->fields[field]);
	r->fields[field] = wlen(value) ? wdup(value) : NULL;
	return ERROR_SUCCESS;
}

UINT MsiRecordSetInteger(int h, UINT field, int value)
{
	WCHAR buf[16];
	char digits[16];
	int n = snprintf(digits, sizeof(digits), "%d", value);
	for (int i = 0; i <= n; i++) buf[i] = (WCHAR)digits[i];
	return MsiRecordSetString(h, field, value == (int)0x80000000 ? NULL : buf);
}

UINT MsiRecordGetString(int h, UINT field, WCHAR *buf, UINT *size)
{
	static const WCHAR empty[] = { 0 };
	Handle *r = get(h, 2);
	if (!r) return ERROR_INVALID_HANDLE;
	return copyOut(field <= r->count && r->fields[field] ? r->fields[field] : empty, buf, size);
}

int MsiRecordGetInteger(int h, UINT field)
{
	Handle *r = get(h, 2);
	if (!r || field > r->count || !r->fields[field]) return (int)0x80000000;
	long v = 0; int sign = 1; const WCHAR *s = r->fields[field];
	if (*s == '-') { sign = -1; s++; }
	for (; *s; s++) { if (*s < '0' || *s > '9') return (int)0x80000000; v = v * 10 + (*s - '0'); }
	return (int)(sign * v);
}

int MsiRecordIsNull(int h, UINT field)
{
	Handle *r = get(h, 2);
	return !r || field > r->count || !r->fields[field];
}

UINT MsiRecordDataSize(int h, UINT field)
{
	Handle *r = get(h, 2);
	return r && field <= r->count ? (UINT)wlen(r->fields[field]) : 0;
}

UINT MsiRecordClearData(int h)
{
	Handle *r = get(h, 2);
	if (!r) return ERROR_INVALID_HANDLE;
	for (UINT i = 0; i <= r->count; i++) { free(r->fields[i]); r->fields[i] = NULL; }
	return ERROR_SUCCESS;
}

static void putUtf8(FILE *f, const WCHAR *s)
{
	for (; s && *s; s++) {
		UINT c = *s;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00); s++; }
		if (c < 0x80) fputc((int)c, f);
		else if (c < 0x800) { fputc(0xC0 | (c >> 6), f); fputc(0x80 | (c & 0x3F), f); }
		else if (c < 0x10000) { fputc(0xE0 | (c >> 12), f); fputc(0x80 | ((c >> 6) & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
		else { fputc(0xF0 | (c >> 18), f); fputc(0x80 | ((c >> 12) & 0x3F), f); fputc(0x80 | ((c >> 6) & 0x3F), f); fputc(0x80 | (c & 0x3F), f); }
	}
}

/* Writes the record as one log line: field 0 with [n] replaced by field n, or "n: field n" each. */
int MsiProcessMessage(int h, int type, int record)
{
	Handle *r = get(record, 2);
	if (!get(h, 1) || !r) return -1;
	if (!logPath[0]) return 0;
	FILE *f = fopen(logPath, "a");
	if (!f) return -1;
	const WCHAR *fmt = r->fields[0];
	if (fmt) {
		for (const WCHAR *p = fmt; *p; p++) {
			UINT n = 0; const WCHAR *q = p + 1;
			if (*p == '[' && *q >= '0' && *q <= '9') {
				while (*q >= '0' && *q <= '9') n = n * 10 + (*q++ - '0');
				if (*q == ']') { if (n <= r->count) putUtf8(f, r->fields[n]); p = q; continue; }
			}
			WCHAR one[2] = { *p, 0 };
			putUtf8(f, one);
		}
	} else {
		for (UINT i = 1; i <= r->count; i++) {
			fprintf(f, "%u: ", i);
			putUtf8(f, r->fields[i]);
			fputc(' ', f);
		}
	}
	fputc('\n', f);
	fclose(f);
	return 1; /* IDOK */
}

UINT MsiCloseHandle(int h)
{
	if (h <= 0 || h >= MAXHANDLES || !handles[h].kind) return h == 0 ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
	Handle *x = &handles[h];
	while (x->props) { Prop *p = x->props; x->props = p->next; free(p->name); free(p->value); free(p); }
	if (x->fields) { for (UINT i = 0; i <= x->count; i++) free(x->fields[i]); free(x->fields); }
	x->kind = 0;
	return ERROR_SUCCESS;
}
