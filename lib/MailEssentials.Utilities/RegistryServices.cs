using Microsoft.Win32;

namespace MailEssentials.Utilities
{
    /// <summary>Registry reads behind an interface (callers take another implementation in their tests).</summary>
    public interface IRegistryServices
    {
        /// <summary>The value under hive\path in the given view; null when the key or the value is missing.</summary>
        object GetValue(RegistryHive hive, string path, string name, RegistryView view);
    }

    public class RegistryServices : IRegistryServices
    {
        public object GetValue(RegistryHive hive, string path, string name, RegistryView view)
        {
            using (RegistryKey root = RegistryKey.OpenBaseKey(hive, view))
            using (RegistryKey key = root.OpenSubKey(path))
            {
                return key == null ? null : key.GetValue(name);
            }
        }
    }
}
