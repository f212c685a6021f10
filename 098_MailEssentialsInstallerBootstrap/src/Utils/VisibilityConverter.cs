/*
 * Converter that is itself a list of values. A bound value found in the list gives Visible; any
 * other value gives Hidden, or Collapsed when CollapseInstead is set. Null gives null, and
 * ConvertBack always returns null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace MailEssentials.Installer.Bootstrapper.MainInstall.Utils
{
    public class VisibilityConverter : List<object>, System.Windows.Data.IValueConverter
    {
        public bool CollapseInstead { get; set; }

        public VisibilityConverter()
        {
        }
        
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            if (Contains(value))
                return Visibility.Visible;


            if (CollapseInstead)
                return Visibility.Collapsed;

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
