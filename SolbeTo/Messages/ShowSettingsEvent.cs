using Prism.Events;

namespace SolbeTo.Messages
{
    /// <summary>
    /// Asks the main window to open the settings dialog.
    /// </summary>
    public class ShowSettingsEvent : PubSubEvent
    {
    }
}
