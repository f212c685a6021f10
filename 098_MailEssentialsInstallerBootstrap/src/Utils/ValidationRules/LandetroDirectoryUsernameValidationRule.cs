/*
 * Checks a bound username. The text arrives either as a plain string or, once the source has
 * updated, through the BindingExpression that WPF passes in. Empty text passes. Otherwise a domain
 * prefix is refused, and an address must have exactly one @ with text on each side.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;
using System.Linq;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils.ValidationRules
{
    public class LandetroDirectoryUsernameValidationRule : PostUpdateValueValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string textValue;

            if ((textValue = value as string) != null)
            {
                // When called directly can still operate on the given value
                if (string.IsNullOrEmpty(textValue))
                    return ValidationResult.ValidResult;

                return ValidateUsernameValue(textValue);
            }

            // The base class validates at the UpdatedValue step, so WPF passes the
            // BindingExpression itself, and the text is read back from its DataItem.
            var bindingExpression = value as BindingExpression;
            if (bindingExpression != null)
            {
                textValue = bindingExpression.GetValue<string>(bindingExpression.DataItem);
                if (string.IsNullOrEmpty(textValue))
                    return ValidationResult.ValidResult;

                return ValidateUsernameValue(textValue);
            }

            // Any other type, null included, passes.
            return ValidationResult.ValidResult;
        }

        /// <summary>
        /// Ensures the username input has no backslash and is only UPN or just a base accountname 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static ValidationResult ValidateUsernameValue(string value)
        {
            if (value.Contains('\\'))
                return new ValidationResult(false, "No domain allowed");

            if (value.Contains('@'))
            {
                var split = value.Split('@');
                // a@b splits into two parts and passes. a@b@c gives three parts and fails, and @b
                // gives an empty first part and fails.
                if (split.Length != 2)
                    return new ValidationResult(false, "Invalid address found");

                if (split.Any((x) => x.Length == 0))
                    return new ValidationResult(false, "Invalid address found");

                return ValidationResult.ValidResult;
            }

            return ValidationResult.ValidResult;
        }
    }
}
