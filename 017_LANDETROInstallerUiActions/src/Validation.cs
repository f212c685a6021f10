/*
 * Checks values the user entered on installer dialogs before the install continues.
 * CheckAdminAddress tests ADMINEMAIL against a regular expression. IisVdirNames checks the
 * Configuration and RSS virtual directory names against each other, against a set of character and
 * length rules, and against the website selected through WEBSITENUMBER. Each writes '1' or '0'
 * into a result property, shows a message box with UIText-table text on failure, and returns
 * Success either way, so dialogs must read ADMINEMAILVALID or VIRTUALDIRISVALID to decide whether
 * to move on.
 */
using Microsoft.Deployment.WindowsInstaller;

namespace LANDETRO.Installer.UiActions
{
    using LANDETRO.Installer.Actions.Core;
    using IISVirtualDirectory;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>
    /// Installer 'UI thread' validation.
    /// </summary>
    public class Validation
    {
        /// <summary>
        /// Validate the administrator email address.
        /// </summary>
        /// <param name="session">The mods setup session.</param>
        /// <returns>MSI Install action result.</returns>
        [CustomAction]
        public static ActionResult CheckAdminAddress(Session session)
        {
            var messageText = Helper.GetUiText(session, "AdminEmailInvalid", "*Administrator's email address has an invalid format.");

            // The pattern is anchored at both ends, so the whole address must match: a local part,
            // '@', then either a bracketed dotted-number prefix or dot-separated name labels.
            Regex reGoodEmail = new Regex(@"^([\w-\.\'\&amp]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-\'\&amp]+)(\.[\w-\'\&amp]+)*))(\]?)$");

            if (reGoodEmail.IsMatch(session["ADMINEMAIL"]))
            {
                session["ADMINEMAILVALID"] = "1";
            }
            else
            {
                session["ADMINEMAILVALID"] = "0";
                MessageBox.Show(messageText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult IisVdirNames(Session session)
        {
            var logger = session.GetLogger("ValidateVirtualdirNames");
            logger.Info("Validating Virtual Directory Names ...");

            // WEBSITENUMBER holds the site id split out of the selected WEBSITE value; a
            // non-numeric value makes Convert.ToInt32 throw a FormatException.
            var websiteNumber = Convert.ToInt32(session["WEBSITENUMBER"]);

            var configurationvdir = session["VIRTUALDIR"];
            var rssvdir = session["RSSVIRTUALDIR"];

            logger.Info("Validating Virtual Directory Names [{0}[{1}][{2}]...", websiteNumber, configurationvdir, rssvdir);

            // Reset before any check so that each early return leaves the names marked invalid.
            session["VIRTUALDIRISVALID"] = "0";

            var errTitle = Helper.GetUiText(session, "VDirErrTitle", @"*Virtual Directory Error");

            // Case-insensitive, so 'Config' and 'CONFIG' count as the same name.
            if (configurationvdir.Equals(rssvdir, StringComparison.OrdinalIgnoreCase))
            {
                var errMsg = Helper.GetUiText(session, "VDirErrorSameDirs", "*The names for the Configuration and RSS Virtual Directories cannot be the same");
                MessageBox.Show(errMsg, errTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return ActionResult.Success;
            }

            logger.Info("Initializing IISVirDir ...");
            // Built only after the cheap same-name test and reused for both existence lookups.
            var virDir = new IISVirDir(false);
            
            var vdirs = new Dictionary<string, string>
            {
                { "Configuration", configurationvdir },
                { "RSS", rssvdir }
            };

            // Stops at the first failing name; the dictionary key fills the {0} placeholder so the
            // message says which directory is wrong.
            foreach (var item in vdirs)
            {
                var key = item.Key;
                var vdirName = item.Value;

                logger.Info("Checking [{0}]...", vdirName);

                if (string.IsNullOrEmpty(vdirName))
                {
                    var errMsg = Helper.GetUiText(session, "VDirErrorEmpty", @"*The names for the Configuration and RSS Virtual Directories cannot be the same");
                    MessageBox.Show(string.Format(errMsg, key), errTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return ActionResult.Success;
                }

                // Because this test runs before the alphanumeric one, a name containing a
                // character such as '/' gets the invalid-characters message instead.
                var invalidFilenameChars = Path.GetInvalidFileNameChars();
                
                // check for invalid characters
                if (invalidFilenameChars.Any(invalidChar => vdirName.IndexOf(invalidChar) != -1))
                {
                    var errMsg = Helper.GetUiText(session, "VDirErrorInvalidChars", "*The {0} Virtual Directory contains invalid characters");
                    MessageBox.Show(string.Format(errMsg, key), errTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return ActionResult.Success;
                }
                // Char.IsLetterOrDigit accepts Unicode letters and digits, so 'Config_1' fails on
                // the underscore while an accented letter passes.
                if (vdirName.Any(x => !Char.IsLetterOrDigit(x)))
                {
                    var errMsg = Helper.GetUiText(session, "VDirErrorAlphaNumericOnly", "*The {0} Virtual Directory supports only alphanumeric characters");
                    MessageBox.Show(string.Format(errMsg, key), errTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return ActionResult.Success;
                }
                // A 100-character name passes; 101 characters fails.
                if (vdirName.Length > 100)
                {
                    var errMsg = Helper.GetUiText(session, "VDirErrorTooLong", "*The {0} Virtual Directory you specified is too long");
                    MessageBox.Show(string.Format(errMsg, key), errTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return ActionResult.Success;
                }
                // Checked last so the site is only queried for names that passed every local rule.
                if (virDir.VirtualDirExists(websiteNumber, vdirName))
                {
                    var errMsg = Helper.GetUiText(session, "VDirErrorAlreadyExists", "*The {0} Virtual Directory you specified already exists");
                    MessageBox.Show(string.Format(errMsg, key), errTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return ActionResult.Success;
                }
            }

            session["VIRTUALDIRISVALID"] = "1";

            return ActionResult.Success;
        }
    }
}
