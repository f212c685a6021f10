/*
 * Simple holder for the name of one SMTP server type.
 */
namespace MailEssentials.Installer.Bootstrapper.MainInstall.ViewModels
{
	public class SmtpServerType
	{
		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		private string _name;
	}
}
