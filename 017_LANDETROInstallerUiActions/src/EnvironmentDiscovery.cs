namespace LANDETRO.Installer.UiActions
{
    using LANDETRO.Installer.Actions.Core;
    using Microsoft.Deployment.WindowsInstaller;
    using MailEssentials.Logger;
    using MailEssentials.Utilities.Web;
    using System;
    using System.Linq;

    /// <summary>
    /// Installer 'UI thread' discovery utility functions.
    /// </summary>
    public class EnvironmentDiscovery
    {
        /// <summary>
        /// The discovery of the website installation environment.
        /// </summary>
        /// <param name="session">The mods setup session.</param>
        /// <returns>MSI Install action result.</returns>
        [CustomAction]
        public static ActionResult EnumerateWebsites(Session session)
        {
            LogManager.RegisterLoggerFactory(s => SetupLogger.CreateForSession(session, s));
            var logger = LogManager.GetLogger("EnvironmentDisco");
            logger.Info("Enumerating websites ...");

            var aspNetRegistered = false;
            var aspNetEnabled = false;

            // dirty optimization to avoid determine ASP.NET capbilities per website.
            var serverFactory = new WebServerManagerFactory();
            var aspNetManager = serverFactory.GetAspNetConfiguration();
            aspNetRegistered = aspNetManager.IsRegistered(null);
            aspNetEnabled = aspNetManager.IsEnabled();

            var websiteManager = serverFactory.GetManager();
            var websites = websiteManager.GetWebsites();
            var comboBoxOrder = 0;

            logger.Info("Detected {0} websites, enumerating ...", websites.Count());

            foreach (WebSite website in websites)
            {
                foreach (Binding binding in website.Bindings)
                {
                    var value = $"{website.Id}|{binding.GetUri()}|{((aspNetEnabled || aspNetManager.IsEnabled(website)) ? "1" : "0")}|{comboBoxOrder}";
                    var display = $"{website.Name} ({binding.GetUri()})";

                    logger.Info("Adding value for '{0}' (val: {1})", display, value);

                    // save the first value
                    if (comboBoxOrder == 0)
                    {
                        session["WEBSITE"] = value;
                    }

                    Helper.AddComboboxEntry(session, "WEBSITE", comboBoxOrder++, value, display);
                }
            }

            session["ASPNETREGISTERED"] = aspNetRegistered ? "1" : "0";
            session["ASPNETENABLED"] = aspNetEnabled ? "1" : "0";

            logger.Info("Enumerating websites ... done");
            return ActionResult.Success;
        }

        /// <summary>
        /// Split website parameters (number, address, asp.net enabled, asp.net register enabled .
        /// </summary>
        /// <param name="session">The mods setup session.</param>
        /// <returns>MSI Install action result.</returns>
        [CustomAction]
        public static ActionResult SetWebsiteNumber(Session session)
        {
            var webSiteValue = session["WEBSITE"];
            var splitted = webSiteValue.Split('|');

            session["WEBSITENUMBER"] = splitted[0];
            session["WEBSITEADDRESS"] = splitted[1];
            session["DO_REGISTERASPNET"] = splitted[2];

            return ActionResult.Success;
        }
    }
}
