/*
 * Deletes every file in the folder except the one named file, ignoring any error, which stops the
 * loop and leaves the remaining files in place.
 */
using System;
using System.IO;

namespace MEC.Reporting.UI
{
    public static class Clean
    {
        public static void CleanFolder(string path, string fileToSkip)
        {
            try
            {
                DateTime currentTime = System.DateTime.Now;

                DirectoryInfo folder = new System.IO.DirectoryInfo(path);
                var fileToDelete = folder.EnumerateFiles();
                foreach (FileInfo info in fileToDelete)
                {
                    // The time is taken once before enumeration, so only files created before the
                    // call qualify; the name check is exact and case-sensitive.
                    if ((info.CreationTime < currentTime) && (info.Name != fileToSkip))
                    {
                        File.Delete(info.FullName);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
