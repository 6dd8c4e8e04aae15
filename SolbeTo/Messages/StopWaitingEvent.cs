using Prism.Events;

namespace SolbeTo.Messages
{
    /// <summary>
    /// Published when the waiting that StartWaitingEvent began is over.
    /// </summary>
    public class StopWaitingEvent : PubSubEvent
    {
    }
}
