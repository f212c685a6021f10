/*
 * Root of the dependencies XML document: each dependency element becomes one ProductDependency,
 * and the list starts empty, so a file without any yields no entries.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MailEssentials.Installer.Dependencies.Cfg.Model
{
    [XmlRoot("productdependencies")]
    public class ProductDependencyFile
    {
        private List<ProductDependency> _dependencies = new List<ProductDependency>();

        [XmlElement("dependency")]
        public List<ProductDependency> Dependencies
        {
            get { return _dependencies; }
            set { _dependencies = value; }
        }
    }
}
