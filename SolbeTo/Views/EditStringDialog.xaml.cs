/*
 * Shows an editable text prompt. The caller fills it with SetText, shows the window, and after it
 * closes reads Result and the trimmed GetText. OK will not close on blank input unless
 * AllowEmptyValue is set.
 */
using System.Windows;
using System.Windows.Input;
using SolbeTo.Services;

namespace SolbeTo.Views
{
    /// <summary>
    /// Interaction logic for EditStringDialog.xaml
    /// </summary>
    public partial class EditStringDialog
    {
        public EditStringDialog()
        {
            InitializeComponent();
            // Points XAML bindings at the dialog's own properties.
            DataContext = this;
        }

        /// <summary>
        /// Only a validated OK sets this true. Closing any other way leaves it false.
        /// </summary>
        public bool Result { get; set; }
        public bool AllowEmptyValue { get; set; }

        public void SetText(string value, string title, string labelText, int maxLength)
        {
            Text.Text = value;
            Title = title;
            Label.Text = labelText;
            Text.MaxLength = maxLength;
        }

        public string GetText()
        {
            // Trimming makes whitespace-only input such as "   " count as empty in Ok_Click.
            return Text.Text.Trim();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            if (!AllowEmptyValue && string.IsNullOrEmpty(GetText()))
            {
                // The dialog stays open so the user can correct the value.
                Required.Visibility = Visibility.Visible;
                return;
            }

            Result = true;
            Close();
        }

        private void EditStringDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            HelpService.OnKeyDown(sender, e);
        }
    }
}
