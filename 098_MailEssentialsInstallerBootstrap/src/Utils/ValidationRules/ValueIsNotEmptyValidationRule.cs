/*
 * Rejects a bound value that is null, empty or only white space. The value is read from the
 * BindingExpression supplied at the post-update step.
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils.ValidationRules
{
    public class ValueIsNotEmptyValidationRule : PostUpdateValueValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            var bindingExpression = value as BindingExpression;
            if (bindingExpression != null)
            {
                var parameterValue = bindingExpression.GetValue<string>(bindingExpression.DataItem);
                
                // White space counts as empty, so a value of three spaces fails with Empty string.
                if (string.IsNullOrWhiteSpace(parameterValue))
                    return new ValidationResult(false, "Empty string");

                return ValidationResult.ValidResult;
            }

            // default behavior: do not validate this case
            return ValidationResult.ValidResult;
        }
    }
}
