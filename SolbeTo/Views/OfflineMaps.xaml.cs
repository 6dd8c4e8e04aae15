/*
 * Grid view of offline maps whose copy and export menu items pass the grid to
 * DataGridCopyExportHelper, with the public-data control shown only when the roaming settings
 * allow publishing.
 */
using SolbeTo.Internal;
using SolbeTo.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SolbeTo.Views
{
    /// <summary>
    /// Interaction logic for offlinemaps.xaml
    /// </summary>
    public partial class OfflineMaps
    {
        public OfflineMaps()
        {
            InitializeComponent();
            // Hidden rather than Collapsed keeps the control's layout space.
            IsPublic.Visibility = RoamingSettings.Default.CanPublishPublicData ? Visibility.Visible : Visibility.Hidden;
        }

        private void SelectAll_OnChecked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is OfflineMapsViewModel model)
            {
                // Flips the flag rather than reading the check state, and does nothing unless the
                // DataContext is an OfflineMapsViewModel.
                model.IsAllItemsSelected = !model.IsAllItemsSelected;
            }
        }

        private void ContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.Copy(Grid, true);
        }

        private void ContextMenuExport_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.ExportToCsv(Grid, true);
        }
    }
}
