namespace TroubleShooter.Core.Properties {
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TroubleShooter.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string Error_Outlook_bitness {
            get {
                return ResourceManager.GetString("Error_Outlook_bitness", resourceCulture);
            }
        }

        internal static string Error_Outlook_verion {
            get {
                return ResourceManager.GetString("Error_Outlook_verion", resourceCulture);
            }
        }

        internal static string Msg_COM {
            get {
                return ResourceManager.GetString("Msg_COM", resourceCulture);
            }
        }

        internal static string Msg_DotNet {
            get {
                return ResourceManager.GetString("Msg_DotNet", resourceCulture);
            }
        }

        internal static string Msg_Environment {
            get {
                return ResourceManager.GetString("Msg_Environment", resourceCulture);
            }
        }

        internal static string Msg_EventLog {
            get {
                return ResourceManager.GetString("Msg_EventLog", resourceCulture);
            }
        }

        internal static string Msg_ExchangeServers {
            get {
                return ResourceManager.GetString("Msg_ExchangeServers", resourceCulture);
            }
        }

        internal static string Msg_ExternalProc {
            get {
                return ResourceManager.GetString("Msg_ExternalProc", resourceCulture);
            }
        }

        internal static string Msg_FileCopying {
            get {
                return ResourceManager.GetString("Msg_FileCopying", resourceCulture);
            }
        }

        internal static string Msg_IISServers {
            get {
                return ResourceManager.GetString("Msg_IISServers", resourceCulture);
            }
        }

        internal static string Msg_LocalSQLServer {
            get {
                return ResourceManager.GetString("Msg_LocalSQLServer", resourceCulture);
            }
        }

        internal static string Msg_Network {
            get {
                return ResourceManager.GetString("Msg_Network", resourceCulture);
            }
        }

        internal static string Msg_OS {
            get {
                return ResourceManager.GetString("Msg_OS", resourceCulture);
            }
        }

        internal static string Msg_Outlook {
            get {
                return ResourceManager.GetString("Msg_Outlook", resourceCulture);
            }
        }

        internal static string Msg_Registry {
            get {
                return ResourceManager.GetString("Msg_Registry", resourceCulture);
            }
        }

        internal static string Msg_RunningProcesses {
            get {
                return ResourceManager.GetString("Msg_RunningProcesses", resourceCulture);
            }
        }

        internal static string Msg_Services {
            get {
                return ResourceManager.GetString("Msg_Services", resourceCulture);
            }
        }

        internal static string Msg_SQLServers {
            get {
                return ResourceManager.GetString("Msg_SQLServers", resourceCulture);
            }
        }

        internal static string Msg_SystemCmd {
            get {
                return ResourceManager.GetString("Msg_SystemCmd", resourceCulture);
            }
        }

        internal static string Name_COM {
            get {
                return ResourceManager.GetString("Name_COM", resourceCulture);
            }
        }

        internal static string Name_DotNet {
            get {
                return ResourceManager.GetString("Name_DotNet", resourceCulture);
            }
        }

        internal static string Name_Environment {
            get {
                return ResourceManager.GetString("Name_Environment", resourceCulture);
            }
        }

        internal static string Name_EventLog {
            get {
                return ResourceManager.GetString("Name_EventLog", resourceCulture);
            }
        }

        internal static string Name_ExchangeServers {
            get {
                return ResourceManager.GetString("Name_ExchangeServers", resourceCulture);
            }
        }

        internal static string Name_ExternalProc {
            get {
                return ResourceManager.GetString("Name_ExternalProc", resourceCulture);
            }
        }

        internal static string Name_FileCopying {
            get {
                return ResourceManager.GetString("Name_FileCopying", resourceCulture);
            }
        }

        internal static string Name_IISServers {
            get {
                return ResourceManager.GetString("Name_IISServers", resourceCulture);
            }
        }

        internal static string Name_LocalSQLServer {
            get {
                return ResourceManager.GetString("Name_LocalSQLServer", resourceCulture);
            }
        }

        internal static string Name_Network {
            get {
                return ResourceManager.GetString("Name_Network", resourceCulture);
            }
        }

        internal static string Name_OS {
            get {
                return ResourceManager.GetString("Name_OS", resourceCulture);
            }
        }

        internal static string Name_Outlook {
            get {
                return ResourceManager.GetString("Name_Outlook", resourceCulture);
            }
        }

        internal static string Name_Registry {
            get {
                return ResourceManager.GetString("Name_Registry", resourceCulture);
            }
        }

        internal static string Name_RunningProcesses {
            get {
                return ResourceManager.GetString("Name_RunningProcesses", resourceCulture);
            }
        }

        internal static string Name_Services {
            get {
                return ResourceManager.GetString("Name_Services", resourceCulture);
            }
        }

        internal static string Name_SQLServers {
            get {
                return ResourceManager.GetString("Name_SQLServers", resourceCulture);
            }
        }

        internal static string Name_SystemCmd {
            get {
                return ResourceManager.GetString("Name_SystemCmd", resourceCulture);
            }
        }

        internal static string Title_COM {
            get {
                return ResourceManager.GetString("Title_COM", resourceCulture);
            }
        }

        internal static string Title_DotNet {
            get {
                return ResourceManager.GetString("Title_DotNet", resourceCulture);
            }
        }

        internal static string Title_Environment {
            get {
                return ResourceManager.GetString("Title_Environment", resourceCulture);
            }
        }

        internal static string Title_ExchangeServers {
            get {
                return ResourceManager.GetString("Title_ExchangeServers", resourceCulture);
            }
        }

        internal static string Title_IISServers {
            get {
                return ResourceManager.GetString("Title_IISServers", resourceCulture);
            }
        }

        internal static string Title_Network {
            get {
                return ResourceManager.GetString("Title_Network", resourceCulture);
            }
        }

        internal static string Title_OS {
            get {
                return ResourceManager.GetString("Title_OS", resourceCulture);
            }
        }

        internal static string Title_Outlook {
            get {
                return ResourceManager.GetString("Title_Outlook", resourceCulture);
            }
        }

        internal static string Title_Registry {
            get {
                return ResourceManager.GetString("Title_Registry", resourceCulture);
            }
        }

        internal static string Title_RunningProcesses {
            get {
                return ResourceManager.GetString("Title_RunningProcesses", resourceCulture);
            }
        }

        internal static string Title_Services {
            get {
                return ResourceManager.GetString("Title_Services", resourceCulture);
            }
        }

        internal static string Title_SQLServers {
            get {
                return ResourceManager.GetString("Title_SQLServers", resourceCulture);
            }
        }
    }
}
