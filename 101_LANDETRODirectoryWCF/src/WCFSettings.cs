/*
 * XML-serializable settings that WCFClient<T>'s static constructor loads once per contract type:
 * the per-call timeout in minutes, the reconnect interval in seconds and a list of
 * contract-to-address entries. Read and Write round-trip the whole object through XmlSerializer,
 * and WCFServiceEndPoint stores each entry as two attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace LANDETRO.Directory.WCF
{
    [Serializable()]
    public class WCFClientSettings
    {
        public int OperationTimeoutMinutes {get; set;}
        public int CheckIfServiceAliveSeconds {get; set;}
        /// <summary>
        /// Serialized as a WCFServices element that holds one WCFServiceEndPoint element per entry.
        /// </summary>
        [XmlArray]
        public List<WCFServiceEndPoint> WCFServices {get; set;}

        public WCFClientSettings()
        {
            WCFServices = new List<WCFServiceEndPoint>();
        }

        /// <summary>
        /// Any open or parse failure comes out as a plain Exception, without the original as its
        /// inner exception. Numeric elements missing from the file deserialize as 0.
        /// </summary>
        public static WCFClientSettings Read(string filePath)
        {
            XmlSerializer xs = new XmlSerializer(typeof(WCFClientSettings));
            WCFClientSettings settings;
            try
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    settings = (WCFClientSettings)xs.Deserialize(sr);
                }
            }
            catch (Exception)
            {
                throw new Exception();
            } 
            return settings;
        }

        public static void Write(WCFClientSettings settings, string filePath)
        {
            // A null settings object writes nothing; otherwise the file is created or overwritten.
            if (settings != null)
            {
                XmlSerializer sw = new XmlSerializer(typeof(WCFClientSettings));
                using (StreamWriter fs = new StreamWriter(filePath))
                {
                    sw.Serialize(fs, settings);
                }         
            }   
        }
    }

    /// <summary>
    /// Since service implements two contracts, Interface becomes XML element as long
    /// traditional way of generics is not used. Thus static generic type needed here
    /// </summary>
    [Serializable()]
    public class WCFServiceEndPoint
    {
        [XmlAttribute]
        public string ContractName { get; set; }

        [XmlAttribute]
        public string EndPoint { get; set; }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public WCFServiceEndPoint()
        {
        }

        public WCFServiceEndPoint(string contractName, string endPoint)
        {
            ContractName = contractName;
            EndPoint = endPoint;
        }
    }
}
