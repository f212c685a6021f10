using System;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    public static class BindingExpressionExtensions
    {
        /// <summary>
        /// Gets the bound value of a <see cref="BindingExpression"/> 
        /// </summary>
        /// <typeparam name="T">Type of the value</typeparam>
        /// <param name="expression">The <see cref="BindingExpression"/> from which to retrieve the value</param>
        /// <param name="dataItem">The data item to evalaute the expression against</param>
        /// <returns>The bound value</returns>
        public static T GetValue<T>(this BindingExpression expression, object dataItem)
        {
            if (expression == null || dataItem == null)
                return default(T);

            // Split into property levels:
            var propertyPath = expression.ParentBinding.Path.Path;
            var levels = propertyPath.Split('.');

            object current = dataItem;
            Type currentType = null;
            for (int i = 0; i < levels.Length; i++)
            {
                // Lookup the property type on the current type
                currentType = current.GetType();
                var propInfo = currentType.GetProperty(levels[i]);
                if (propInfo == null)
                {
                    current = null;
                    break;
                }

                // Retrieve the value of the property
                current = propInfo.GetValue(current, null);

                // If we reached a null value, well, just return default
                if (current == null)
                    break;
            }

            return current == null ? default(T) : (T)current;
        }
    }
}
