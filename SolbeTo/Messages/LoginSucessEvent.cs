/*
 * Payload-free Prism event, published and subscribed through the event aggregator.
 */
using Prism.Events;

namespace SolbeTo.Messages
{
    public class LoginSucessEvent : PubSubEvent
    {
    }
}
