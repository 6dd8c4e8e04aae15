/*
 * Keeps two data grids of current and new values scrolled in step, and holds one grid's scroll
 * position still just after a cell is clicked. Each grid's scroll events are copied to the other
 * grid by reaching its inner ScrollViewer through reflection. The cell mouse-down handler records
 * the vertical offset in _mCellMouseClickInfo, and ScrollViewer_ScrollChanged restores it for a
 * short time afterwards. The other handlers toggle the changes-only filter, swap the cursor over
 * text links and pass context-menu actions to the view model.
 */
using SolbeTo.Internal;
using SolbeTo.ViewModels;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolbeTo.Views
{
    public partial class PendingChangesCompare
    {
        /// <summary>
        /// Cursor that was in effect before the pointer entered a text link, restored when it
        /// leaves.
        /// </summary>
        private Cursor _previous;

        public PendingChangesCompare()
        {
            InitializeComponent();

            // Hooks the first ScrollViewer found under TopGrid so the click guard can restore its
            // offset; if none is found here, the field stays unset and Window_Loaded repeats the
            // lookup.
            var sv = TopGrid.FindVisualChild<ScrollViewer>();

            if (sv != null)
            {
                _mGridScrollViewer = sv;
                _mGridScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }
        }

        private void Current_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only an axis that actually moved is mirrored, so a purely vertical scroll leaves the
            // other grid's horizontal offset alone.
            if (e.HorizontalChange != 0)
            {
                var dataGridType = CurrentValues.GetType();

                // DataGrid keeps its ScrollViewer in the non-public InternalScrollHost property;
                // the as-cast yields null for anything else and ?. then skips the scroll, while
                // the catch drops reflection failures so a missing member only stops the
                // mirroring.
                try
                {
                    (dataGridType
                        .InvokeMember("InternalScrollHost",
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null,
                            NewValues, null) as
                        ScrollViewer)?.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
                catch
                {
                    // ignored
                }
            }

            if (e.VerticalChange != 0)
            {
                var dataGridType = CurrentValues.GetType();

                try
                {
                    (dataGridType
                        .InvokeMember("InternalScrollHost",
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null,
                            NewValues, null) as
                        ScrollViewer)?.ScrollToVerticalOffset(e.VerticalOffset);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void New_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Works like Current_ScrollChanged in the other direction: offsets from NewValues are
            // applied to CurrentValues, so scrolling New to horizontal offset 120 moves Current to
            // 120.
            if (e.HorizontalChange != 0)
            {
                var dataGridType = CurrentValues.GetType();
                try
                {
                    (dataGridType
                        .InvokeMember("InternalScrollHost",
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null,
                            CurrentValues, null) as
                        ScrollViewer)?.ScrollToHorizontalOffset(e.HorizontalOffset);
                }
                catch
                {
                    // ignored
                }
            }

            if (e.VerticalChange != 0)
            {
                var dataGridType = CurrentValues.GetType();
                try
                {
                    (dataGridType
                        .InvokeMember("InternalScrollHost",
                            BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty, null,
                            CurrentValues, null) as
                        ScrollViewer)?.ScrollToVerticalOffset(e.VerticalOffset);
                }
                catch
                {
                    // ignored
                }
            }
        }

        private void ChangesOnlyClick_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Flips the filter on the view model; the cast throws if DataContext is not a
            // PendingChangesCompareViewModel.
            var context = (PendingChangesCompareViewModel) DataContext;
            context.ShowChangesOnly = !context.ShowChangesOnly;
        }

        private void TextLink_OnMouseEnter(object sender, MouseEventArgs e)
        {
            _previous = Cursor;
            Cursor = Cursors.Hand;
        }

        private void TextLink_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // A null saved cursor falls back to Arrow.
            if (_previous == null)
            {
                Cursor = Cursors.Arrow;
            }
            else
            {
                Cursor = _previous;
            }
        }

        private void DataGridCell_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Records the grid's vertical offset, with a timestamp, at the moment of a cell press.
            _mCellMouseClickInfo = new StateTimestamp<double>(_mGridScrollViewer.VerticalOffset);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Within the 200 ms window after a cell press, any scroll is undone by jumping back to
            // the recorded offset; a press at offset 300 followed by a scroll to 340 snaps back to
            // 300.
            if (_mCellMouseClickInfo.IsRecent(AutoScrollPreventionMilliseconds))
            {
                _mGridScrollViewer.ScrollToVerticalOffset(_mCellMouseClickInfo.SavedStateInfo);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var sv = TopGrid.FindVisualChild<ScrollViewer>();
            if (sv != null)
            {
                _mGridScrollViewer = sv;
                _mGridScrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            }
        }

        /// <summary>
        /// Length in milliseconds of the window after a cell press during which scroll changes are
        /// reverted.
        /// </summary>
        private const double AutoScrollPreventionMilliseconds = 200d;
        ScrollViewer _mGridScrollViewer;
        StateTimestamp<double> _mCellMouseClickInfo;

        private void ContextMenuCopyAccessions_Click(object sender, RoutedEventArgs e)
        {
            var context = (PendingChangesCompareViewModel)DataContext;
            context.CopyAccessionsToClipboard();
        }

        private void ContextMenuUnselectMissing_Click(object sender, RoutedEventArgs e)
        {
            var context = (PendingChangesCompareViewModel)DataContext;
            context.UnselectMissing();

        }
    }
}
