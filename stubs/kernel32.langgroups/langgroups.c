/* Stand-in for kernel32.dll's EnumSystemLanguageGroups, which the language tab of the header checking page (109,
   HeaderCheckingLanguage.ascx.cs) calls to list the system's language groups. Calls the callback for each of the
   17 language groups a Windows system has (id, the id as the hex string the API gives, the group's name), all of
   them installed here (the system's text is Unicode), until the callback returns 0. Built into bin/liblanggroups.so;
   SelraNix.Configuration.dll.config maps kernel32.dll to it for that assembly only. */
#include <stdio.h>
#include <stdint.h>

#define LGRPID_INSTALLED 1
#define LGRPID_SUPPORTED 2

typedef int (*LanguageGroupProc)(unsigned int group, const char *id, const char *name, unsigned int flags, intptr_t param);

static const char *names[] = {
    "Western Europe and United States", "Central Europe", "Baltic", "Greek", "Cyrillic", "Turkic", "Japanese",
    "Korean", "Traditional Chinese", "Simplified Chinese", "Thai", "Hebrew", "Arabic", "Vietnamese", "Indic",
    "Georgian", "Armenian"
};

int EnumSystemLanguageGroups(LanguageGroupProc proc, unsigned int flags, intptr_t param)
{
    char id[8];
    unsigned int i;
    if (proc == 0 || (flags != LGRPID_INSTALLED && flags != LGRPID_SUPPORTED))
        return 0;
    for (i = 0; i < sizeof names / sizeof names[0]; i++)
    {
        snprintf(id, sizeof id, "%x", i + 1);
        if (!proc(i + 1, id, names[i], LGRPID_INSTALLED, param))
            break;
    }
    return 1;
}
