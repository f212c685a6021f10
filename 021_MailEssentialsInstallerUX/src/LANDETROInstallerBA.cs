/*
 * Acts as the bootstrapper application the WiX Burn engine drives. Run loads the dictionaries and
 * starts InstallerCore with this object and the engine. It then asks the engine to detect packages
 * and blocks in the WPF dispatcher loop; once that loop ends it quits the engine with code 0. The
 * engine raises the overridden events during detect, plan and apply. Most of them only call the
 * base handler and log. Package detection records whether the x64 or x86 main package is present,
 * and two execute events override the result returned to the engine.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using MailEssentials.Installer.UX.Core;
using MailEssentials.Installer.UX.Dictionaries;
using MailEssentials.Utilities.WPF.Localization;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MailEssentials.Logger;
using StartupEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.StartupEventArgs;

namespace MailEssentials.Installer.UX
{
    public class LANDETROInstallerBA : BootstrapperApplication
    {
        /// <summary>
        /// Filled lazily by the Log property.
        /// </summary>
        private ILogger _logger = null;

        /// <summary>
        /// Set only by OnDetectPackageComplete, when the matching main package is reported present.
        /// </summary>
        private bool _mainInstall64BitInstalled = false;
        private bool _mainInstall32BitInstalled = false;

        /// <summary>
        /// Caches the first logger obtained, so it uses whichever logger factory is registered at
        /// the moment of first use.
        /// </summary>
        private ILogger Log => _logger ?? (_logger = LogManager.GetLogger("BootstrapperApp"));

        protected override void Run()
        {
            Log.Info("Launch Action: {0}", Command.Action);
            Log.Info("Launch Display: {0}", Command.Display);
            Log.Info("Launch Layout: {0}", Command.LayoutDirectory);
            Log.Info("Launch Relation: {0}", Command.Relation);
            // Any failure while loading dictionaries or starting the core ends the run before
            // detection.
            try
            {

                Log.Info("Initializing dictionaries ...");
                DictionaryLoader.Init();

                Log.Info("Initializing installer core ...");
                InstallerCore.Initialize(this, Engine);
                InstallerCore.Instance.Start();
            }
            catch (Exception e)
            {
                // Uses the field directly; the Log calls above have already filled it.
                _logger.Error("Exception: {0}", e);
                // The exception's HResult becomes the engine's exit code.
                Engine.Quit(e.HResult);
                return;
            }

            Log.Info("Invoking Detection");
            // Detection runs asynchronously and reports back through the On*Detect* overrides
            // below.
            Engine.Detect();

            Log.Info("Waiting on dispatcher");
            // Blocks this thread, pumping the dispatcher queue until the dispatcher is shut down;
            // only then does the engine get quit with success.
            Dispatcher.Run();


            Engine.Quit(0);
        }

        protected override void OnStartup(StartupEventArgs args)
        {
            Engine.Log(LogLevel.Verbose, "Startup >>");
            try
            {
                // Sends every logger created afterwards through BootstrapperLogger, which is given
                // the engine.
                LogManager.RegisterLoggerFactory(category => new Core.BootstrapperLogger(category, Engine));
            }
            catch (Exception e)
            {
                // A failed registration is only written to the engine log, so startup continues
                // and the base handler still runs.
                Engine.Log(LogLevel.Verbose, "Exception: " + e);
            }

            base.OnStartup(args);
        }

        protected override void OnShutdown(ShutdownEventArgs args)
        {
            base.OnShutdown(args);
            Engine.Log(LogLevel.Verbose, "Shutdown >>");
        }

        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            Engine.Log(LogLevel.Verbose, "Detection Complete >>");
            base.OnDetectComplete(args);

            Engine.Log(LogLevel.Verbose, "Detection Complete >> done");
        }

        protected override void OnDetectPackageBegin(DetectPackageBeginEventArgs args)
        {
            base.OnDetectPackageBegin(args);
            Log.Info("Package Detection Begin >> Id: {0}", args.PackageId);
        }

        protected override void OnDetectPackageComplete(DetectPackageCompleteEventArgs args)
        {
            base.OnDetectPackageComplete(args);
            Log.Info("Package Detection Complete >> Id: {0} State: {1}", args.PackageId, args.State);

            // Only packages in the Present state count; any other package id is ignored.
            if (args.State == PackageState.Present)
            {
                if ("maininstall.x64".Equals(args.PackageId))
                {
                    _mainInstall64BitInstalled = true;
                    Engine.Log(LogLevel.Verbose, "64-bit installation detected");
                }
                else if ("maininstall.x86".Equals(args.PackageId))
                {
                    _mainInstall32BitInstalled = true;
                    Engine.Log(LogLevel.Verbose, "32-bit installation detected");
                }
            }
        }

        protected override void OnApplyBegin(ApplyBeginEventArgs args)
        {
            Engine.Log(LogLevel.Verbose, "Apply Begin >>");

            base.OnApplyBegin(args);
        }

        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            base.OnApplyComplete(args);
            Log.Info("Apply Complete >> Res: {0}, Status: {1}, Restart: {2}", args.Result, args.Status, args.Restart);
        }

        protected override void OnExecuteBegin(ExecuteBeginEventArgs args)
        {
            Log.Info("Execute Begin >> Package Count: {0}", args.PackageCount);

            base.OnExecuteBegin(args);
        }

        protected override void OnPlanBegin(PlanBeginEventArgs args)
        {
            Log.Info("Plan Begin >>");
            base.OnPlanBegin(args);
        }

        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            base.OnPlanComplete(args);
            Log.Info("Plan Complete >>");
        }

        protected override void OnExecuteComplete(ExecuteCompleteEventArgs args)
        {
            base.OnExecuteComplete(args);
            Engine.Log(LogLevel.Verbose, "Execute Complete ...");
        }

        protected override void OnExecuteMsiMessage(ExecuteMsiMessageEventArgs args)
        {
            // Placeholders are ordered package id, then message type in brackets, then message,
            // then the data count.
            Log.Info("Execute Message >> {0} [{2}] {1} (datacount: {3})", args.PackageId, args.Message, args.MessageType, args.Data.Count);

            base.OnExecuteMsiMessage(args);
            // Set after the base call, so it replaces any result a subscriber to the base event
            // chose.
            args.Result = Result.None;
        }

        protected override void OnExecutePackageBegin(ExecutePackageBeginEventArgs args)
        {

            Log.Info("Execute Package Begin >> {0} {1}", args.PackageId, args.ShouldExecute);

            base.OnExecutePackageBegin(args);
        }

        protected override void OnExecutePackageComplete(ExecutePackageCompleteEventArgs args)
        {
            base.OnExecutePackageComplete(args);
            Log.Info("Execute Package Complete >> {0} {1}", args.PackageId, args.Restart);
        }


        protected override void OnExecuteProgress(ExecuteProgressEventArgs args)
        {
            base.OnExecuteProgress(args);
            // Like the MSI message handler, this replaces any result a subscriber chose, on every
            // progress report.
            args.Result = Result.None;
        }

        protected override void OnError(ErrorEventArgs args)
        {
            base.OnError(args);
            Engine.Log(LogLevel.Verbose, "Error >>");
        }

        protected override void OnResolveSource(ResolveSourceEventArgs args)
        {
            base.OnResolveSource(args);
            Engine.Log(LogLevel.Verbose, "Source resolution >>");
        }

        protected override void OnRegisterBegin(RegisterBeginEventArgs args)
        {
            Engine.Log(LogLevel.Verbose, "Registration Begin >> ");
            base.OnRegisterBegin(args);
        }

        protected override void OnRegisterComplete(RegisterCompleteEventArgs args)
        {
            base.OnRegisterComplete(args);
            Engine.Log(LogLevel.Verbose, "Registration Complete >>");
        }
    }
}
