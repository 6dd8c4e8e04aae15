/*
 * Dialog that lets the user pick which data sets to export to CSV. Each of the five check boxes
 * mirrors its state into a public bool through its Checked and Unchecked handlers, and checking
 * any box hides the validation error. OK requires at least one box to be checked, then sets
 * Accepted and hides. Because the dialog hides rather than closes, the caller can still read
 * Accepted and the Export flags after it is dismissed.
 */
using System.Windows;
using System.Windows.Input;
using SolbeTo.Properties;

namespace SolbeTo.Views
{
    /// <summary>
    /// Interaction logic for ExportToCsvDialog.xaml
    /// </summary>
    public partial class ExportToCsvDialog : Window
    {
        public ExportToCsvDialog()
        {
            InitializeComponent();
        }

        public bool ExportAccessions { get; set; }

        public bool ExportItems { get; set; }

        public bool ExportImages { get; set; }

        public bool ExportTasks { get; set; }

        public bool ExportInspections { get; set; }

        /// <summary>
        /// True only after a successful OK; Cancel and Escape set it to false.
        /// </summary>
        public bool Accepted { get; set; }

        private void Accessions_OnChecked(object sender, RoutedEventArgs e)
        {
            ExportAccessions = true;
            // A box is now checked, so the "nothing selected" error shown by Ok_Click no longer
            // applies.
            Error.Visibility = Visibility.Collapsed;
        }

        private void Accessions_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ExportAccessions = false;
        }

        private void Items_OnChecked(object sender, RoutedEventArgs e)
        {
            ExportItems = true;
            Error.Visibility = Visibility.Collapsed;
        }

        private void Items_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ExportItems = false;
        }

        private void Images_OnChecked(object sender, RoutedEventArgs e)
        {
            ExportImages = true;
            Error.Visibility = Visibility.Collapsed;
        }

        private void Images_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ExportImages = false;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Validation reads the check boxes directly rather than the Export flags; .Value
            // assumes none of them is in the indeterminate (null) state.
            if (!Accessions.IsChecked.Value && !Items.IsChecked.Value && !Images.IsChecked.Value &&
                !Tasks.IsChecked.Value && !Inspections.IsChecked.Value)
            {
                // The message comes from the localized resources; returning here leaves Accepted
                // unchanged and the dialog open.
                Error.Text = SolbeTo.Properties.Resources.ExportToCsvSelectionError;
                Error.Visibility = Visibility.Visible;
                return;
            }
            Accepted = true;
            Hide();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Accepted = false;
            Hide();
        }

        private void Accessions_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the box when its element is clicked; on a bool? the negation keeps a null
            // state null, otherwise it flips true and false, which fires the Checked or Unchecked
            // handler.
            Accessions.IsChecked = !Accessions.IsChecked;
        }

        private void Items_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Items.IsChecked = !Items.IsChecked;
        }

        private void Images_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Images.IsChecked = !Images.IsChecked;
        }

        /// <summary>
        /// The keyboard shortcuts reuse the button handlers, passing null event args; those
        /// handlers do not read their arguments. Escape cancels and Return runs the same validation
        /// as OK.
        /// </summary>
        private void ExportToCsvDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Cancel_OnClick(this, null);
            }
            if (e.Key == Key.Return)
            {
                Ok_Click(this, null);
            }
        }

        private void Tasks_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ExportTasks = false;
        }

        private void Tasks_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Tasks.IsChecked = !Tasks.IsChecked;
        }

        private void Tasks_OnChecked(object sender, RoutedEventArgs e)
        {
            ExportTasks = true;
            Error.Visibility = Visibility.Collapsed;
        }

        private void Inspections_OnChecked(object sender, RoutedEventArgs e)
        {
            ExportInspections = true;
            Error.Visibility = Visibility.Collapsed;
        }

        private void Inspections_OnUnchecked(object sender, RoutedEventArgs e)
        {
            ExportInspections = false;
        }

        private void Inspections_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            Inspections.IsChecked = !Inspections.IsChecked;
        }
    }
}
