using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using SolbeTo.Services;

namespace SolbeTo.Views
{
    /// <summary>
    ///     Interaction logic for AboutPage.xaml
    /// </summary>
    public partial class AboutPage : Window
    {
        public AboutPage()
        {
            InitializeComponent();
            AppNameCopyright.Text = string.Format("© {0} Sample Vendor Corp",
                DateTime.Now.Year);
            // FileVersion is read from the executing assembly file's Win32 version resource, not
            // from AssemblyVersion, and is null if that resource has none.
            var fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            AppVersion.Text = fvi.FileVersion;
        }

        private void AnyLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var ps = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(ps);

            // Marking the event handled ends routing once the URI has been launched.
            e.Handled = true;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void AboutPage_OnKeyDown(object sender, KeyEventArgs e)
        {
            HelpService.OnKeyDown(sender, e);
        }
    }
}
