/*
 * Both helpers report whether an older product is or was installed: they return true only when its
 * installer property is exactly "1". A blank or any other value gives false, and a null session
 * throws ArgumentNullException.
 */
namespace LANDETRO.Installer.Actions
{
    using System;

    using Microsoft.Deployment.WindowsInstaller;

    public static class ProductUpgradesHelper
	{
		public static bool CheckForLegacyMailEssentials(Session session)
		{
		    if (session == null)
		    {
		        throw new ArgumentNullException("session");
		    }

		    if (String.IsNullOrWhiteSpace(session["MESISORWASINSTALLED"]))
			{
				return false;
			}

			return session["MESISORWASINSTALLED"] == "1";
		}

		public static bool CheckForLegacyMailSecurity(Session session)
		{
		    if (session == null)
		    {
		        throw new ArgumentNullException("session");
		    }

		    if (String.IsNullOrWhiteSpace(session["MSECISORWASINSTALLED"]))
			{
				return false;
			}

		    return session["MSECISORWASINSTALLED"] == "1";
		}
	}
}
