/*
 * Window showing the result text of a CSV export, with a button that opens the output folder.
 * SetText stores the folder path, so it has to run before the open button can do anything useful.
 * OK, Escape and Return all just hide the window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

namespace SolbeTo.Views
{
    /// <summary>
    /// Interaction logic for ExportToCsvSummary.xaml
    /// </summary>
    public partial class ExportToCsvSummary : Window
    {
        private string _folder;

        public ExportToCsvSummary()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        public void SetText(string text, string folder)
        {
            // Remembered only for OpenOutputButton_Click; until this runs _folder is null.
            _folder = folder;
            Summary.Text = text;
        }

        private void ExportToCsvSummary_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Hide();
            }
            if (e.Key == Key.Return)
            {
                Ok_Click(this, null);
            }
        }

        private void OpenOutputButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The folder path is handed to Process.Start, and any exception it raises, such as
                // for a null or missing path, is swallowed so the summary stays on screen.
                Process.Start(_folder);
            }
            catch
            {
            }
        }
    }
}
