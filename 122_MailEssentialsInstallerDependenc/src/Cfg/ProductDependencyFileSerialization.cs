/*
 * Builds one XmlSerializer in a static constructor, the first time the class is used, and both the
 * reader and the writer share it. It reflects over this assembly for public, non-abstract classes
 * that implement any of the detector, condition, install-command or registry-check interfaces. It
 * passes them as extra types so derived objects inside polymorphic lists can round-trip, and it
 * gives many of them a shorter XML type name. If this constructor throws, every later use of the
 * class fails with TypeInitializationException.
 */
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using MailEssentials.Installer.Dependencies.Cfg.Model;
using MailEssentials.Installer.Dependencies.Contracts;

namespace MailEssentials.Installer.Dependencies.Cfg
{
    internal static class ProductDependencyFileSerialization
    {
        internal static readonly XmlSerializer Serializer;

        static ProductDependencyFileSerialization()
        {
            var aor = new XmlAttributeOverrides();

            // GetInterfaces includes inherited interfaces, so subclasses of abstract bases such as
            // ProductDependencyDetector or RegistryValueCheck are picked up; the abstract bases
            // themselves are filtered out.
            var types = Assembly.GetExecutingAssembly().GetTypes()
                                .Where(
                                    t =>
                                    !(t.IsAbstract || t.IsClass == false || t.IsNotPublic)
                                    && (t.GetInterfaces().Contains(typeof(IDependencyDetector))
                                        || t.GetInterfaces().Contains(typeof(IDependencyDetectionCondition))
                                        || t.GetInterfaces().Contains(typeof(IDependencyInstallCommand))
                                        || t.GetInterfaces().Contains(typeof(IRegistryValueCheck)))).ToList();

            types.ForEach(t =>
            {
                var attribs = new XmlAttributes();
                // Suffixes are stripped in sequence from the already shortened name.
                // RegistryDetector becomes "Registry" and OsVersionCondition becomes "OsVersion",
                // while RegistryValueRequirement matches none and keeps its class name with an
                // empty override.
                string serializedName = t.Name;

                if (serializedName.EndsWith("Detector"))
                {
                    serializedName = serializedName.Remove(serializedName.Length - "Detector".Length);
                    attribs.XmlType = new XmlTypeAttribute(serializedName);
                }

                if (serializedName.EndsWith("Condition"))
                {
                    serializedName = serializedName.Remove(serializedName.Length - "Condition".Length);
                    attribs.XmlType = new XmlTypeAttribute(serializedName);
                }

                // The remaining prefix of an install command is also lowercased, so a class named
                // FooBasedDependencyInstallCommand serializes as "foo".
                if (serializedName.EndsWith("BasedDependencyInstallCommand"))
                {
                    serializedName = serializedName.Remove(serializedName.Length - "BasedDependencyInstallCommand".Length)
                                                   .ToLower();
                    attribs.XmlType = new XmlTypeAttribute(serializedName);
                }

                aor.Add(t, attribs);
            });

            // Renaming any scanned class changes the type name that existing XML files must use to
            // load.
            Serializer = new XmlSerializer(typeof(ProductDependencyFile), aor, types.ToArray(), null, null);
        }
    }
}
