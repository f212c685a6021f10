using System;
using System.Configuration;
using System.Runtime.Remoting;
using System.Threading;
using System.Web.Http;
using Microsoft.Owin.Hosting;
using Owin;

namespace smtpWebHookApi
{
    /// <summary>Web API set-up: the controllers' attribute routes, JSON in and out.</summary>
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            app.UseWebApi(config);
        }
    }

    /// <summary>Self-hosts the web hook at the address of the config (WebHookBaseAddress) until Enter.</summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string baseAddress = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["WebHookBaseAddress"];
            RemotingConfiguration.Configure(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, false);
            using (WebApp.Start<Startup>(baseAddress))
            {
                Console.WriteLine("SMTP web hook listening on " + baseAddress + "api/email/scan; Enter stops it.");
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite); // no console (started in the background): run until killed
            }
        }
    }
}
