/*
 * Holds shared add-in constants and plain settings types: the service file names and endpoint
 * identity that WCFClient uses, sync task flags, and the connection properties WCFClient reads to
 * pick and authenticate an endpoint.
 */
namespace MEC.Outlook.Core
{
    public class AddInGeneric
    {
        public const string ENDPOINT_IDENTITY = "LANDETROMailEssentials";
        public const int MIN_SYNCH = 360;
        public const int MIN_START_SYNCH = 5;
        public const string USER_CONSOLE = "Pages/Default.aspx?UserConsole=true";
        /// <summary>
        /// Each service name is appended to the configured URL after a "/", and the Https variant
        /// is chosen when that URL starts with "https".
        /// </summary>
        public const string CLIENT_VERSION_HTTP_SVC = "ClientAccessVersionService.svc";
        public const string CLIENT_VERSION_HTTPS_SVC = "ClientAccessVersionServiceHttps.svc";
        public const string WINDOWS_HTTP_SVC = "WindowsClientAccessService.svc";
        public const string WINDOWS_HTTPS_SVC = "WindowsClientAccessServiceHttps.svc";
        public const string FORMS_HTTP_SVC = "FormsClientAccessService.svc";
        public const string FORMS_HTTPS_SVC = "FormsClientAccessServiceHttps.svc";
        /// <summary>
        /// Appended directly to the forms service address to request the WSDL from which FormsAuth
        /// reads the service certificate.
        /// </summary>
        public const string WSL_QRY = "?wsdl";
        public const string SERVICE_APPEND = "_Services/";
    }

    public class SynchTasks
    {
        public bool OutlookContactsSynch { get; set; }
        public bool OutlookToMECSynch { get; set; }
        public int SynchTime { get; set; }    
    }

    public class ClientServiceProps
    {
        /// <summary>
        /// An empty or whitespace EncUsername makes GetClient try Windows authentication first.
        /// </summary>
        public string EncUsername { get; set; }
        public string EncPassword { get; set; }
        public string Domain { get; set; }
        public string URL { get; set; }
        public bool IsWindowsAuth { get; set; }
        public bool IgnoreSSLErros { get; set; }
    }

    public class AddInSettings
    {
        public ClientServiceProps ClientProperties { get; set; }
        public bool SaveCredentials { get; set; }
        public string DefaultMElocation { get; set; }
        public string CustomMElocation { get; set; }
        public bool UseCustomMElocation { get; set; }
        public string Language { get; set; }
    }
}
