/*
 * Parses an exported settings XML stream and turns the serialized object inside it into an
 * INinjaSettings instance. Load fills a private XmlDocument with external resolution switched off
 * and rejects a document that has no root. IsSupported then checks without throwing, and
 * GetConfiguration builds the result. Both read the root name, refuse ignore-listed roots, and
 * take the type attribute of the root's xmlSerializerSection child. They look that type up first
 * in the executing assembly and then through Type.GetType. GetConfiguration replaces the document
 * with the section's inner XML, so later calls on the same loader no longer see the original file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace NinjaImporter.NinjaSettings
{
    public class NinjaSettingsLoader
    {
        /// <summary>
        /// Keyed by the original root element name; on a match, the deserialized object goes to
        /// that converter instead of being cast.
        /// </summary>
        private readonly Dictionary<string, INinjaSettingsProcessor> _settingsProcessors = new Dictionary<string, INinjaSettingsProcessor>() {{"DomainsManagerSettings", new NinjaLocalDomainsProcessor()}, {"CharsetManagerSettings", new CharsetManagerSettingsProcessor()}};
        /// <summary>
        /// Roots listed here make IsSupported return false and GetConfiguration throw, before any
        /// type lookup.
        /// </summary>
        private readonly List<string> _settingsIgnoreList = new List<string>() { "AuthentiumAVEngineSettings", "SmartFileDetector" };
        private readonly XmlDocument _doc = new XmlDocument() { XmlResolver = null };
        private NinjaSettingsLoader()
        {
        }

        public bool IsSupported()
        {
            var rootNode = _doc.DocumentElement.Name;
            if (_settingsIgnoreList.Contains(rootNode))
                return false;

            // Sanity check if the serializer is supported
            var xmlSerializerSection = (XmlElement)_doc.SelectSingleNode("*/xmlSerializerSection");
            if (xmlSerializerSection == null)
                return false;

            var type = xmlSerializerSection.GetAttribute("type");
            // Keeps the text before the first comma, so "A.B.Settings, SomeAssembly" becomes
            // "A.B.Settings"; an attribute without a comma is reported as unsupported.
            var commaIndex = type.IndexOf(',');
            if (commaIndex < 0)
                return false;
            type = type.Remove(commaIndex);
            
            Type t = Assembly.GetExecutingAssembly().GetType(type);
            if(t == null)
                t = Type.GetType(type);

            if (t == null)
                return false;

            return true;
        }

        public INinjaSettings GetConfiguration(NinjaConfiguration ninjaConfiguration)
        {
            var rootNode = _doc.DocumentElement.Name;
            if (_settingsIgnoreList.Contains(rootNode))
                throw new Exception("Unsupported ninja configuration");

            var xmlSerializerSection = (XmlElement) _doc.SelectSingleNode("*/xmlSerializerSection");
            if(xmlSerializerSection == null)
                throw new Exception("Could not retrieve xmlserializersection");

            var type = xmlSerializerSection.GetAttribute("type");
            type = type.Remove(type.IndexOf(','));

            // Trying to create an instance of the settings class
            Type t = Assembly.GetExecutingAssembly().GetType(type);
            if(t == null)
                t = Type.GetType(type);
            
            if(t == null)
                throw new Exception(string.Format("Unknown settings type [{0}]", type));

            // Deserialize
            var contentNode = new MemoryStream();
            // rootNode was read before this reload, so the processor lookup below still uses the
            // original root even though the document now holds only the section's content.
            _doc.LoadXml(xmlSerializerSection.InnerXml);
            _doc.Save(contentNode);
            // Rewinds so the serializer reads the saved XML from the start.
            contentNode.Position = 0;

            var serializer = new XmlSerializer(t);
            var configuration = serializer.Deserialize(contentNode);

            // Pass to specific processor
            if (_settingsProcessors.ContainsKey(rootNode))
            {
                var processor = _settingsProcessors[rootNode];
                return processor.ProcessDeserializedData(configuration, ninjaConfiguration);
            }
            return (INinjaSettings)configuration;
        }

        public static NinjaSettingsLoader Load(Stream stream)
        {
            var loader = new NinjaSettingsLoader();
            loader._doc.Load(stream);
            if (loader._doc.DocumentElement == null)
                throw new Exception("Could not load document root");

            return loader;
        }
    }
}
