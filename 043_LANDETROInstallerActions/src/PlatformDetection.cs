/*
 * Custom actions that probe the machine and store the result as installer properties.
 * CheckForActiveDirectory sets ADEXISTS and AD from Userlookup's domain-join check.
 * DetectOutlook2003 sets OUTLOOK11_X86_INSTALLED from the OUTLOOKFiles feature of the first
 * related Office product. Both return Success on every shown path, so neither stops the install,
 * whatever it finds.
 */
using System;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using LANDETRO.Installer.Actions.Core;

namespace LANDETRO.Installer.Actions
{
	public static class PlatformDetection
	{
        /// <summary>
        /// Checks if the machine is joined to a domain.
        /// </summary>
        [CustomAction("CheckAD")]
        public static ActionResult CheckForActiveDirectory(Session session)
        {
            if (Userlookup.IsJoinedToDomain())
            {
                session.Log("CheckForActiveDirectory: Machine is JOINED to domain ...");
                session["ADEXISTS"] = "1";
                session["AD"] = "1";
            }
            else
            {
                session.Log("CheckForActiveDirectory: Machine is NOT joined to domain ...");

                session["ADEXISTS"] = "0";
                session["AD"] = "0";
                // USERMODE is written only when the machine is not joined; on a domain machine it
                // keeps its existing value.
                session["USERMODE"] = "2"; // NOTE local users and  Workgroup 
            }
            return ActionResult.Success;
        }

        /// <summary>
		/// Detects if Outlook 2003 is installed.
		/// </summary>
		/// <param name="session">Installation session obtained from the MSI setup, with CustomActionData flags pre-initialized.</param>
		/// <returns>ActionResult.Success</returns>
		[CustomAction("DetectOutlook2003")]
		public static ActionResult DetectOutlook2003(Session session)
		{
			var logger = SetupLogger.CreateForSession(session, "DetectOutlook2003");

			logger.Info("DetectOutlook2003 >>");
			// Products are looked up by upgrade code, and only the first match is examined.
			var products = ProductInstallation.GetRelatedProducts("{00110000-6000-11D3-8CFE-0050048383C9}");
            var product = products.FirstOrDefault();
			if (product == null)
			{
				logger.Info("Office 2003 not detected on this machine ...");
				session["OUTLOOK11_X86_INSTALLED"] = "0";
				return ActionResult.Success;
			}

			// The name match is case sensitive; a product without this feature counts as no
			// Outlook.
			var feature = product.Features.FirstOrDefault(fi => fi.FeatureName.Equals("OUTLOOKFiles"));
			if (feature == null)
			{
				logger.Info("Outlook 2003 not installed on this machine ...");
				session["OUTLOOK11_X86_INSTALLED"] = "0";
				return ActionResult.Success;
			}
				
			logger.Info("Outlook 2003 feature detected. State: [{0}]", feature.State);
			// Any state other than Absent counts as installed, so Local or Advertised both give
			// "1".
			session["OUTLOOK11_X86_INSTALLED"] = feature.State != InstallState.Absent ? "1" : "0";
			
			logger.Info("DetectOutlook2003 <<");
			return ActionResult.Success;
		}
    }
}
