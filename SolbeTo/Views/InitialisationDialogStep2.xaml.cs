/*
 * Second setup step, where the user picks a database kind and enters connection details held by
 * the ConnectionStringDialogViewModel passed in as DataContext. Choosing an entry in the list
 * turns its index into the view model's four type flags. OK closes with a true dialog result only
 * when the view model's Save reports success. Clicking the error text repeats the view model's
 * message in a message box.
 */
using SolbeTo.Services;
using SolbeTo.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolbeTo.Views
{
    public partial class InitialisationDialogStep2
    {
        public InitialisationDialogStep2(ConnectionStringDialogViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The order of these entries is the order the switch in
            // DatabaseTypes_OnSelectionChanged expects, so inserting or reordering items changes
            // which flags each entry sets.
            DatabaseTypes.Items.Add("SQL Azure");
            DatabaseTypes.Items.Add("SQL Server");
            DatabaseTypes.Items.Add("SQL Server, Integrated security");
            DatabaseTypes.Items.Add("Custom connection string");
        }

        private void InitialisationDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            HelpService.OnKeyDown(sender, e);
        }

        private async void Ok_Click(object sender, RoutedEventArgs e)
        {
            // When Save returns false the window stays open so the user can correct the input.
            if (await ((ConnectionStringDialogViewModel) DataContext).Save())
            {
                DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Only marks the view model; this handler does not close the window itself.
        /// </summary>
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            ((ConnectionStringDialogViewModel) DataContext).Cancelled = true;
        }

        private void ShowPassword_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewPassword.Visibility = Visibility.Visible;
        }

        private void ShowPassword_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewPassword.Visibility = Visibility.Hidden;
        }

        private void DatabaseTypes_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var viewModel = (ConnectionStringDialogViewModel) DataContext;

            // Each case sets all four flags, so no earlier choice lingers; for example, index 2
            // gives SqlServer and UseIntegratedSecurity true and the other two false. An index of
            // -1 matches no case and leaves the flags as they were.
            switch (DatabaseTypes.SelectedIndex)
            {
                case 0:
                    viewModel.SqlAzureType = true;
                    viewModel.SqlServer = false;
                    viewModel.UseIntegratedSecurity = false;
                    viewModel.UseCustomConnectionString = false;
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

            // Cleared on every selection change, including one that matched no case.
            viewModel.ErrorMessage = string.Empty;
        }

        private void ErrorMessage_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (ConnectionStringDialogViewModel) DataContext;

            if (string.IsNullOrEmpty(viewModel.ErrorMessage))
            {
                return;
            }

            if (Application.Current.MainWindow != null)
            {
                MessageBox.Show(viewModel.ErrorMessage, Application.Current.MainWindow.Title);
            }
        }
    }
}
