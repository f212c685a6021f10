/*
 * Static helpers shared by the pages. Each call to one of the two Get...Instance methods makes a
 * fresh RemotingActivator and asks it for an object of the requested type. The other helpers build
 * on those: the culture setter and IsUsingCassini query the returned objects, and
 * GetUserEmailAddresses wraps the GetSId lookup with logging under the "FEViews" trace category.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Resources;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Xml.Serialization;
using MEC.Configuration.Base;
using MEC.ConfigurationServices;
using MEC.Sid;

namespace LANDETRO.Common.Web.FEViews.Pages
{
    public static class MasterClass
    {
        private const string Category = "FEViews";
        static void  WriteToLog(string message)
        {
            System.Diagnostics.Trace.WriteLine(message, Category);
        }
        /// <summary>
        /// Nothing is cached; each caller gets whatever the activator returns for IRemotingHelper
        /// on that call.
        /// </summary>
        public static IRemotingHelper GetRemotingHelperInstance()
        {
            MEC.RemotingActivator ratest = new MEC.RemotingActivator();
            return (MEC.Configuration.Base.IRemotingHelper)ratest.GetObject(typeof(MEC.Configuration.Base.IRemotingHelper));

        }
        public static ConfigurationService  GetConfigurationServiceInstance()
        {
            MEC.RemotingActivator ratest = new MEC.RemotingActivator();
            return (MEC.ConfigurationServices.ConfigurationService)ratest.GetObject(typeof(MEC.ConfigurationServices.ConfigurationService));

		}
		/// <summary>
		/// Has three outcomes: a null name returns null, a thrown exception returns an empty list,
		/// and otherwise the GetSId result is passed through as is. Callers must handle both null
		/// and empty.
		/// </summary>
		public static List<string > GetUserEmailAddresses(string username)
        {
            List<string > sw = new List<string>();
            try
            {
                WriteToLog("Context User is: " + username);
				if (username != null)
				{
					return GetSId.GetUserEmails(username);
				}
				else
				{
					WriteToLog("Identity is not a windows identity");
					return null;
				}
			}
			
			catch (Exception ex)
			{
				WriteToLog("error: GetUserEmailAddresses" + ex);
			}
			return sw;
        }

        /// <summary>
        /// Compares the installed language case-insensitively with "en". Any other value, such as
        /// "de", builds a CultureInfo without user overrides and applies it to both culture
        /// properties of the calling thread only. For "en" the thread keeps its existing cultures.
        /// </summary>
        public static void SetCultureForCurrentThreads()
        {
            string currentLanguage = GetRemotingHelperInstance().GetInstalledLanguage();
            if (currentLanguage.ToLowerInvariant() != "en")
            {
                CultureInfo ci = new CultureInfo(currentLanguage, false);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }
        }

        /// <summary>
        /// Reads the UIMODE value of the general rule: zero gives false and any other integer gives
        /// true. Any failure while getting the service, reading the rule or converting the value
        /// also gives false.
        /// </summary>
        public static bool IsUsingCassini()
        {
            int isCassini;
            try
            {
                ConfigurationService fsConfManager = GetConfigurationServiceInstance();
                IRule generalRule = null;
                try
                {
                    generalRule = fsConfManager.Read("Rule://general/<General>");
                    isCassini = Convert.ToInt32(generalRule.GetValue("UIMODE"));
                }
                finally
                {
                    // Runs even when Read or the conversion throws, so the rule is closed and the
                    // service uninitialised before the outer catch returns false.
                    if (generalRule != null)
                    {
                        generalRule.Close();
                    }
                    fsConfManager.UnInit();
                }
            }
            catch (Exception)
            {
                return false;
            }
            if (isCassini == 0)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

    }
}
