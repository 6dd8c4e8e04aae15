/*
 * Implements the synchronize-dialog interface by creating a new SynchronizeDlg for each call,
 * forwarding the arguments and job-id output, and disposing the dialog once it closes.
 */
using System.Windows.Forms;

namespace Iris.Synchronizer
{
    public class DataSynchronizer : IIrisSynchronizeDialog
    {
        #region IIrisSynchronizeDialog Members

        public bool Synchronize(IWin32Window parentWindow, string userInit, int collectionID, out int inboxJobID)
        {
            using (SynchronizeDlg dialog = new SynchronizeDlg())
            {
                return dialog.Synchronize(parentWindow, userInit, collectionID, out inboxJobID);
            }
        }

        #endregion
    }
}
