/*
 * Import helpers that replace missing values: a null object becomes a new instance, defaulted
 * through its own SetDefaultValue when it has one, and a null nullable struct becomes a given
 * default.
 */
namespace SelraNix.Configuration.ImportExport
{
    public class DefaultSetterHelper
    {
        /// <summary>
        /// An existing instance is returned as is; SetDefaultValue runs only on a newly created
        /// one.
        /// </summary>
        internal static T SetDefaultValueUsingInterface<T>(T currentValue) where T : IDefaultSetter, new()
        {
            if (currentValue == null)
            {
                currentValue = new T();
                currentValue.SetDefaultValue();
            }

            return currentValue;
        }

        internal static T SetDefaultValue<T>(T currentValue) where T : new()
        {
            if (currentValue == null)
            {
                currentValue = new T();
            }

            return currentValue;
        }

        /// <summary>
        /// For example, (null, false) returns false and (true, false) returns true.
        /// </summary>
        internal static T SetNullableDefaultValue<T>(T? currentValue, T defaultValue) where T : struct
        {
            if (currentValue == null)
            {
                return defaultValue;
            }
            else
            {
                return (T)currentValue;
            }
        }
    }
}
