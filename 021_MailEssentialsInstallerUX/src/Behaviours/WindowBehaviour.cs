using System.ComponentModel.Design.Serialization;
using System.Windows;
using System.Windows.Input;
using MailEssentials.Logger;

namespace MailEssentials.Installer.UX.Behaviours
{
    /// <summary>
    /// Window behaviours for closing.
    /// </summary>
    public static class WindowBehaviour
    {
        public static ILogger Log = LogManager.GetLogger("Behaviours");

        /// <summary>
        /// OnClosing attached property, used to wire up a window's Closing
        /// event to an ICommand.
        /// </summary>
        public static readonly DependencyProperty OnClosingProperty =
            DependencyProperty.RegisterAttached(
            "OnClosing",
            typeof(ICommand),
            typeof(WindowBehaviour),
            new FrameworkPropertyMetadata((depo, args) =>
            {
                var command = (ICommand)args.NewValue;
                var element = ((Window)depo);
                element.Closing += (sender, args2) =>
                {
                    if (command == null) return;

                    command.Execute(args2);
                };
            }));

        /// <summary>
        /// Setter for OnClosingProperty
        /// </summary>
        /// <param name="element"></param>
        /// <param name="value"></param>
        public static void SetOnClosing(DependencyObject element, ICommand value)
        {
            element.SetValue(OnClosingProperty, value);
        }

        /// <summary>
        /// Getter for OnClosingProperty
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public static ICommand GetOnClosing(DependencyObject element)
        {
            return (ICommand)element.GetValue(OnClosingProperty);
        }
    }
}
