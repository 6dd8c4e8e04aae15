/*
 * Declares three statistics panel parts: started, finished and error events with a Cancelled call,
 * a resource lookup by key, and a title with an observable item list. Warning 1591 for missing XML
 * comments is turned off here.
 */
using System;
using System.Collections.ObjectModel;

#pragma warning disable 1591

namespace SolbeTo.Statistics
{
    public interface IStatisticsPanelEvents
    {
        event EventHandler Started;
        event EventHandler Finished;
        event EventHandler<StatisticsErrorArgs> Error;
        void Cancelled();
    }

    public interface IStatisticsPanelResources
    {
        string GetResource(string key);
    }

    public interface IStatisticsPanel<T>
    {
        string Title { get; set; }
        ObservableCollection<T> Items { get; set; }
    }
}
