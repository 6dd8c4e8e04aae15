/*
 * Displays a message in a window; Init fills in the title and text and should run before the
 * window is shown.
 */
namespace SolbeTo.Views
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for ShowMessageDialog.xaml
    /// </summary>
    public partial class ShowMessageDialog : Window
    {
        public ShowMessageDialog()
        {
            this.InitializeComponent();
        }

        public void Init(string message, string title)
        {
            // Sets the title in two places: as the window caption and in the bar element.
            Title = title;
            BarTitle.Text = title;
            Text.Text = message;
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
