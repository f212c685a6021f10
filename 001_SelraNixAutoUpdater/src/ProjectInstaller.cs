/*
 * Lets the .NET installer tools find this class through RunInstaller and register the service. It
 * is set up to run as LocalSystem with no username or password. Its ServiceName must equal the
 * name AutoUpdater gives itself at runtime.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace SelraNix.AutoUpdater
{
	[System.ComponentModel.RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private System.ServiceProcess.ServiceProcessInstaller GfiserviceProcessInstaller;
		private System.ServiceProcess.ServiceInstaller LANDETROAuInstaller;
		private System.ComponentModel.Container components = null;

		public ProjectInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Component Designer generated code
		
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.GfiserviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
			this.LANDETROAuInstaller = new System.ServiceProcess.ServiceInstaller();
			// 
			// GfiserviceProcessInstaller
			// 
			this.GfiserviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.GfiserviceProcessInstaller.Password = null;
			this.GfiserviceProcessInstaller.Username = null;
			this.GfiserviceProcessInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.GfiserviceProcessInstaller_AfterInstall);      
			// 
			// LANDETROAuInstaller
			// 
			this.LANDETROAuInstaller.DisplayName = "LANDETRO virdef AutoUpdate";
			this.LANDETROAuInstaller.ServiceName = "GFIAUUPDATE";
			this.LANDETROAuInstaller.AfterInstall += new System.Configuration.Install.InstallEventHandler(this.LANDETROAuInstaller_AfterInstall);
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
																					  this.GfiserviceProcessInstaller,
																					  this.LANDETROAuInstaller});

		}
		#endregion

		/// <summary>
		/// This handler is empty, so installing adds no step after the service is registered.
		/// </summary>
		private void LANDETROAuInstaller_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{

		}
		private void GfiserviceProcessInstaller_AfterInstall(object sender, System.Configuration.Install.InstallEventArgs e)
		{

		}
	}
}
