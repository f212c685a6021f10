/*
 * Builds the local domains section from deserialized data. Each entry that is an array of XML
 * nodes becomes one Domain, filled from the child elements it recognises.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Ninja.Core;

namespace NinjaImporter.NinjaSettings
{
    public class NinjaLocalDomainsProcessor : INinjaSettingsProcessor
    {
        public INinjaSettings ProcessDeserializedData( object deserializedData, NinjaConfiguration ninjaConfiguration ) {
            var list = new List<Domain>();
            // The data must be enumerable, or this cast throws InvalidCastException; entries of
            // any other shape are skipped below.
            var localDomains = (IEnumerable)deserializedData;
            foreach ( var entry in localDomains ) {
                if ( !(entry is XmlNode[]) )
                    continue;
                var d = (XmlNode[])entry;
                var domain = new Domain();
                foreach (XmlElement xml in d.OfType<XmlElement>() ) {
                    // Element names match case-insensitively, and unknown elements are ignored.
                    // Convert.ToBoolean accepts "true" or "false" in any case and throws
                    // FormatException otherwise, so <Enabled>True</Enabled> sets Enabled. Fields
                    // with no element keep their defaults.
                    switch ( xml.Name.ToLower() ) {
                        case "isalias":
                            domain.IsAlias = Convert.ToBoolean(xml.InnerText);
                            break;
                        case "isvalid":
                            domain.IsValid = Convert.ToBoolean(xml.InnerText);
                            break;
                        case "enabled":
                            domain.Enabled = Convert.ToBoolean(xml.InnerText);
                            break;
                        case "name":
                            domain.Name = xml.InnerText;
                            break;
                    }
                }
                list.Add(domain);
            }
            return new NinjaLocalDomains(list);
        }
    }
}
