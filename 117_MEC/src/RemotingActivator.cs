/*
 * Resolves a requested type to a remoting object by checking the process's registered well-known
 * client types first and then its well-known service types. GetObject stores the requested type in
 * a field, fills two lookup tables on first use, and then asks the two lookup helpers in turn. The
 * helpers read that field. The Try variants wrap GetObject and turn any exception into a false
 * result.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Tcp;

namespace MEC {
    
    public class RemotingActivator {
        /// <summary>
        /// Set only after both tables are fully built, so a build that throws is attempted again on
        /// the next call. Entries registered after a successful build are never seen.
        /// </summary>
        bool isInit;
        /// <summary>
        /// Holds the type of the current request, which the lookup helpers read instead of taking a
        /// parameter.
        /// </summary>
        Type type;
        /// <summary>
        /// Each table is keyed by the entry's Type, or by its TypeName string when ObjectType is
        /// null.
        /// </summary>
        IDictionary wellKnownTypes;
        IDictionary wellKnownServices;


        public object GetObject(Type type) {
            this.type = type;
            if (!isInit)
                InitTypeCache();
            
            // Client-type registrations take priority over service registrations for the same
            // type.
            object obj = GetObjWellKnownType();
            if (obj != null)
                return obj;
            
            obj = GetObjWellKnownService();
            if (obj != null)
                return obj;
            
            // Reached only when neither table has an entry or no IPC or TCP channel yields a URL.
            throw new RemotingException(string.Format("RemotingActivator: Required Type {0} not found in WellKnownTypes or ActivatedServiceTypse.", type.ToString()));
        }


        public bool TryGetObject(Type type, out object instance) {
            try {
                instance = GetObject(type);
                return true;
            } catch {
                instance = null;
                return false;
            }
        }

        public T GetObject<T>() {
            return (T)GetObject(typeof(T));
        }

        public bool TryGetObject<T>(out T instance) {
            try {
                // An invalid cast to T is caught here as well and reported as false.
                instance = (T)GetObject(typeof(T));
                return true;
            } catch {
                instance = default(T);
                return false;
            }
        }

        object GetObjWellKnownType() {
            // The Hashtable indexer returns null for a missing key, so an unregistered type gives
            // null rather than an exception.
            var wellKnownType = (WellKnownClientTypeEntry)wellKnownTypes[type];
            if(wellKnownType != null) {
                return Activator.GetObject(wellKnownType.ObjectType, wellKnownType.ObjectUrl);
            }
            return null;
        }

        object GetObjWellKnownService() {
            WellKnownServiceTypeEntry wellKnownService = (WellKnownServiceTypeEntry)wellKnownServices[type];
            List<string> availableChannels = new List<string>();
            if (wellKnownService != null) {
                foreach(var channel in ChannelServices.RegisteredChannels) {
                    if(channel is IpcChannel) {
                        string[] urlsIpc = ((IpcChannel)channel).GetUrlsForUri("");
                        foreach (string url in urlsIpc) {
                            var uriBilderIpc = new UriBuilder(url);
                            uriBilderIpc.Path = RemotingConfiguration.ApplicationName + Path.AltDirectorySeparatorChar + wellKnownService.ObjectUri;
                            availableChannels.Add(uriBilderIpc.ToString());
                        }
                    }

                    if(channel is TcpChannel) {
                        string[] urlsTcp = ((TcpChannel)channel).GetUrlsForUri("");
                        foreach (string url in urlsTcp) {
                            var uribilderTcp = new UriBuilder(url);
                            uribilderTcp.Path = RemotingConfiguration.ApplicationName + Path.AltDirectorySeparatorChar + wellKnownService.ObjectUri;
                            availableChannels.Add(uribilderTcp.ToString());
                        }
                    }
                }
                // Only the first URL is used. The order follows RegisteredChannels, and within
                // each channel its URLs keep the order GetUrlsForUri returns.
                if(availableChannels.Count > 0) {
                    return Activator.GetObject(wellKnownService.ObjectType, availableChannels[0]);
                } else {
                    return null;
                }

            } else {
                return null;
            }
        }

        void InitTypeCache() {
            wellKnownTypes = new Hashtable();
            wellKnownServices = new Hashtable();

            WellKnownClientTypeEntry[] wellKntClient = RemotingConfiguration.GetRegisteredWellKnownClientTypes();
            foreach (WellKnownClientTypeEntry entry in wellKntClient) {
                if (entry.ObjectType != null) {
                    // Hashtable.Add throws on a duplicate key, which stops the build and leaves
                    // isInit false.
                    wellKnownTypes.Add(entry.ObjectType, entry);
                } else {
                    if (entry.TypeName != null) {
                        wellKnownTypes.Add(entry.TypeName, entry);
                    }
                }
            }

            WellKnownServiceTypeEntry[] wellKnwnService = RemotingConfiguration.GetRegisteredWellKnownServiceTypes();
            foreach (WellKnownServiceTypeEntry entry in wellKnwnService) {
                if (entry.ObjectType != null) {
                    wellKnownServices.Add(entry.ObjectType, entry);
                } else {
                    if (entry.TypeName != null) {
                        wellKnownServices.Add(entry.TypeName, entry);
                    }
                }
            }

            isInit = true;
        }
    }
    
}
