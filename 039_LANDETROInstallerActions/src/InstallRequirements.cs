using System;
using System.Linq;
using System.ServiceProcess;
using LANDETRO.Installer.Actions.Core;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
namespace LANDETRO.Installer.Actions
{
    /// <summary>
    /// Contains all requirements related operations
    /// </summary>
    public class InstallRequirements
    {
        /// <summary>
        /// Used when there is not a condition set to evaluate
        /// </summary>
        private const string TagNa = "<na>";

        /// <summary>
        /// Registry key present when WCF HTTP Activation is installed
        /// </summary>
        private const string WcfHttpActivationKey = "Software\\Microsoft\\NET Framework Setup\\NDP\\v3.0\\Setup\\Windows Communication Foundation\\HTTPActivation\\";

        /// <summary>
        /// Create needed views for the installer to use
        /// </summary>
        /// <param name="session">Current installer session</param>
        /// <param name="listBoxesView">View for accessing ListBox table</param>
        /// <param name="installRequirementsView">View for accessing installRequirements Table</param>
        private static void CreateViews(Session session, out View listBoxesView, out View installRequirementsView)
        {
            var installRequirementsTable = session.Database.Tables["InstallRequirements"];
            string installIt = installRequirementsTable.SqlSelectString;

            session.Log($"EvaluateInstallRequirements: SQL: {installIt}");

            listBoxesView = session.Database.OpenView("SELECT * FROM ListBox");
            listBoxesView.Execute();

            installRequirementsView = session.Database.OpenView(installIt);
            installRequirementsView.Execute();
        }

        /// <summary>
        /// Logs the install requirement
        /// </summary>
        /// <param name="session">Current installer session</param>
        /// <param name="conditions">Conditions to be met</param>
        /// <param name="productCode">Product code to check for</param>
        /// <param name="evaluateCondition">Condition that must be true for conditions to be evaluated</param>
        private static void LogInstallRequirements(Session session,
            string conditions,
            string productCode,
            string evaluateCondition)
        {
            session.Log($"EvaluateInstallRequirements: Install Requirement ( {(string.IsNullOrWhiteSpace(conditions) ? TagNa : conditions)} / {(string.IsNullOrWhiteSpace(productCode) ? TagNa : productCode)} / {(string.IsNullOrWhiteSpace(evaluateCondition) ? TagNa : evaluateCondition)})");
        }

        /// <summary>
        /// Checks if the conditions are met
        /// </summary>
        /// <param name="session">Current installer session</param>
        /// <param name="conditions">Conditions to be met</param>
        /// <param name="productCode">Product code to check for</param>
        /// <returns></returns>
        private static bool CheckConditionsMet(Session session, string conditions, string productCode)
        {
            bool met = true;

            if (!string.IsNullOrWhiteSpace(conditions))
            {
              met = CheckConditionMetWhenDefined(session, conditions);
            }
            else if (!string.IsNullOrWhiteSpace(productCode))
            {
              met = CheckConditionMetWhenNotDefined(session, productCode);
            }

            return met;
        }

      /// <summary>
      /// Check if condition met when not defined
      /// </summary>
      /// <param name="session">Current installer session</param>
      /// <param name="productCode">Product code condition</param>
      /// <returns></returns>
      private static bool CheckConditionMetWhenNotDefined(Session session, string productCode)
      {
          bool met = false;

          try
          {
              var productCodesToCheck = productCode.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries)
                  .Select(Guid.Parse).ToList();

              session.Log($"EvaluateInstallRequirements:  Found {productCodesToCheck.Count} product codes");
              foreach (var code in productCodesToCheck)
              {
                  session.Log($"EvaluateInstallRequirements:   Checking {code}");
                  var detectedProducts = ProductInstallation
                      .GetProducts(code.ToString("B"), "s-1-1-0", UserContexts.All)
                      .ToList();

                  session.Log($"EvaluateInstallRequirements:   Detected ({detectedProducts.Count}), checking if installed");

                  met = detectedProducts.FirstOrDefault(x => x.IsInstalled) != null;

                  session.Log($"EvaluateInstallRequirements: ({code.ToString()}) Installed? ({met})");

                  if (met) break;
              }
          }
          catch (Exception ex)
          {
              session.Log(
                  $"EvaluateInstallRequirements:  Invalid product code entries in InstallRequirements table: {ex}");
          }

          return met;
      }

      /// <summary>
      /// Check if condition met when defined
      /// </summary>
      /// <param name="session">Current installer session</param>
      /// <param name="conditions">Conditions</param>
      /// <returns></returns>
      private static bool CheckConditionMetWhenDefined(Session session, string conditions)
      {
          session.Log("EvaluateInstallRequirements:  Evaluating condition ...");
          return session.EvaluateCondition(conditions);
      }

        /// <summary>
        /// Sets the requirements as not met.
        /// </summary>
        /// <param name="tellMeMore">The tell me more.</param>
        /// <param name="description">The description.</param>
        /// <param name="listBoxesView">The list boxes view.</param>
        /// <param name="order">The order.</param>
        /// <returns></returns>
        private static bool SetRequirementsNotMet(string tellMeMore, string description, View listBoxesView, ref int order)
        {
            const bool met = false;

            // Record structure must match that of the ListBox table in the MSI
            Record items = new Record(4);
            items[1] = "INSTALLREQUIREMENTS";
            items[2] = ++order;
            items[3] = string.IsNullOrWhiteSpace(tellMeMore) ? $"0;{description};{order}" : $"1;{tellMeMore};{order}";
            items[4] = description;

            // Insert records to display
            listBoxesView.Modify(ViewModifyMode.InsertTemporary, items);
            return met;
        }

        /// <summary>
        /// Logs the invocation of the callhome api for requirements evaluation
        /// </summary>
        /// <param name="session">Current installer session</param>
        /// <param name="allRequirementsMet">A bool indicating whether all requirements were met</param>
        /// <returns>string</returns>
        private static string LogInvokeCallHome(Session session, bool allRequirementsMet)
        {
            session.Log("Invoking call home on requirements check");
            return $"{session["BUILD"]};{session["VersionNT"]}:{session["MsiNTProductType"]};{(allRequirementsMet ? "2" : "1")}";
        }

        /// <summary>
        /// Gets the installer GUID for passing into the callhome api
        /// </summary>
        /// <param name="session">Current installer session</param>
        /// <returns>Guid</returns>
        private static Guid GetInstallId(Session session)
        {
            Guid installId = Guid.Empty;
            if (!string.IsNullOrWhiteSpace(session["LANDETRO_UNIQUEID"]))
            {
                Guid.TryParse(session["LANDETRO_UNIQUEID"], out installId);
            }
            return installId;
        }

        /// <summary>
        /// Creates the callhome object
        /// </summary>
        /// <param name="value">Message value</param>
        /// <param name="installId">Install ID for the current installer</param>
        /// <returns>CallHome</returns>
        private static CallHome GetCallHome(string value, Guid installId)
        {
            return new CallHome(CallHomeType.ProductRequirements, value) { InstallId = installId };
        }

        /// <summary>
        /// Sets the leadid for the call to the API
        /// </summary>
        /// <param name="session">Current installer session</param>
        /// <param name="callHome">Callhome object have leadid set into it</param>
        private static void SetCallHomeLeadId(Session session, CallHome callHome)
        {
            if (!string.IsNullOrWhiteSpace(session["INSTANCE_ID"]))
            {
                Guid leadId;
                if (Guid.TryParse(session["INSTANCE_ID"], out leadId)) callHome.LeadId = leadId;
            }
            else
            {
                callHome.LeadId = null;
            }
        }

        /// <summary>
        /// Checks the given registry view for the WCF HTTP Activation key
        /// </summary>
        /// <param name="session">Current installer session</param>
        /// <param name="registryView">Registry view to look in</param>
        private static void DetectWcfHttpActivation(Session session, RegistryView registryView)
        {
            session.Log("CheckFeatureInstalled: Detecting WCF HTTP Activation");
            RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            try
            {
                using (var key = baseKey.OpenSubKey(WcfHttpActivationKey))
                {
                    if (key != null)
                    {
                        session.Log("CheckFeatureInstalled: WCF HTTP Activation registry key exists.");
                        session["NETFX_WCF_HTTP_ACTIVATION"] = "1";
                    }
                    else
                    {
                        session.Log("CheckFeatureInstalled: WCF HTTP Activation registry key does not exist.");
                        session["NETFX_WCF_HTTP_ACTIVATION"] = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                session.Log($"CheckFeatureInstalled: WCF HTTP Activation registry key was not retrieved. Exception thrown: {ex}");
                session["NETFX_WCF_HTTP_ACTIVATION"] = "0";
            }
            finally
            {
                baseKey.Dispose();
            }
        }

        #region Event Handlers

        /// <summary>
        /// Attempts to detect the presence of the W3SVC (World Wide Web Publishing Service)
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult DetectW3Svc(Session session)
        {
            session.Log($"CheckServiceInstalled: Detecting W3SVC");
            try
            {
                using (var service = new ServiceController("W3SVC"))
                {
                    session.Log($"CheckServiceInstalled: Service controller for 'W3SVC' retrieved, status [{service.Status}]");
                    session["NOWWW"] = "0";
                }
            }
            catch (Exception ex)
            {
                session.Log($"Exception suppressed {ex}");
                session.Log($"CheckServiceInstalled: Service controller for 'W3SVC' was not retrieved, service NOT present");
                session["NOWWW"] = "1";
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Attempt to detect the presence of the SMTPSVC (SMTP Service)
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult DetectSmtpService(Session session)
        {
            session.Log($"CheckServiceInstalled: Detecting SMTPSVC");

            try
            {
                using (var service = new ServiceController("SMTPSVC"))
                {
                    session.Log($"CheckServiceInstalled: Service controller for 'SMTPSVC' retrieved, status [{service.Status}]");
                    session["NOSMTP"] = "0";
                }
            }
            catch (Exception ex)
            {
                session.Log($"Exception suppressed {ex}");
                session.Log($"CheckServiceInstalled: Service controller for 'SMTPSVC' was not retrieved, service NOT present");
                session["NOSMTP"] = "1";
            }

            return ActionResult.Success;
        }

        /// <summary>
        /// Evaluates the install requirements
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult EvaluateInstallRequirements(Session session)
        {
            session.Log("EvaluateInstallRequirements: Evaluating Installation Requirements");
            if (!session.Database.Tables.Contains("InstallRequirements"))
            {
                session.Log("EvaluateInstallRequirements: InstallRequirements table is missing, requirements won't be evaluated");
                return ActionResult.NotExecuted;
            }

            View listBoxesView = null;
            View installRequirementsView = null;

            try
            {
            CreateViews(session, out listBoxesView, out installRequirementsView);

            bool allRequirementsMet = true;
            int order = 0;
            Record record;
            while ((record = installRequirementsView.Fetch()) != null)
            {
                var conditions = record.GetString("conditions");
                var productCode = record.GetString("productcode");
                var evaluateCondition = record.GetString("evaluatecondition");
                var description = record.GetString("description");
                var tellMeMore = record.GetString("tellmemore");

                if (string.IsNullOrWhiteSpace(evaluateCondition)) evaluateCondition = "1";

                LogInstallRequirements(session, conditions, productCode, evaluateCondition);
                try
                {
                    bool evaluatedOn = session.EvaluateCondition(evaluateCondition);

                    if (!evaluatedOn)
                    {
                        session.Log("EvaluateInstallRequirements:  Skipping, evaluation condition not met");
                        continue;
                    }

                    bool isMet = CheckConditionsMet(session, conditions, productCode);

                    if (!isMet)
                    {
                        allRequirementsMet = SetRequirementsNotMet(tellMeMore, description, listBoxesView, ref order);
                    }

                    session.Log($"EvaluateInstallRequirements:  Requirement met ? {isMet}");
                }
                catch (Exception ex)
                {
                    session.Log($"EvaluateInstallRequirements: {conditions}, {description}, met: Error ({ex.ToString()})");
                }
            }

            session["INSTALLREQUIREMENTSPRESENT"] = allRequirementsMet ? "1" : "0";

            string retValue = LogInvokeCallHome(session, allRequirementsMet);
            Guid installId = GetInstallId(session);
            CallHome callHome = GetCallHome(retValue, installId);
            SetCallHomeLeadId(session, callHome);
            callHome.Execute();
            return ActionResult.Success;
            }
            finally
            {
                listBoxesView?.Close();
                installRequirementsView?.Close();
            }
        }

        /// <summary>
        /// Detects WCF HTTP Activation in the 64-bit registry
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult DetectWCFHTTPActivation64(Session session)
        {
            DetectWcfHttpActivation(session, RegistryView.Registry64);
            return ActionResult.Success;
        }

        /// <summary>
        /// Detects WCF HTTP Activation in the 32-bit registry
        /// </summary>
        /// <param name="session">The session.</param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult DetectWCFHTTPActivation32(Session session)
        {
            DetectWcfHttpActivation(session, RegistryView.Registry32);
            return ActionResult.Success;
        }
        #endregion
    }
}
