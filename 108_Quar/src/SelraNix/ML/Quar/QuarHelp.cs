/*
 * Helpers of the quarantine action: the "pre-quarantine" setting (save a copy of quarantined mail
 * to a folder instead of the store, for listed recipients or for all), free disk space in MB, and
 * stream copying.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace SelraNix.ML.Quar
{
    public static class QuarHelp
    {
        /// <summary>
        /// Reads the save setting called <paramref name="name"/> from appSettings: &lt;name&gt; = 0 off,
        /// 1 listed recipients, 2 all recipients; &lt;name&gt;Dir = folder (default ProductPath\&lt;name&gt;);
        /// &lt;name&gt;Emails = the listed recipients, separated by ';' (kept lower case).
        /// </summary>
        public static void QuarSave(string name, ref int save, ref string dir, ref Dictionary<string, int> emails)
        {
            save = 0;
            int.TryParse(ConfigurationManager.AppSettings[name], out save);

            dir = ConfigurationManager.AppSettings[name + "Dir"];
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Config.GetProductPath(), name);

            emails = new Dictionary<string, int>();
            string list = ConfigurationManager.AppSettings[name + "Emails"];
            if (!string.IsNullOrEmpty(list))
            {
                foreach (string e in list.Split(';'))
                {
                    string address = e.Trim().ToLowerInvariant();
                    if (address.Length > 0 && !emails.ContainsKey(address))
                        emails.Add(address, emails.Count);
                }
            }
        }

        /// <summary>Free space in MB on the drive (or file-system root) <paramref name="drive"/>.</summary>
        public static int GetDiskFreeSpace(string drive)
        {
            DriveInfo di = new DriveInfo(drive);
            return (int)Math.Min(int.MaxValue, di.AvailableFreeSpace / (1024 * 1024));
        }

        public static void CopyStream(Stream from, Stream to)
        {
            byte[] buffer = new byte[64 * 1024];
            int read;
            while ((read = from.Read(buffer, 0, buffer.Length)) > 0)
                to.Write(buffer, 0, read);
        }
    }
}
