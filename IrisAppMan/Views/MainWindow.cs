/*
 * Shell window code-behind. It hides the tab headers, signals a successful login once the window
 * has loaded, logs out when the dispatcher begins shutting down, ends the application when the
 * window unloads, and sends key presses to HelpService.
 */
using System.Windows;
using IrisAppMan.ViewModels;
using IrisAppMan.Services;
using System.Windows.Input;

namespace IrisAppMan.Views
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            // The item container style collapses every TabItem header.
            var style = new Style();
            style.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            TabControl.ItemContainerStyle = style;

            Loaded += OnLoaded;
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        private void Dispatcher_ShutdownStarted(object sender, System.EventArgs e)
        {
            if (DataContext is MainWindowViewModel vm)
            {
                // Runs as the dispatcher starts shutting down, so logout happens on any path that
                // shuts down the application.
                vm.Logout();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (DataContext is MainWindowViewModel vm)
            {
                vm.LoginSuccess();
            }

            // Unsubscribing means a later Loaded event, such as after reparenting, does not call
            // LoginSuccess again.
            Loaded -= OnLoaded;
        }

        private void MainWindow_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void MainWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            HelpService.OnKeyDown(sender, e);
        }
    }
}
