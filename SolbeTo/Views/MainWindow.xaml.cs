/*
 * Runs the main window: it collapses every tab item container, starts the view model once the
 * window loads, logs out when the dispatcher shuts down, and forwards key presses to the help
 * service. Window position and size are read from user settings before the window shows and
 * written back on closing, so both handlers rely on the same settings fields.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolbeTo.Properties;
using SolbeTo.Services;
using SolbeTo.ViewModels;

namespace SolbeTo.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // With no target type, this style is applied to each TabItem container the TabControl
            // generates, so the tab strip is hidden.
            var style = new Style();
            style.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
            this.TabControl.ItemContainerStyle = style;
            Loaded += OnLoaded;
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
        }

        private void Dispatcher_ShutdownStarted(object sender, System.EventArgs e)
        {
            if (DataContext is MainWindowViewModel vm)
            {
                vm.Logout();
            }
        }

        private async void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var vm = this.DataContext as MainWindowViewModel;
            if (vm != null)
            {
                await vm.Init();
            }
            // Unsubscribing means Init runs only on the first load; because it comes after the
            // await, an exception from Init leaves the handler attached.
            Loaded -= OnLoaded;
        }
        private void MainWindow_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        #endregion

        private void MainWindow_OnKeyDown(object sender, KeyEventArgs e)
        {
            HelpService.OnKeyDown(sender,e);
        }

        private void MainWindow_OnSourceInitialized(object sender, System.EventArgs e)
        {
            try
            {
                Top = Settings.Default.Top;
                Left = Settings.Default.Left;
                // Clamps to a minimum size: a saved height of 300 becomes 480, while a saved width
                // of 1200 stays 1200.
                Height = Settings.Default.Height < 480 ? 480 : Settings.Default.Height;
                Width = Settings.Default.Width < 900 ? 900 : Settings.Default.Width;
                if (Settings.Default.Maximized)
                {
                    WindowState = WindowState.Maximized;
                }
            }
            catch
            {
                // Any failure reading the settings falls back to a maximized window.
                WindowState = WindowState.Maximized;
            }
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                // While maximized, Top, Left, Height and Width describe the maximized area, so
                // RestoreBounds is saved to keep the normal size for the next launch.
                Settings.Default.Top = RestoreBounds.Top;
                Settings.Default.Left = RestoreBounds.Left;
                Settings.Default.Height = RestoreBounds.Height;
                Settings.Default.Width = RestoreBounds.Width;
                Settings.Default.Maximized = true;
            }
            else
            {
                Settings.Default.Top = Top;
                Settings.Default.Left = Left;
                Settings.Default.Height = Height;
                Settings.Default.Width = Width;
                Settings.Default.Maximized = false;
            }
            // Without Save, the values set above last only for this session.
            Settings.Default.Save();
        }
    }
}
