/*
 * Console entry point for the dependency installer. It registers environment, registry,
 * OS-information and component-finder services in a container, then parses the /file, /install and
 * /log2temp switches and picks a console or temp-file logger. It then loads the dependency XML and
 * either only detects or installs. The outcome becomes the exit code: 0 for success, 1 for success
 * that needs a reboot, -2 for a failed install, and -1 for an exception or for /file given without
 * a value.
 */
using System;
using System.Collections.Generic;
using MailEssentials.Installer.Common;
using MailEssentials.Logger;
using MailEssentials.Utilities;
using MailEssentials.Utilities.Composition;
using Environment = System.Environment;

namespace MailEssentials.Installer.Dependencies
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            var container = new Container();
            container.Setup(
                c =>
                    {
                        c.Register<ITargetEnvironment>().FromConcreteType<TargetEnvironment>().Scoped(ReuseScope.Container);
                        c.Register<IRegistryServices>().FromConcreteType<RegistryServices>().Scoped(ReuseScope.Container);
                        c.Register<IExchangeInformation>().FromConcreteType<ExchangeInformation>().Scoped(ReuseScope.Container);
                        c.Register<IIisInformation>().FromConcreteType<IisInformation>().Scoped(ReuseScope.Container);
                        c.Register<IOperatingSystemServices>().FromConcreteType<OperatingSystemServices>()
                            .Scoped(ReuseScope.Container);

                        c.Register<IOsComponentFinder>().FromConcreteType<DismComponentFinder>().Scoped(ReuseScope.Container);
                        // The component finder follows the running OS version. Versions 6.1 and
                        // later within major 6, and any major version above 6, use
                        // DismComponentFinder. Version 6.0 uses ServerManagerComponentFinder, and
                        // anything below 6 uses NullComponentFinder.
                        var v = Environment.OSVersion.Version;
                        if (v.Major == 6)
                        {
                            if (v.Minor >= 1)
                            {
                                c.Register<IOsComponentFinder>().FromConcreteType<DismComponentFinder>().Scoped(ReuseScope.Container);
                            }
                            else
                            {
                                c.Register<IOsComponentFinder>()
                                 .FromConcreteType<ServerManagerComponentFinder>()
                                 .Scoped(ReuseScope.Container);
                            }
                        }
                        else if (v.Major > 6)
                        {
                            c.Register<IOsComponentFinder>().FromConcreteType<DismComponentFinder>().Scoped(ReuseScope.Container);
                        }
                        else
                        {
                            c.Register<IOsComponentFinder>()
                                .FromConcreteType<NullComponentFinder>()
                                .Scoped(ReuseScope.Container);
                        }
                    }
            );

            // The defaults give a detect-only run that reads dependencyinstall.xml from the
            // working directory and logs to the console.
            bool installMode = false;
            string config = "dependencyinstall.xml";
            var componentInstallList = new List<string>();
            bool log2Temp = false;
            string ids = "";

            for (int i = 0; i < args.Length; i++)
            {
                // Unrecognized arguments are ignored.
                switch (args[i])
                {
                    case "/file":
                        i++;
                        if (i >= args.Length)
                        {
                            // A trailing /file exits with -1 before any logger is set up, so
                            // nothing is logged.
                            return -1;
                        }
                        config = args[i];
                        break;

                    case "/install":
                        installMode = true;

                        i++;
                        if (i >= args.Length)
                        {
                            // When /install is the last argument, the run installs everything
                            // missing.
                            continue;
                        }

                        ids = args[i];
                        // The optional next argument is a semicolon-separated id list, and "A;B;"
                        // yields [A, B] because empty entries are dropped. An argument starting
                        // with '/' is another switch, so i steps back and the loop handles it. For
                        // example, "/install /log2temp" installs everything missing and logs to
                        // the temp folder.
                        if (ids.Length == 0 || ids[0] != '/')
                        {
                            componentInstallList.AddRange(ids.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                        }
                        else
                        {
                            i--;
                        }

                        break;

                    case "/log2temp":
                        log2Temp = true;
                        break;
                }
            }

            if (log2Temp)
            {
                // Both factories ignore the category, so every logger writes to the same
                // destination.
                LogManager.RegisterLoggerFactory(category => new TempFolderLogger("gfimesdepinstaller"));
            }
            else
            {
                LogManager.RegisterLoggerFactory(category => new ConsoleLogger());
            }

            ILoggerEx log = LogManager.GetLogger("Runner");
            
            log.Info("OS Version: {0} [{1}]", Environment.OSVersion.Version, Environment.OSVersion.ServicePack);

            bool result = false;
            bool reboot = false;

            try
            {
				// ids holds the argument that followed the last /install, even when it was a
				// switch that was stepped back over. The placeholder is logged when ids is blank,
				// detect-only runs included.
				log.Info("Installing: [{0}]", string.IsNullOrWhiteSpace(ids) ? "<checkandinstall>" : ids);
                
                var reg = new ProductDependencies();
                reg.Load(config);

                if (installMode)
                {
                    // An empty list installs every missing installable dependency; otherwise only
                    // the listed ids are installed.
                    if (componentInstallList.Count == 0)
                    {
                        result = reg.Install(container);
                    }
                    else
                    {
                        result = reg.Install(container, componentInstallList);
                        
                    }

                    reboot = reg.RebootRequired;
                }
                else
                {
                    reg.Detect(container);
                    // A detect-only run always reports success, and its findings reach only the
                    // log.
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from loading the file or running detection or installs ends with
                // -1.
                log.Error("Exception in runner: {0}", ex);
                return -1;
            }

            if (result == false)
            {
                return -2;
            }

            if (reboot)
            {
                return 1;
            }

            return 0;
        }
    }
}
