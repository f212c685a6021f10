/*
 * Where the quarantine store keeps its database: appSettings QuarantinePath, else
 * ProductPath\Quarantine.
 */
using System;
using System.Configuration;
using System.IO;

namespace SelraNix.ML.Quar
{
    public static class Config
    {
        internal static string GetProductPath()
        {
            string productPath = ConfigurationManager.AppSettings["ProductPath"];
            return string.IsNullOrEmpty(productPath) ? AppDomain.CurrentDomain.BaseDirectory : productPath;
        }

        internal static string GetQuarantinePath()
        {
            string path = ConfigurationManager.AppSettings["QuarantinePath"];
            return string.IsNullOrEmpty(path) ? Path.Combine(GetProductPath(), "Quarantine") : path;
        }

        /// <summary>Root of the drive (file system) that holds the quarantine database.</summary>
        public static string GetDBDrive()
        {
            return Path.GetPathRoot(Path.GetFullPath(GetQuarantinePath()));
        }
    }
}
