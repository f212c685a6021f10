using Microsoft.Win32;
using System;

namespace LANDETRO.MailEssentials.RestApi.Helpers
{
    public class RegistryHelper
    {
        /// <summary>
        /// Reads a DWORD value from the registry
        /// </summary>
        public static bool TryGetValue(RegistryHive hive, string keyPath, string valueName, out uint value, RegistryView view = RegistryView.Default)
        {
            value = 0;
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey key = baseKey.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        object regValue = key.GetValue(valueName);
                        if (regValue != null)
                        {
                            value = regValue is int ? unchecked((uint)(int)regValue) : Convert.ToUInt32(regValue);
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Reads an integer value from the registry as int
        /// </summary>
        public static bool TryGetValue(RegistryHive hive, string keyPath, string valueName, out int value, RegistryView view = RegistryView.Default)
        {
            value = 0;
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey key = baseKey.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        object regValue = key.GetValue(valueName);
                        if (regValue != null)
                        {
                            value = Convert.ToInt32(regValue);
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Sets a DWORD value in the registry
        /// </summary>
        public static void SetValue(RegistryHive hive, string keyPath, string valueName, uint value, RegistryView view = RegistryView.Default)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey key = baseKey.CreateSubKey(keyPath))
                {
                    if (key != null)
                    {
                        key.SetValue(valueName, unchecked((int)value), RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets an integer value in the registry as DWORD
        /// </summary>
        public static void SetValue(RegistryHive hive, string keyPath, string valueName, int value, RegistryView view = RegistryView.Default)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (RegistryKey key = baseKey.CreateSubKey(keyPath))
                {
                    if (key != null)
                    {
                        key.SetValue(valueName, value, RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads a DWORD value from the registry using 32-bit registry view
        /// </summary>
        public static bool TryGetValue32(RegistryHive hive, string keyPath, string valueName, out uint value)
        {
            return TryGetValue(hive, keyPath, valueName, out value, RegistryView.Registry32);
        }

        /// <summary>
        /// Reads an integer value from the registry using 32-bit registry view
        /// </summary>
        public static bool TryGetValue32(RegistryHive hive, string keyPath, string valueName, out int value)
        {
            return TryGetValue(hive, keyPath, valueName, out value, RegistryView.Registry32);
        }

        /// <summary>
        /// Sets a DWORD value in the registry using 32-bit registry view
        /// </summary>
        public static void SetValue32(RegistryHive hive, string keyPath, string valueName, uint value)
        {
            SetValue(hive, keyPath, valueName, value, RegistryView.Registry32);
        }

        /// <summary>
        /// Reads a DWORD value from the registry using 64-bit registry view
        /// </summary>
        public static bool TryGetValue64(RegistryHive hive, string keyPath, string valueName, out uint value)
        {
            return TryGetValue(hive, keyPath, valueName, out value, RegistryView.Registry64);
        }

        /// <summary>
        /// Reads an integer value from the registry using 64-bit registry view
        /// </summary>
        public static bool TryGetValue64(RegistryHive hive, string keyPath, string valueName, out int value)
        {
            return TryGetValue(hive, keyPath, valueName, out value, RegistryView.Registry64);
        }

        /// <summary>
        /// Sets a DWORD value in the registry using 64-bit registry view
        /// </summary>
        public static void SetValue64(RegistryHive hive, string keyPath, string valueName, uint value)
        {
            SetValue(hive, keyPath, valueName, value, RegistryView.Registry64);
        }
    }
}
