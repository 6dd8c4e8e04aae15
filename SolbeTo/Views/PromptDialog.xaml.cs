/*
 * Prompts for text and, on a match with a fixed value, raises a static flag that callers read
 * after the dialog closes.
 */
namespace SolbeTo.Views
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for PromptDialog.xaml
    /// </summary>
    public partial class PromptDialog
    {
        public PromptDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static and only ever set to true here, so once raised it stays raised for later readers.
        /// </summary>
        public static bool IsAdminForced { get; set; }

        private void BtnOk_Click(
            object sender,
            RoutedEventArgs e)
        {
            if (InputTextBox.Text == "<ADMIN_PASSWORD>")
            {
                IsAdminForced = true;
                DialogResult = true;
            }

            this.Close();
        }

        private void BtnCancel_Click(
            object sender,
            RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
