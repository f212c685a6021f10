/*
 * Wizard pane for choosing a website and virtual directory names. Setup lists the websites through
 * the factory's manager, selects the first one, and sets a flag instead of failing when no web
 * server is found. Commit writes the site's escaped address, its id and both directory names to
 * engine variables.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using MailEssentials.Utilities.Web;
using Website = MailEssentials.Utilities.Web.WebSite;
using MailEssentials.Installer.Bootstrapper.MainInstall.Utils;
using MailEssentials.Installer.Bootstrapper.Wizard;
using MailEssentials.Installer.Common;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class WebServerSetupViewModel : WizardPaneModel<WebServerSetupViewModel>
	{
		#region Private Members
		private string _rssVirtualDirectory;
		private string _configurationVirtualDirectory;
		private Website _selectedWebsite;

		private readonly ObservableCollection<Website> _websites = new ObservableCollection<Website>();
		private IWebServerManager _webServerManager;
		private IAspNet4Setup _aspNetConfiguration;
		#endregion

		#region Public Members
		public ITargetEnvironment TargetEnvironment { get; set; }
		public IWebServerManagerFactory WebServerManagerFactory { get; set; }
		public IInstallerCore Installer { get; set; }

		public ObservableCollection<Website> Websites
		{
			get { return _websites; }
		}

		public Website SelectedWebsite
		{
			get
			{
				return _selectedWebsite;
			}
			set
			{
				_selectedWebsite = value;
				OnPropertyChanged(x => x.SelectedWebsite);
				// ShowAspNetWarning depends on the selected site, so its notification is raised on
				// every change of selection.
				OnPropertyChanged(x => x.ShowAspNetWarning);
			}
		}

		public string ConfigurationVirtualDirectory
		{
			get
			{
				return _configurationVirtualDirectory;
			}
			set
			{
				_configurationVirtualDirectory = value;
				OnPropertyChanged(x => x.ConfigurationVirtualDirectory);
			}
		}

		public string RssVirtualDirectory
		{
			get
			{
				return _rssVirtualDirectory;
			}
			set
			{
				_rssVirtualDirectory = value;
				OnPropertyChanged(x => x.RssVirtualDirectory);
			}
		}

		public bool ShowAspNetWarning
		{
			get
			{
				// When no web server was found, the selection stays null, so the ASP.NET
				// configuration object is never consulted.
				return _selectedWebsite != null &&
					_aspNetConfiguration.IsEnabled(_selectedWebsite) &&
					_aspNetConfiguration.IsRegistered(_selectedWebsite);
			}
		}

		public bool ShowWebServerMissing
		{
			get;
			set;
		}
		#endregion

		#region Overrides
		public override void Setup()
		{
			try
			{
				_webServerManager = WebServerManagerFactory.GetManager();
				_aspNetConfiguration = WebServerManagerFactory.GetAspNetConfiguration();

				var sites = _webServerManager.GetWebsites();
				foreach (var site in sites)
				{
					_websites.Add(site);
				}

				SelectedWebsite = _websites.FirstOrDefault();
				ShowWebServerMissing = false;
			}
			catch (WebServerNotFoundException)
			{
				// Setup still completes, with no websites and a null selection; Commit then skips
				// the site variables.
				ShowWebServerMissing = true;
			}

			ConfigurationVirtualDirectory = "MailEssentials";
			RssVirtualDirectory = "MailEssentialsRSS";
		}

		public override void Commit()
		{
			if (_selectedWebsite != null)
			{
				// Only the site's first binding is used, and First throws if the site has none.
				var address = _selectedWebsite.Bindings.First().GetUri();

				// Escape square brackets for WIX
				string escapedAddress = address.ToString()
					.Replace("[", @"\[")
					.Replace("]", @"\]")
					.Replace(@"\]", "[\\]]")
					.Replace(@"\[", "[\\[]");
				
				Installer.SetStringVariable("WEBSITE_ADDRESS", escapedAddress);
				Installer.SetIntegerVariable("WEBSITE_NUMBER", _selectedWebsite.Id);
			}

			// The directory names are written even when no site was selected.
			Installer.SetStringVariable("WEBSITE_CFG_VDIR", ConfigurationVirtualDirectory);
			Installer.SetStringVariable("WEBSITE_RSS_VDIR", RssVirtualDirectory);
		}

		public override void Next(IWizardNavigator navigator)
		{
			navigator.NavigateTo<DestinationFolderViewModel>();
		}
		#endregion
	}
}
