/* Stand-in for kernel32.dll's GetDiskFreeSpaceEx, which the disk-space notifier (074) calls for
   the drive of a quarantine folder: the free space of the file system that holds the path, from
   statvfs. Built into bin/libdiskspace.so; MEC.DiskSpaceNotify.dll.config maps kernel32.dll to it
   for that assembly only. */
#include <sys/statvfs.h>
#include <errno.h>

int GetDiskFreeSpaceEx(const char *path, unsigned long long *freeAvailable,
                       unsigned long long *total, unsigned long long *totalFree)
{
    struct statvfs st;
    if (path == 0 || statvfs(path, &st) != 0)
        return 0;
    if (freeAvailable) *freeAvailable = (unsigned long long)st.f_bavail * st.f_frsize;
    if (total) *total = (unsigned long long)st.f_blocks * st.f_frsize;
    if (totalFree) *totalFree = (unsigned long long)st.f_bfree * st.f_frsize;
    return 1;
}
