using System.Windows.Controls;
using System.Windows.Data;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils.ValidationRules
{
    /// <summary>
    /// Applies validation rules only after a BindingExpression was already updated
    /// </summary>
    public abstract class PostUpdateValueValidationRule : ValidationRule
    {
        protected PostUpdateValueValidationRule()
            : base(ValidationStep.UpdatedValue, true)
        {
        }
    }
}
