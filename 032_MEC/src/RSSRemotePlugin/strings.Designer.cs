namespace RSSRemotePlugin {
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(resourceMan, null))) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RSSRemotePlugin.strings", typeof(strings).Assembly);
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
        
        internal static string MalwarePlugin1 {
            get {
                return ResourceManager.GetString("MalwarePlugin1", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin11 {
            get {
                return ResourceManager.GetString("MalwarePlugin11", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin13 {
            get {
                return ResourceManager.GetString("MalwarePlugin13", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin15 {
            get {
                return ResourceManager.GetString("MalwarePlugin15", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin16 {
            get {
                return ResourceManager.GetString("MalwarePlugin16", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin19 {
            get {
                return ResourceManager.GetString("MalwarePlugin19", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin2 {
            get {
                return ResourceManager.GetString("MalwarePlugin2", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin20 {
            get {
                return ResourceManager.GetString("MalwarePlugin20", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin4 {
            get {
                return ResourceManager.GetString("MalwarePlugin4", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin7 {
            get {
                return ResourceManager.GetString("MalwarePlugin7", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin8 {
            get {
                return ResourceManager.GetString("MalwarePlugin8", resourceCulture);
            }
        }
        
        internal static string MalwarePlugin9 {
            get {
                return ResourceManager.GetString("MalwarePlugin9", resourceCulture);
            }
        }
        
        internal static string NoSubject {
            get {
                return ResourceManager.GetString("NoSubject", resourceCulture);
            }
        }
        
        internal static string OpmlOutline {
            get {
                return ResourceManager.GetString("OpmlOutline", resourceCulture);
            }
        }
        
        internal static string OpmlTitle {
            get {
                return ResourceManager.GetString("OpmlTitle", resourceCulture);
            }
        }
        
        internal static string PlugBA {
            get {
                return ResourceManager.GetString("PlugBA", resourceCulture);
            }
        }
        
        internal static string PlugDH {
            get {
                return ResourceManager.GetString("PlugDH", resourceCulture);
            }
        }
        
        internal static string PlugEB {
            get {
                return ResourceManager.GetString("PlugEB", resourceCulture);
            }
        }
        
        internal static string PlugIpDnsBloc {
            get {
                return ResourceManager.GetString("PlugIpDnsBloc", resourceCulture);
            }
        }
        
        internal static string PlugLD {
            get {
                return ResourceManager.GetString("PlugLD", resourceCulture);
            }
        }
        
        internal static string PlugNS {
            get {
                return ResourceManager.GetString("PlugNS", resourceCulture);
            }
        }
        
        internal static string PlugPersonalBlocklist {
            get {
                return ResourceManager.GetString("PlugPersonalBlocklist", resourceCulture);
            }
        }
        
        internal static string PlugPhiUrlBlock {
            get {
                return ResourceManager.GetString("PlugPhiUrlBlock", resourceCulture);
            }
        }
        
        internal static string PlugSKC {
            get {
                return ResourceManager.GetString("PlugSKC", resourceCulture);
            }
        }
        
        internal static string PlugSpamRazer {
            get {
                return ResourceManager.GetString("PlugSpamRazer", resourceCulture);
            }
        }
        
        internal static string PlugSPF {
            get {
                return ResourceManager.GetString("PlugSPF", resourceCulture);
            }
        }
        
        internal static string PlugUriDnsBlock {
            get {
                return ResourceManager.GetString("PlugUriDnsBlock", resourceCulture);
            }
        }
        
        internal static string RssChannelTitle {
            get {
                return ResourceManager.GetString("RssChannelTitle", resourceCulture);
            }
        }
        
        internal static string RssCopyright {
            get {
                return ResourceManager.GetString("RssCopyright", resourceCulture);
            }
        }
        
        internal static string RssDefAllItems {
            get {
                return ResourceManager.GetString("RssDefAllItems", resourceCulture);
            }
        }
        
        internal static string RssDefThisWeek {
            get {
                return ResourceManager.GetString("RssDefThisWeek", resourceCulture);
            }
        }
        
        internal static string RssDefToday {
            get {
                return ResourceManager.GetString("RssDefToday", resourceCulture);
            }
        }
        
        internal static string RssDefYesterday {
            get {
                return ResourceManager.GetString("RssDefYesterday", resourceCulture);
            }
        }
        
        internal static string RssDelTime {
            get {
                return ResourceManager.GetString("RssDelTime", resourceCulture);
            }
        }
        
        internal static string RssDesc {
            get {
                return ResourceManager.GetString("RssDesc", resourceCulture);
            }
        }
        
        internal static string RssFrom {
            get {
                return ResourceManager.GetString("RssFrom", resourceCulture);
            }
        }
        
        internal static string RssHiPriMod {
            get {
                return ResourceManager.GetString("RssHiPriMod", resourceCulture);
            }
        }
        
        internal static string RssLang {
            get {
                return ResourceManager.GetString("RssLang", resourceCulture);
            }
        }
        
        internal static string RssQuarFeed {
            get {
                return ResourceManager.GetString("RssQuarFeed", resourceCulture);
            }
        }
        
        internal static string RssSubject {
            get {
                return ResourceManager.GetString("RssSubject", resourceCulture);
            }
        }
        
        internal static string RssTo {
            get {
                return ResourceManager.GetString("RssTo", resourceCulture);
            }
        }
        
        internal static string RssTopThreSum {
            get {
                return ResourceManager.GetString("RssTopThreSum", resourceCulture);
            }
        }
    }
}
