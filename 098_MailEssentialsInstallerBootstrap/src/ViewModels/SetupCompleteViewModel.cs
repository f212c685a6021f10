/*
 * Final pane after a successful install. Setup caches the MES, upgrade and migration flags from
 * installer variables. Commit then launches e2k7wiz.exe from INSTALLDIR with arguments chosen from
 * those flags and the detected Exchange version.
 */
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using MailEssentials.Installer.Bootstrapper.Wizard.StandardModels;
using MailEssentials.Installer.Bootstrapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MailEssentials.Installer.Common;
using System.Windows;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class SetupCompleteViewModel : ApplyCompleteViewModel<SetupCompleteViewModel>
	{
		public SetupCompleteViewModel()
		{
			base.NextButtonHidden = true;
			base.BackButtonHidden = true;
			base.FinishButtonEnabled = true;
		}

		public IInstallerCore Installer
		{
			get;
			set;
		}

		public ITargetEnvironment Environment
		{
			get;
			set;
		}

		public IProcessActivator ProcessActivator
		{
			get;
			set;
		}

		public override void Setup()
		{
			base.Setup();
			long isInstall;
			// Each flag is true only when its variable exists and equals 1.
			this._mesIsOrWasInstalled = (this.Installer.TryGetIntegerVariable("MESISORWASINSTALLED", out isInstall) && isInstall == 1L);
			long isUpgrade;
			this._isUpgrade = (this.Installer.TryGetIntegerVariable("ISUPGRADE", out isUpgrade) && isUpgrade == 1L);
			long doProductMigration;
			this._doProductMigration = (this.Installer.TryGetIntegerVariable("DO_PRODUCTMIGRATION", out doProductMigration) && doProductMigration == 1L);
		}

		public override void Commit()
		{
			base.Commit();
			// The first Commit swaps the flag from 0 to 1 and continues. Every later call sees 1
			// and returns, so the wizard is launched at most once, even if that launch fails.
			if (Interlocked.CompareExchange(ref this._finalCommitTriggered, 1, 0) != 0)
			{
				SetupCompleteViewModel.Log.Info("Post Install wizard launched, waiting ...");
				return;
			}
			string installDir = this.Installer.GetStringVariable("INSTALLDIR");
			string fileName = Path.Combine(installDir, "e2k7wiz.exe");
			List<string> arguments = new List<string>();
			bool launchWizard = true;
			try
			{
				// A fresh install without migration, or a migration where MES was never installed,
				// passes clean.
				if ((!this._isUpgrade && !this._doProductMigration) || (this._doProductMigration && !this._mesIsOrWasInstalled))
				{
					arguments.Add(POSTW_CLEAN_ARG);
				}
				else if (!this._isUpgrade || !this.Environment.ExchangeInformation.IsPresent || this.Environment.ExchangeInformation.Version == ExchangeVersion.Exchange2003)
				{
					// Reached when setup is not an upgrade, has no Exchange, or has Exchange 2003.
					// Example: a non-upgrade migration with MES installed passes clean-noactions,
					// and an upgrade on Exchange 2003 without migration launches nothing. An
					// upgrade with newer Exchange skips this block and launches with no arguments.
					if (this._doProductMigration && this._mesIsOrWasInstalled)
					{
						arguments.Add(POSTW_NOASACTION_ARG);
					}
					else
					{
						launchWizard = false;
						SetupCompleteViewModel.Log.Info("Will not launch the PostInstall wizard...");
					}
				}
				if (launchWizard)
				{
					if (base.IsSilent)
					{
						// Silent runs append silent after any mode argument.
						arguments.Add(POSTW_SILENT_ARG);
					}
					SetupCompleteViewModel.Log.Info("Launching PostInstallWizard [{0}] with arguments: {1}", new object[]
					{
						fileName,
						string.Join(" ", arguments)
					});
					this.ProcessActivator.Launch(fileName, arguments.ToArray());
				}
			}
			catch (Exception e)
			{
				// Launch errors are logged and swallowed, so Commit returns normally.
				SetupCompleteViewModel.Log.Error("Exception: {0}", new object[]
				{
					e
				});
			}
		}

		private const string POSTW_CLEAN_ARG = "clean";

		private const string POSTW_NOASACTION_ARG = "clean-noactions";

		private const string POSTW_SILENT_ARG = "silent";

		private bool _mesIsOrWasInstalled;

		private bool _isUpgrade;

		private bool _doProductMigration;

		private int _finalCommitTriggered;
	}
}
