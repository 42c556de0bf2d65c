/*
 * Gives derived channel classes SCPI commands and queries that forward to the parent instrument.
 * Every channel of one instrument therefore shares that instrument's socket, its I/O lock and its
 * offline behaviour.
 */
namespace TelbeRen.ValiFrame.Instruments
{
    /// <summary>
    /// A channel of an instrument; it talks through its parent's connection.
    /// </summary>
    public abstract class VFVisaInstrumentChannel
    {
        private readonly VFVisaInstrument m_Parent;

        protected VFVisaInstrumentChannel(VFVisaInstrument parent, int channel)
        {
            m_Parent = parent;
            Channel = channel;
        }

        public int Channel { get; }

        /// <summary>
        /// Read from the parent on each call, so a channel follows the parent's Connect and
        /// Disconnect without keeping state of its own.
        /// </summary>
        public bool Connected => m_Parent.Connected;

        protected void SendCommand(string command)
        {
            m_Parent.SendCommand(command);
        }

        protected string QueryString(string query)
        {
            return m_Parent.QueryString(query);
        }

        protected double QueryDouble(string description, string query)
        {
            return m_Parent.QueryDouble(description, query);
        }

        protected bool QueryBool(string description, string query)
        {
            return m_Parent.QueryBool(description, query);
        }
    }
}
