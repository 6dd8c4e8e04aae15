/*
 * Code-behind for the database connection dialog, driven by a ConnectionStringDialogViewModel. The
 * combo box entries added in the constructor are read back only by position in
 * DatabaseTypes_OnSelectionChanged, which turns the chosen index into the view model's type flags.
 * OK awaits the view model's Save and closes only on success. Cancel only raises a flag on the
 * view model. Clicking the error text shows the full message in a message box.
 */
using System.Windows;
using System.Windows.Input;
using SolbeTo.ViewModels;

namespace SolbeTo.Views
{
    /// <summary>
    /// Interaction logic for ConnectionStringDialog.xaml
    /// </summary>
    public partial class ConnectionStringDialog : Window
    {
        public ConnectionStringDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handlers below cast DataContext to ConnectionStringDialogViewModel, so this is the
        /// constructor they rely on; the parameterless one leaves DataContext for the caller to
        /// set.
        /// </summary>
        public ConnectionStringDialog(ConnectionStringDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The order of these four entries is the contract with the switch in
            // DatabaseTypes_OnSelectionChanged; reordering or inserting one changes which flags
            // each choice sets.
            DatabaseTypes.Items.Add("SQL Azure");
            DatabaseTypes.Items.Add("SQL Server");
            DatabaseTypes.Items.Add("SQL Server, Integrated security");
            DatabaseTypes.Items.Add("Custom connection string");
        }

        private async void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            // When Save returns false the dialog stays open, leaving the view model to report the
            // problem, for example through ErrorMessage.
            var ok = await ((ConnectionStringDialogViewModel)DataContext).Save();
            if (ok)
            {
                DialogResult = true;
                Close();
            }
        }

        private void ErrorMessage_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (ConnectionStringDialogViewModel)DataContext;
            // Does nothing when there is no message or when the application has no main window,
            // whose title is used as the box caption.
            if (string.IsNullOrEmpty(viewModel.ErrorMessage)) return;
            if (Application.Current.MainWindow != null)
                MessageBox.Show(viewModel.ErrorMessage, Application.Current.MainWindow.Title);
        }

        private void ShowPassword_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewPassword.Visibility = Visibility.Visible;
        }

        private void ShowPassword_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewPassword.Visibility = Visibility.Collapsed;
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (ConnectionStringDialogViewModel)DataContext;
            // Only records the cancellation on the view model; this handler itself does not close
            // the window.
            viewModel.Cancelled = true;
        }

        private void DatabaseTypes_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var viewModel = (ConnectionStringDialogViewModel)DataContext;
            // Index 2 sets both SqlServer and UseIntegratedSecurity, so it differs from index 1
            // only in the security flag; each case leaves exactly one of SqlAzureType, SqlServer
            // and UseCustomConnectionString true. With no selection (index -1) no case matches and
            // the flags are left as they were.
            switch (DatabaseTypes.SelectedIndex)
            {
                case 0:
                    viewModel.SqlAzureType = true;
                    viewModel.SqlServer = false;
                    viewModel.UseIntegratedSecurity = false;
                    viewModel.UseCustomConnectionString=false;
                    break;
                case 1:
                    viewModel.SqlAzureType = false;
                    viewModel.SqlServer = true;
                    viewModel.UseIntegratedSecurity = false;
                    viewModel.UseCustomConnectionString = false;
                    break;
                case 2:
                    viewModel.SqlAzureType = false;
                    viewModel.SqlServer = true;
                    viewModel.UseIntegratedSecurity = true;
                    viewModel.UseCustomConnectionString = false;
                    break;
                case 3:
                    viewModel.SqlAzureType = false;
                    viewModel.SqlServer = false;
                    viewModel.UseIntegratedSecurity = false;
                    viewModel.UseCustomConnectionString = true;
                    break;
            }
            // Any earlier error is cleared on every selection change, including when no case
            // matched.
            viewModel.ErrorMessage = string.Empty;
        }
    }
}
