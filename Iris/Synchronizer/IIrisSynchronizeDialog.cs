/*
 * Contract for a synchronize dialog that outputs an inbox job id.
 */
using System.Windows.Forms;

namespace Iris.Synchronizer
{
    interface IIrisSynchronizeDialog
    {
        bool Synchronize(IWin32Window parentWindow, string userInit, int collectionID, out int inboxJobID);
    }
}
