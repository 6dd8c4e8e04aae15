using Prism.Events;

namespace SolbeTo.Messages
{
    /// <summary>
    /// Published after licences were activated, deactivated or requested, so the list reloads.
    /// </summary>
    public class LicenseListChangedEvent : PubSubEvent
    {
    }
}
