using Prism.Events;

namespace TelbeRen.WpfUtilities.Events
{
    /// <summary>
    /// When the user wishes to stop without a restart/reboot
    /// </summary>
    public class StopRequestedEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Event the connection function to close the connection with instruments
    /// </summary>
    public class RestartRequestedEvent : PubSubEvent
    {
    }
}
