/*
 * Maps a bool binding source to one of two configurable objects and maps a target value back to a
 * bool; input that is not a bool, including null, converts to null.
 */
using System;
using System.Windows.Data;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    public class BoolToValueConverter : IValueConverter
    {
        public object TrueValue { get; set; }

        public object FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return (bool)value ? TrueValue : FalseValue;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only a value equal to TrueValue converts back to true, so FalseValue, null or any
            // unrelated object all become false.
            return Equals(value, TrueValue);
        }
    }
}
