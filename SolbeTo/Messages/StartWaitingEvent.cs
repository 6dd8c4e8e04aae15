using Prism.Events;

namespace SolbeTo.Messages
{
    /// <summary>
    /// Published with the waiting message; the pages show it until StopWaitingEvent.
    /// </summary>
    public class StartWaitingEvent : PubSubEvent<string>
    {
    }
}
