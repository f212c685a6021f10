/*
 * Base for the install commands held inside a dependency: subclasses implement Run and set
 * RebootRequired after a restart exit code; the flag is excluded from both serializers.
 */
using System;
using System.Xml.Serialization;
using MailEssentials.Installer.Dependencies.Contracts;

namespace MailEssentials.Installer.Dependencies.Cfg.Model
{
	[Serializable]
	public abstract class ProductDependencyInstallCommand : IDependencyInstallCommand
    {
        [NonSerialized]
        private bool _rebootRequired;

        public abstract bool Run(ProductDependency pd);

        [XmlIgnore]
        public bool RebootRequired
        {
            get { return _rebootRequired; }
            protected set { _rebootRequired = value; }
        }
	}
}
