using System;
using System.Configuration;

namespace MEC.QAS
{
    public class Configuration : IConfiguration 
    {
        private Configuration()
        {
        }

        private static Configuration _instance
        {
            get;
            set;
        }

        /// <summary>
        /// Singleton Pattern
        /// </summary>
        public static Configuration GetInstance()
        {
            if(_instance == null) _instance = new Configuration();
            return _instance;
        }

        /// <summary>
        /// Pass-thru to default ConfigurationManager
        /// AppSettings.
        /// </summary>
        /// <param name="key">Key to App Setting</param>
        /// <returns>Value of the requested key.</returns>
        public string GetSetting(String key)
        {
            return ConfigurationManager.AppSettings[key];
        }

  

    }
}
