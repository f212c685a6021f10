/*
 * Answers component queries from a snapshot taken by Initialize. Initialize runs servermanagercmd
 * -query into a temporary XML file and maps each role, role service and feature Id to its
 * Installed attribute. Initialize must run first; until then, and when the command fails or the
 * file has no root, every query returns false. The file is loaded through XmlDocument and copied
 * into an XDocument for LINQ queries, and no locking is done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Collections;
using MailEssentials.Utilities.Composition;

namespace MailEssentials.Installer.Common
{
    public class ServerManagerComponentFinder : IOsComponentFinder, IInitializable
    {
        private static readonly ILoggerEx Log = LogManager.GetLogger("SrvMgrComponentFinder");
        private static readonly XNamespace ServerManagerNs = "http://schemas.microsoft.com/sdm/Windows/ServerManager/Configuration/2007/1";
        private Dictionary<string, bool> _mapping = new Dictionary<string, bool>();

        public bool IsInstalled(string componentId)
        {
            if (!_mapping.ContainsKey(componentId))
            {
                return false;
            }
            return _mapping[componentId];
        }

        public bool IsAvailable(string componentId)
        {
            return _mapping.ContainsKey(componentId);
        }

        public void Initialize()
        {
            Log.Info("ServerManagerComponentFinder::Initialize() >> ");
            var xmlfile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "srvmgr_query.xml");
            using (var process = new Process
            {
                StartInfo = new ProcessStartInfo("servermanagercmd.exe")
                {
                    Arguments = $"-query \"{xmlfile}\"",
                    UseShellExecute = false,
                    CreateNoWindow = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            })
            {
                Log.Info("Starting servermanagercmd: {0}", process.StartInfo.Arguments);
                // Deleting earlier output first makes the File.Exists test below reflect this run
                // only. File.Delete does not throw when the file is missing.
                File.Delete(xmlfile);
                process.Start();
                process.WaitForExit();
                var exitCode = process.ExitCode;
                if (exitCode != 0 || !File.Exists(xmlfile))
                {
                    Log.Error("ServerManagerCmd failed to query system for installed components -> {0}", exitCode);
                    Log.Info("ServerManagerComponentFinder::Initialize() << ");
                    return;
                }
            }
            var xmldoc = new XDocument();
            using (var fileStream = File.OpenRead(xmlfile))
            {
                using (var xmlWriter = xmldoc.CreateWriter())
                {
                    var xmlDocument = new XmlDocument();
                    // With no resolver, external entities or DTDs referenced by the file are not
                    // fetched during loading.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(fileStream);
                    xmlDocument.Save(xmlWriter);
                }
            }
            if (xmldoc.Root == null)
            {
                Log.Error("ServerManagerComponentFinder - Could not query state of optional components in OS");
                Log.Info("ServerManagerComponentFinder::Initialize() << ");
                return;
            }
            var list = new List<XElement>();
            ProcessChildren(xmldoc.Root.Elements(ServerManagerNs + "Role"), list, "RoleService");
            ProcessChildren(xmldoc.Root.Elements(ServerManagerNs + "Feature"), list, "Feature");
            // The bool cast throws if an element lacks Installed. ToDictionary throws if the same
            // Id appears twice, for example as both a role service and a feature. Either exception
            // leaves Initialize without filling the map.
            var kvpairs = list
                          .Select(e => new Tuple<bool, string>((bool) e.Attribute("Installed"), (string) e.Attribute("Id")));
            _mapping.AddRange(kvpairs.ToDictionary(x => x.Item2, x => x.Item1));
            Log.Info("ServerManagerComponentFinder::Initialize() << ");
        }

        /// <summary>
        /// Walks depth-first, adding each element that has a non-empty Id before its children, and
        /// descends only into children named nodename. Elements without an Id are still searched.
        /// </summary>
        private static void ProcessChildren(IEnumerable<XElement> elements, IList<XElement> finalList, string nodename)
        {
            foreach (var element in elements)
            {
                if (!string.IsNullOrEmpty((string) element.Attribute("Id")))
                {
                    finalList.Add(element);
                }
                ProcessChildren(element.Elements(ServerManagerNs + nodename), finalList, nodename);
            }
        }
    }
}
