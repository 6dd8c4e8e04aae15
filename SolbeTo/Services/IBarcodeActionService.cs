/*
 * Declares one CSV export action with no arguments and no result.
 */
using TellaZo.DataLayer.Model;

namespace SolbeTo.Services
{
    public interface IBarcodeActionService
    {
        void ExportToCsv();
    }
}
