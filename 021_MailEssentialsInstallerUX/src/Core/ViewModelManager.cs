/*
 * Finds and builds the view (a UserControl) for a view model type and attaches a view model as its
 * DataContext. GetViewFor(Type) first looks in a map and otherwise applies a naming rule, caching
 * what it finds. The generic overloads build on it. One attaches a given instance. The other
 * reuses a DataContext the view created itself, or makes one with CreateViewModel.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using MailEssentials.Logger;
using MailEssentials.Installer.UX.ViewModels;
using MailEssentials.Installer.UX.Views;

namespace MailEssentials.Installer.UX.Core
{
    public class ViewModelManager
    {
        public static System.Windows.Threading.Dispatcher UiDispatcher { get; set; }

        private static readonly ILogger Log = LogManager.GetLogger("ViewHostController");

        /// <summary>
        /// Seeded with four explicit pairs; the naming rule adds further entries at run time, so
        /// later lookups for the same type skip the assembly scan.
        /// </summary>
        private static readonly Dictionary<Type, Type> ViewModelMap = new Dictionary<Type, Type>
        {
            {typeof(LanguageSelectionViewModel), typeof(LanguageSelectionView)},
            {typeof(TaskProgressViewModel), typeof(TaskProgressView)},
            {typeof(ApplyFailureRestartViewModel), typeof(ApplyFailureRestartView)},
            {typeof(ApplyFailureViewModel), typeof(ApplyFailureView)},
        };


        public static UserControl GetViewFor(Type viewModelType)
        {
            Log.Info("Searching for [{0}] view", viewModelType);

            if (ViewModelMap.ContainsKey(viewModelType))
                return (UserControl)Activator.CreateInstance(ViewModelMap[viewModelType]);

            // Example: "FooViewModel" has length 12; removing the last 9 characters leaves "Foo",
            // and appending "View" gives "FooView".
            if (viewModelType.Name.EndsWith("ViewModel"))
            {
                string viewName = viewModelType.Name;
                viewName = viewName.Remove(viewName.Length - "ViewModel".Length);
                viewName += "View";

                // Only simple names are compared, so the first type in GetTypes order with that
                // name wins whatever its namespace; the cast below throws if that type is not a
                // UserControl.
                Type[] types = Assembly.GetExecutingAssembly().GetTypes();
                foreach (Type type in types)
                {
                    if (type.Name.Equals(viewName))
                    {
                        ViewModelMap[viewModelType] = type;
                        return (UserControl)Activator.CreateInstance(type);
                    }
                }
            }
            // Reached both when the name lacks the "ViewModel" suffix and when no type of the
            // derived name exists.
            throw new Exception("Unknown view for viewmodel type");
        }

        public static UserControl GetViewFor<T>(ViewModelBase<T> instance) where T : IViewModel, new()
        {
            UserControl userControl = GetViewFor(typeof(T));
            // Overwrites any DataContext the view set for itself.
            userControl.DataContext = instance;

            return userControl;
        }

        public static UserControl GetViewFor<T>(Action<T> initializer) where T : IViewModel, new()
        {
            UserControl userControl = GetViewFor(typeof(T));
            // A view whose constructor or XAML already created a T keeps that instance; the
            // initializer then only configures it.
            if (userControl.DataContext is T)
            {
                if (initializer != null)
                    initializer((T)userControl.DataContext);
            }
            else
            {
                userControl.DataContext = CreateViewModel(initializer);
            }

            return userControl;
        }

        public static T CreateViewModel<T>(Action<T> initializer) where T : IViewModel, new()
        {
            // default(T) is non-null only for a value type, so a struct T yields its default value
            // and a class T gets a new instance.
            T viewModel = default(T) != null ? default(T) : new T();

            if (initializer != null)
                initializer(viewModel);

            return viewModel;
        }
    }
}
