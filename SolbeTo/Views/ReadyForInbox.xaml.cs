using System.Windows.Controls;

namespace SolbeTo.Views
{
    /// <summary>
    /// Interaction logic for ReadyForInbox.xaml
    /// </summary>
    public partial class ReadyForInbox : UserControl
    {
        public ReadyForInbox()
        {
            // Loads the XAML; Grid and JobGrid stay null until this runs.
            InitializeComponent();
        }
    }
}
