/*
 * Two-way converter that binds one boolean option to one enum value. Convert reports whether the
 * bound value matches the parameter, and ConvertBack turns true back into that enum value.
 */
using System;
using System.Windows.Data;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    public class EnumToBooleanValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (parameter == null)
                return false;

            if (parameter is string)
            {
                // A string parameter is compared with the enum's name, case-sensitively, e.g.
                // value Red with parameter "Red" gives true and with "red" gives false.
                if (value.ToString().Equals(parameter))
                    return true;
            }
            else if (value.Equals(parameter))
            {
                return true;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var useValue = (bool)value;
            if (useValue == false)
                return Binding.DoNothing;

            if (parameter is string)
            {
                return Enum.Parse(targetType, parameter.ToString());
            }

            return parameter;
        }
    }
}
