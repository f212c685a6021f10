/*
 * Holds one file's name, creation time as text, size, version info, attributes and access text.
 * Every property except Name can be set only within the assembly.
 */
using System.Diagnostics;
using System.IO;

namespace TroubleShooter.Core.Models
{
    public class FileInfoExtended
    {
        public string Name { get; set; }
        public string CreationTime { get; internal set; }
        public long Length { get; internal set; }
        public FileVersionInfo Version { get; internal set; }
        public FileAttributes Attributes { get; internal set; }
        public string AccessInfo { get; internal set; }
    }
}
