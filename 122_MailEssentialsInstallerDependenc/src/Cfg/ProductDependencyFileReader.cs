/*
 * Turns a dependency XML file or stream into a ProductDependencyFile object, using the single
 * serializer that ProductDependencyFileSerialization builds and the writer also uses.
 */
using System.IO;
using System.Xml;
using MailEssentials.Installer.Dependencies.Cfg.Model;

namespace MailEssentials.Installer.Dependencies.Cfg
{
    public class ProductDependencyFileReader
    {
        public ProductDependencyFile Load(string file)
        {
            // A relative path is resolved against the current working directory, and the file
            // stream is disposed once deserialization returns or throws.
            using (FileStream fs = File.OpenRead(file))
            {
                return Load(fs);
            }
        }

        public ProductDependencyFile Load(Stream stream)
        {
            // A document that contains a DTD makes the reader throw XmlException instead of
            // expanding it, and with no resolver no external resources are fetched.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // These settings leave CloseInput false, so disposing the reader does not close the
            // caller's stream; the caller still owns it.
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                return (ProductDependencyFile) ProductDependencyFileSerialization.Serializer.Deserialize(reader);
            }
        }
    }
}
