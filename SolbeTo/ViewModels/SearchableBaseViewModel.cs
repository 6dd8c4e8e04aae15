/*
 * Gives searchable view models a search text and two commands. One command runs the subclass's
 * Search. The other empties the text first and then runs the same Search, so Search sees an empty
 * string.
 */
using Prism.Commands;
using SolbeTo.Controls;
using TellaZo.DataLayer.Model;

namespace SolbeTo.ViewModels
{
    public abstract class SearchableBaseViewModel : BaseViewModel, ISearchableViewModel
    {
        private string _searchString;
        private DelegateCommand _searchCommand;
        private DelegateCommand _clearSearchCommand;

        public string SearchString
        {
            get => _searchString;
            set => SetProperty(ref _searchString, value);
        }

        /// <summary>
        /// Both commands are created on first access and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public DelegateCommand SearchCommand
            => _searchCommand ?? (_searchCommand = new DelegateCommand(ExecuteSearchCommand));

        private void ExecuteSearchCommand() => Search();

        public DelegateCommand ClearSearchCommand
            => _clearSearchCommand ?? (_clearSearchCommand = new DelegateCommand(ExecuteClearSearchCommand));

        private void ExecuteClearSearchCommand()
        {
            SearchString = string.Empty;
            ExecuteSearchCommand();
        }

        protected abstract void Search();
    }
}
