/*
 * Detector that checks one registry location, either that the key exists or that its named values
 * pass every configured check. Hive and Path are kept out of the XML themselves. They travel
 * instead as a single Path element of the form Hive::Path, which SerializablePath joins on save
 * and splits on load.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Win32;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Dependencies.Detectors
{
    public class RegistryDetector : ProductDependencyDetector
    {
        private static readonly ILoggerEx Log = LogManager.GetLogger("RegistryReq");

        /// <summary>
        /// Starts as an empty list, so Evaluate can iterate it even when the XML has no Values
        /// element.
        /// </summary>
        private List<RegistryValueCheck> _values = new List<RegistryValueCheck>();

        [XmlIgnore]
        public RegistryHive Hive { get; set; }
        
        [XmlAttribute]
        public RegistryView View { get; set; }
        
        [XmlIgnore]
        public string Path { get; set; }

        [XmlArray]
        public List<RegistryValueCheck> Values
        {
            get { return _values; }
            set { _values = value; }
        }

        [XmlAttribute]
        public RegistryInstallRequirementMode Mode { get; set; }

        [XmlElement("Path")]
        public string SerializablePath
        {
            // Example: Hive LocalMachine with Path SOFTWARE\Foo gives
            // "LocalMachine::SOFTWARE\Foo".
            get { return string.Format("{0}::{1}", Hive, Path); }

            set
            {
                // The ordinal search finds the first "::", and everything after it, including any
                // later "::", becomes Path.
                int idx = value.IndexOf("::", System.StringComparison.Ordinal);
                if (idx == -1)
                {
                    // Text without the separator aborts deserialization of the whole file.
                    throw new System.InvalidOperationException();
                }

                RegistryHive h;
                // Enum.TryParse is case-sensitive here and also accepts numeric text. If the hive
                // part does not parse, Hive and Path both keep their previous values.
                if (System.Enum.TryParse(value.Substring(0, idx),  out h))
                {
                    string p = value.Substring(idx + 2);
                    Path = p;
                    Hive = h;
                }
            }
        }

        public override bool Evaluate(IContainer container)
        {
            IRegistryServices registry = container.Resolve<IRegistryServices>();
            Log.Info("{0}\\{1} [{2}]", Hive, Path, View);
            
            switch (Mode)
            {
                case RegistryInstallRequirementMode.CheckValue:
                    // Each check reads the value named by its own Name, and the first failing
                    // check ends the evaluation.
                    foreach (RegistryValueCheck requirement in Values)
                    {
                        object value = registry.GetValue(Hive, Path, requirement.Name, View);
                        if (!requirement.VerifyValue(value))
                        {
                            return false;
                        }
                    }
                    // An empty Values list yields false, so CheckValue mode needs at least one
                    // check to report the dependency present.
                    return Values.Count > 0;

                case RegistryInstallRequirementMode.KeyPresent:
                    return registry.PathExists(Hive, Path, View);
            }
            
            // Any Mode other than the two handled cases counts as not present.
            return false;
        }
    }
}
