/*
 * Code-behind for a dialog that records the user's choice on its view model, true for send and
 * false for cancel, then closes the window; key presses go to HelpService.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Input;
using SolbeTo.Services;
using SolbeTo.ViewModels;

namespace SolbeTo.Views
{
    /// <summary>
    /// Interaction logic for NewLicencesDialog.xaml
    /// </summary>
    public partial class NewLicencesDialog
    {
        public NewLicencesDialog()
        {
            InitializeComponent();
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            // With any other DataContext, Result is left untouched but the window still closes.
            if (this.DataContext is NewLicencesDialogViewModel viewModel)
            {
                viewModel.Result = true;
            }

            // Result is set before closing, so code reading it after the window closes sees the
            // choice.
            this.Close();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is NewLicencesDialogViewModel viewModel)
            {
                viewModel.Result = false;
            }
            this.Close();
        }

        private void NewLicencesDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            HelpService.OnKeyDown(sender, e);
        }
    }
}
