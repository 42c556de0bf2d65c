using Prism.Events;

namespace TelbeRen.WpfUtilities.Events
{
    /// <summary>
    /// Application Abort command event
    /// </summary>
    public class AbortRequestedEvent : PubSubEvent
    {
    }
}
