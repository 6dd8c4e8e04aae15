/*
 * Code-behind for the ready-for-inbox view; it only loads its XAML.
 */
namespace IrisAppMan.Views
{
    public partial class ReadyForInbox
    {
        public ReadyForInbox()
        {
            InitializeComponent();
        }
    }
}
