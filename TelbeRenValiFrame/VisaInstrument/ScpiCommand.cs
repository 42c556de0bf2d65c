using System;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.VisaInstrument
{
    public static class ScpiCommand
    {
        /// <summary>
        /// An action that sends the command, followed by the error query.
        /// </summary>
        public static Action Create(VFVisaInstrument instrument, string command)
        {
            return () => instrument.SendCommand(command);
        }
    }

    public static class ScpiQuery
    {
        /// <summary>
        /// A function that sends "header?" and returns the reply as read, or the offline value
        /// while the instrument is not connected.
        /// </summary>
        public static Func<string> Create(VFVisaInstrument instrument, string header, string offlineValue)
        {
            return () => instrument.Connected ? instrument.QueryString(header + "?") : offlineValue;
        }
    }
}
