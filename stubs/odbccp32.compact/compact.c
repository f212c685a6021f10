/* Stand-in for the two Windows libraries whose calls the reports migration (033) makes to compact its copy of an
   Access file: kernel32.dll's GetShortPathName gives the path back as it is (Linux has no short names), and
   ODBCCP32.dll's SQLConfigDataSource with "COMPACT_DB=<src> <dst>" compacts the file for real; under the Jet
   stand-in that file is a SQLite database, so it is VACUUMed (VACUUM INTO <dst> when the two differ) through
   libsqlite3.so.0, the library Mono.Data.Sqlite loads. A failure returns FALSE and leaves its error for
   SQLInstallerError. Strings are UTF-16, as the code marshals them (CharSet.Unicode). Built into
   bin/libodbccompact.so; ReportsMigration.exe.config maps kernel32.dll and ODBCCP32.dll to it for that assembly only. */
#include <dlfcn.h>
#include <stddef.h>

typedef unsigned short wchar16;

static int lastError;            /* installer error code of the last failure, 0 when none */
static wchar16 lastMessage[512];

static size_t len16(const wchar16 *s) { size_t n = 0; while (s[n]) n++; return n; }

static int same16(const wchar16 *a, const wchar16 *b, size_t n)
{
    for (size_t i = 0; i < n; i++) if (a[i] != b[i]) return 0;
    return 1;
}

static void copy16(wchar16 *dst, const wchar16 *src, size_t n, size_t max)
{
    if (n >= max) n = max - 1;
    for (size_t i = 0; i < n; i++) dst[i] = src[i];
    dst[n] = 0;
}

static int fail(int code, const wchar16 *message)
{
    lastError = code;
    copy16(lastMessage, message, len16(message), sizeof lastMessage / sizeof *lastMessage);
    return 0;
}

static int failAscii(int code, const char *message)
{
    wchar16 m[128];
    size_t n = 0;
    for (; message[n] && n < 127; n++) m[n] = (unsigned char)message[n];
    m[n] = 0;
    return fail(code, m);
}

int GetShortPathName(const wchar16 *path, wchar16 *shortPath, int shortPathLength)
{
    size_t n = len16(path);
    if (shortPath == 0 || (size_t)shortPathLength <= n)
        return (int)n + 1;
    copy16(shortPath, path, n, (size_t)shortPathLength);
    return (int)n;
}

int SQLConfigDataSource(void *parent, int request, const wchar16 *driver, const wchar16 *attributes)
{
    static const char key[] = "COMPACT_DB=";
    wchar16 src[4096], dst[4096];
    const wchar16 *paths = attributes;
    size_t n, cut, i;
    (void)parent; (void)request; (void)driver;

    lastError = 0;
    for (i = 0; key[i]; i++)
        if (paths[i] != (wchar16)key[i])
            return failAscii(8, "only COMPACT_DB is supported"); /* ODBC_ERROR_INVALID_KEYWORD_VALUE */
    paths += i;
    n = len16(paths);
    /* "<src> <dst>": the same path twice is split in its middle, else at the first space */
    cut = n / 2;
    if (n % 2 == 0 || paths[cut] != ' ' || !same16(paths, paths + cut + 1, cut))
        for (cut = 0; cut < n && paths[cut] != ' '; cut++) ;
    if (cut == 0 || cut >= n - 1 || cut >= 4096 || n - cut - 1 >= 4096)
        return failAscii(12, "COMPACT_DB needs a source and a destination path"); /* ODBC_ERROR_INVALID_PATH */
    copy16(src, paths, cut, 4096);
    copy16(dst, paths + cut + 1, n - cut - 1, 4096);

    void *lib = dlopen("libsqlite3.so.0", RTLD_NOW);
    if (lib == 0)
        return failAscii(13, "libsqlite3.so.0 cannot be loaded"); /* ODBC_ERROR_LOAD_LIB_FAILED */
    int (*open16)(const void *, void **) = dlsym(lib, "sqlite3_open16");
    int (*prepare16)(void *, const void *, int, void **, const void **) = dlsym(lib, "sqlite3_prepare16_v2");
    int (*bind16)(void *, int, const void *, int, void (*)(void *)) = dlsym(lib, "sqlite3_bind_text16");
    int (*step)(void *) = dlsym(lib, "sqlite3_step");
    int (*finalize)(void *) = dlsym(lib, "sqlite3_finalize");
    const void *(*errmsg16)(void *) = dlsym(lib, "sqlite3_errmsg16");
    int (*close)(void *) = dlsym(lib, "sqlite3_close");

    int same = len16(src) == len16(dst) && same16(src, dst, len16(src));
    static const wchar16 vacuum[] = { 'V','A','C','U','U','M',0 }, vacuumInto[] = { 'V','A','C','U','U','M',' ','I','N','T','O',' ','?',0 };
    void *db = 0, *stmt = 0;
    int ok = open16(src, &db) == 0 && prepare16(db, same ? vacuum : vacuumInto, -1, &stmt, 0) == 0
             && (same || bind16(stmt, 1, dst, -1, (void (*)(void *))-1) == 0) && step(stmt) == 101; /* SQLITE_DONE */
    if (!ok)
        fail(11, (const wchar16 *)errmsg16(db)); /* ODBC_ERROR_REQUEST_FAILED */
    finalize(stmt);
    close(db);
    dlclose(lib);
    return ok;
}

int SQLInstallerError(int iError, int *pfErrorCode, wchar16 *lpszErrorMsg, int cbErrorMsgMax, int *pcbErrorMsg)
{
    if (iError != 1 || lastError == 0)
        return 100; /* SQL_NO_DATA */
    size_t n = len16(lastMessage);
    if (pfErrorCode) *pfErrorCode = lastError;
    if (lpszErrorMsg && cbErrorMsgMax > 0) copy16(lpszErrorMsg, lastMessage, n, (size_t)cbErrorMsgMax);
    if (pcbErrorMsg) *pcbErrorMsg = (int)n;
    return 0; /* SQL_SUCCESS */
}
