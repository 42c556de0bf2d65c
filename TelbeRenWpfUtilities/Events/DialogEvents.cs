using Prism.Events;
using System;
namespace TelbeRen.WpfUtilities.Events
{
    /// <summary>
    /// Sender argument for connection complete event
    /// </summary>
    public class ConnectionCompleteEventArgs
    {
        /// <summary>
        /// Returns true of the connection completed not connected and is running offline
        /// </summary>
        public bool ConnectedOffline { get; set; }

        /// <summary>
        /// contructor
        /// </summary>
        /// <param name="connectedOffline">flags that the connection is complete but that it happended
        /// offline</param>
        public ConnectionCompleteEventArgs(bool connectedOffline)
        {
            // True means connection finished but the application runs offline; subscribers
            // distinguish the two cases by this flag.
            ConnectedOffline = connectedOffline;
        }
    }

    /// <summary>
    /// Event to flag a connection success or failure
    /// </summary>
    public class ConnectionCompleteEvent : PubSubEvent<ConnectionCompleteEventArgs>
    {
    }

    /// <summary>
    /// To disconnect from instruments without closing session
    /// </summary>
    public class DisconnectConnectionEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Completed event for disconnect from instruments without closing session
    /// </summary>
    public class DisconnectCompletedEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Start connection event
    /// </summary>
    public class StartConnectionEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Event to close the splash screen if it was open on initialaztion
    /// </summary>
    public class CloseSplashEvent : PubSubEvent
    {
    }

    /// <summary>
    /// Events to update the splash screen when it is open
    /// </summary>
    public class UpdateSplashMessageEvent : PubSubEvent<string>
    {

    }

    /// <summary>
    /// String is the title of the project and version
    /// </summary>
    public class UpdateSplashTitle : PubSubEvent<string>
    {

    }
}
