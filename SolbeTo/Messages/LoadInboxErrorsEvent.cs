using Prism.Events;

namespace SolbeTo.Messages
{
    /// <summary>
    /// Asks the inbox page to load the errors of the last synchronisation.
    /// </summary>
    public class LoadInboxErrorsEvent : PubSubEvent
    {
    }
}
