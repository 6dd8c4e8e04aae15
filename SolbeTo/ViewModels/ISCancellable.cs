/*
 * Gives an object one readable and writable cancelled flag.
 */
namespace SolbeTo.ViewModels
{
    public interface ISCancellable
    {
        bool IsCancelled { get; set; }
    }
}
