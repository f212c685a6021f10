using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Troubleshooter
{
    /// <summary>
    /// Class to hold properties for the application
    /// </summary>
    public class GlobalData
    {
        /// <summary>
        /// Assembly for the main executing .exe file
        /// </summary>
        public Assembly MyAssembly;
        /// <summary>
        /// Resource Manager for retrieving locale-specific resources
        /// </summary>
        public ResourceManager MyManager;
        /// <summary>
        /// A message to be displayed on the Welcome page
        /// </summary>
        public string ProductSpecificWelcomeMessage;
        /// <summary>
        /// Notes to be display on the Upload page when a log is ready to be uploaded
        /// </summary>
        public string ProductSpecificUploadNotes;
        /// <summary>
        /// Path to the root data folder containing all versions of the TroubleShooter
        /// </summary>
        public string TroubleShooterPath;
        /// <summary>
        /// Path to the root data folder for the TroubleShooter for the currently-executing version
        /// </summary>
        public string SupportFolderPath;
        /// <summary>
        /// Path to the Support folder for the currently-executing application (if different; e.g. DAS)
        /// </summary>
        public string ProductPath;
        /// <summary>
        /// Path to the Support folder that the currently-executing application is part of (if any; e.g. DAS is part of ISIS)
        /// </summary>
        public string SuitePath;
        /// <summary>
        /// Path to the registry key for this application
        /// </summary>
        public string ProductRegKey;

        private Hashtable CustomVariables = new Hashtable();

        /// <summary>
        /// Sets a custom property to be available in the application
        /// </summary>
        /// <param name="key">Key to use for the property</param>
        /// <param name="value">Value to use for the property</param>
        public void SetVariable(string key, object value)
        {
            if (CustomVariables.ContainsKey(key))
            {
                CustomVariables[key] = value;
            }
            else
            {
                CustomVariables.Add(key, value);
            }
        }

        /// <summary>
        /// Gets a custom variable
        /// </summary>
        /// <param name="key">Key to use to look up the property</param>
        /// <returns>Property value</returns>
        public object GetVariable(string key)
        {
            return CustomVariables[key];
        }
    }
}
