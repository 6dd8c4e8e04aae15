/*
 * Lets a view model expose search text together with commands to search and to clear.
 */
using Prism.Commands;

namespace SolbeTo.Controls
{
    public interface ISearchableViewModel
    {
        DelegateCommand SearchCommand { get; }
        DelegateCommand ClearSearchCommand { get; }
        string SearchString { get; set; }
    }
}
