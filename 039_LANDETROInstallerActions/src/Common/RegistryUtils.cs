/*
 * Reads and writes values under HKEY_LOCAL_MACHINE through the 32-bit registry view, and checks
 * that a key path exists there. GetRegistryEntry also looks in the 64-bit view when the key is
 * missing from the 32-bit one. Each method first joins an optional sub key onto the key path with
 * a backslash, and reports problems through the supplied ILogger.
 */
using System;
using Microsoft.Win32;
using MailEssentials.Logger;

namespace Common
{
    internal class RegistryUtils
    {
        /// <summary>
        /// Writes one value with the given kind and returns true, or logs the exception and returns
        /// false. Example: rKey "Software\A" with rSubKey "B" writes under "Software\A\B".
        /// </summary>
        public static bool SetRegistryEntry(string rKey, string rSubKey, string rValueName, object rValue, RegistryValueKind rValueKind, ILogger logger)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {

                    // A null or empty sub key leaves rKey unchanged, so the caller can pass the
                    // full path in rKey alone.
                    if (!string.IsNullOrEmpty(rSubKey))
                    {
                        rKey = rKey + @"\" + rSubKey;
                    }

                    // CreateSubKey opens the key or creates it, along with any missing parent
                    // keys, so the path does not have to exist before the write.
                    using (RegistryKey skey = baseKey.CreateSubKey(rKey))
                    {
                        skey.SetValue(rValueName, rValue, rValueKind);
                    }
                }

                logger.Info(string.Format("Setting regkey: {0}[{1}]={2}.", rKey, rValueName, rValue));
                return true;
            }
            catch (Exception ex)
            {
                // rKey here already includes the appended sub key, so the message shows the full
                // path that failed.
                logger.Error("An error occurred while setting " + rKey + " to " + rValueName + " : " + ex.Message);

                return false;
            }
        }
        /// <summary>
        /// Returns the value as a string, or string.Empty when the key is in neither view or the
        /// value is absent, since Convert.ToString(null) gives an empty string. It returns null
        /// only when an exception is caught, so callers can tell "not found" (empty) apart from
        /// "failed" (null).
        /// </summary>
        public static string GetRegistryEntry(string rKey, string rSubKey, string rValueName, ILogger logger)
        {
            string result = string.Empty;

            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    if (!string.IsNullOrEmpty(rSubKey))
                    {
                        rKey = rKey + @"\" + rSubKey;
                    }

                    using (RegistryKey _realKey = baseKey.OpenSubKey(rKey))
                    {
                        if (_realKey == null)
                        {
                            logger.Info("Warning: Registry key on the 32 Bit Hive NOT found");
                            // The 64-bit view is tried with the same joined path only after the
                            // 32-bit lookup returns null.
                            using (RegistryKey baseKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                            {
                                using (RegistryKey _realKey64 = baseKey64.OpenSubKey(rKey))
                                {
                                    if (_realKey64 == null)
                                    {
                                        logger.Info(string.Format("Error: Registry key NOT found: {0}", rKey));
                                    }
                                    else
                                    {
                                        result = Convert.ToString(_realKey64.GetValue(rValueName));
                                    }
                                }
                            }
                        }
                        else
                        {
                            result = Convert.ToString(_realKey.GetValue(rValueName));
                        }
                    }

                    logger.Info(string.Format("Reading regkey: {0}[{1}]", rKey, rValueName, result));
                    return result;
                }
            }
            catch (Exception e)
            {
                logger.Error(string.Format("Error: Get Registry Entry failed: {0}", e.Message));
                return null;
            }
        }

        /// <summary>
        /// Returns false for a null or whitespace-only path, or for a path that does not open under
        /// the 32-bit view. The 64-bit view is not consulted here.
        /// </summary>
        public static bool isSubkeyOk(string useKey, ILogger logger)
        {
            bool ok = true;

            if (string.IsNullOrWhiteSpace(useKey))
            {
                logger.Error("Key is null or empty. Invalid key");
                ok = false;
            }
            else
            {
                using (RegistryKey bk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey ok_test = bk.OpenSubKey(useKey))
                    {
                        if (ok_test == null)
                        {
                            logger.Error("Could not obtain registry entry with " + useKey + ". Key is invalid.");
                            bk.Close();
                            ok = false;
                        }
                    }
                }
            }

            return ok;
        }
    }
}
