using System;

namespace TelbeRen.ValiFrame.Instruments
{
    public interface IInstrumentParameter<T>
    {
        T Get();
        void Set(T value);
    }

    /// <summary>
    /// An instrument setting under one SCPI header: Set sends "header value", Get sends
    /// "header?" and converts the reply. While offline Get returns the offline value.
    /// </summary>
    public class ScpiParameter<T> : IInstrumentParameter<T>
    {
        private readonly VFVisaInstrument m_Instrument;
        private readonly string m_Header;
        private readonly T m_OfflineValue;

        public ScpiParameter(VFVisaInstrument instrument, string header, T offlineValue = default(T))
        {
            m_Instrument = instrument;
            m_Header = header;
            m_OfflineValue = offlineValue;
        }

        public T Get()
        {
            if (!m_Instrument.Connected)
                return m_OfflineValue;

            string reply = m_Instrument.QueryString(m_Header + "?");
            try
            {
                return VFUtilities.ParseScpiString<T>(reply);
            }
            catch (Exception ex)
            {
                throw new Base.VFInstrumentException(m_Instrument.Name + ": cannot read the reply '" + reply.Trim() + "' to '" + m_Header + "?'", ex);
            }
        }

        public void Set(T value)
        {
            m_Instrument.SendCommand(m_Header + " " + ScpiExtensions.ToScpiArgument(value));
        }
    }

    /// <summary>
    /// Marks a member that needs the named instrument option.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
    public class InstrumentOptionAttribute : Attribute
    {
        public InstrumentOptionAttribute()
        {
        }

        public InstrumentOptionAttribute(string optionName)
        {
            OptionName = optionName;
        }

        public string OptionName { get; set; }
    }
}
