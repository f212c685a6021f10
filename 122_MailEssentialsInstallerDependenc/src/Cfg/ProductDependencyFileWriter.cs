/*
 * Writes a ProductDependencyFile back to XML through the same shared serializer the reader uses,
 * so saved files carry the same shortened type names and load again unchanged.
 */
using System.IO;
using MailEssentials.Installer.Dependencies.Cfg.Model;

namespace MailEssentials.Installer.Dependencies.Cfg
{
    public class ProductDependencyFileWriter
    {
        public void Save(string file, ProductDependencyFile metadata)
        {
            // File.Create overwrites an existing file of that name, and the stream is disposed
            // after writing.
            using (FileStream fs = File.Create(file))
            {
                Save(fs, metadata);
            }
        }

        public void Save(Stream stream, ProductDependencyFile metadata)
        {
            // The stream is left open; the caller disposes it.
            ProductDependencyFileSerialization.Serializer.Serialize(stream, metadata);
        }

        public void Save(TextWriter writer, ProductDependencyFile metadata)
        {
            // Output encoding follows the writer, not the serializer.
            ProductDependencyFileSerialization.Serializer.Serialize(writer, metadata);
        }
    }
}
