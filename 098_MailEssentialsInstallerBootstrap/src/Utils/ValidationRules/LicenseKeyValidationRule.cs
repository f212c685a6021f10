/*
 * Accepts a license key only when it is non-empty, is not the word evaluation in any letter case,
 * and the resolved licensing service runs on it without throwing.
 */
using System;
using System.Windows.Controls;
using MailEssentials.Utilities;
using System.Globalization;
namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils.ValidationRules
{
    public class LicenseKeyValidationRule : ValidationRule
    {
        /// <summary>
        /// Validates value
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {              
            var stringValue = value as string;

            if (string.IsNullOrEmpty(stringValue))
                return new ValidationResult(false, null);

            if ("evaluation".Equals(stringValue, StringComparison.OrdinalIgnoreCase))
                return new ValidationResult(false, null);


            try
            {
                // Ask Unicorn to attempt to activate the key and disregard the result
                var licensing = InstallerCore.Container.Resolve<ILicensingService>();
                // The call's return value is ignored, so whether the key is valid depends only on
                // whether this call throws.
                licensing.Execute(85, stringValue);
                return new ValidationResult(true, null);
            }
            catch (Exception ex)
            {
                // On failure the exception goes to the console, and the key is reported invalid
                // with no error content.
                Console.WriteLine(ex);
                return new ValidationResult(false, null);
            }
        }
    }
}
