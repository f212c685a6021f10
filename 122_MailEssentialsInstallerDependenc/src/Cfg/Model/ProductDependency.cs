/*
 * Describes one product dependency as read from XML: an id attribute, an optional install command,
 * a detection element and an optional more-information link. The link is kept as a Uri but goes to
 * and from XML through the SerializableMoreInfoLink string. IsInstallable and HasMoreInfo are
 * worked out from the other values and are not serialized.
 */
using System;
using System.Xml.Serialization;

namespace MailEssentials.Installer.Dependencies.Cfg.Model
{
    [Serializable]
    [XmlRoot("depenendency")]
    public class ProductDependency
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlElement("installcommand")]
        public ProductDependencyInstallCommand InstallCommand { get; set; }
        [XmlElement("detection")]
        public ProductDependencyDetector Detection { get; set; }

        [XmlIgnore]
        public Uri MoreInformationLink { get; set; }

        [XmlElement("MoreInfo", IsNullable = true)]
        public string SerializableMoreInfoLink
        {
            get
            {
                if (MoreInformationLink != null)
                {
                    return MoreInformationLink.ToString();
                }
                return null;
            }
            set
            {
                // Null clears the link. A text that is not an absolute URI makes the Uri
                // constructor throw, so deserialization of the file fails.
                MoreInformationLink = (value != null) ? new Uri(value) : null;
            }
        }

        [XmlIgnore]
        public bool IsInstallable => InstallCommand != null;

	    [XmlIgnore]
	    public bool HasMoreInfo => MoreInformationLink != null;
    }
}
