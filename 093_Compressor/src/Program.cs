/*
 * Zips the directory named by the first argument into the archive path given by the second, using
 * the level from the CompressionLevel app setting.
 */
using System;
using System.Configuration;
using System.IO.Compression;

namespace Compressor
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                throw new InvalidOperationException("This application requires source directory path and target zip file.");
            }

            // A missing setting yields null, which fails to parse and so reaches the exception
            // below.
            if (Enum.TryParse(ConfigurationManager.AppSettings["CompressionLevel"], out CompressionLevel level))
            {
                // Passing false stores the directory's contents at the archive root, without the
                // directory itself as a top-level folder.
                ZipFile.CreateFromDirectory(args[0], args[1], level, false);
            }
            else
            {
                throw new InvalidOperationException($"Compression Level {ConfigurationManager.AppSettings["CompressionLevel"]} not supported.");
            }
        }
    }
}
