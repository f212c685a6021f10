/*
 * Holds a directory name with a thread-safe bag of file details that several threads can add to.
 */
using System.Collections.Concurrent;

namespace TroubleShooter.Core.Models
{
    public class DirectoryInfoExtended
    {
        public string Name { get; set; }
        public ConcurrentBag<FileInfoExtended> Files { get; set; }
    }
}
