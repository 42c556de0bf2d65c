/*
 * Defines the terms used to configure a frame generator: enums that name its settings, clock
 * sources, jitter kinds and spread kinds, plus a dictionary type that maps each setting name to
 * its value as text. Two structs describe a setup. One records which instruments are present and
 * how they are addressed and wired, and the other records which setup features and counts are
 * supported. The connection struct is serializable, and its OptionalField members let older
 * serialized data that lacks them still deserialize.
 */
using System;
using System.Collections.Generic;

namespace TelbeRen.ValiFrame.Instruments
{
    /// <summary>
    /// Flags lets members combine with bitwise OR because each one is a separate bit; for example,
    /// DeEmphasis | Pwm is 0x9, and a mask test on 0x8 picks out Pwm alone.
    /// </summary>
    [Flags]
    public enum ApplicationCapabilities
    {
        DeEmphasis = 0x1,
        ClockRecovery = 0x2,
        ReferenceClock = 0x4,
        Pwm = 0x8
    }

    public enum CouplingE
    {
        DC = 0,
        AC
    }

    public enum JitterE
    {
        Random = 0,
        Sinusoidal,
        SinusoidalSweep,
        Triangular
    }

    public enum SensitivityE
    {
        Normal,
        High
    }

    public enum SscTypeE
    {
        Upspread = 0,
        Downspread,
        Centerspread,
        Asymmetric
    }

    /// <summary>
    /// These are the keys of FrameGeneratorParameters. No member has an explicit value, so they
    /// count up from 0 in declaration order; Data0Levels is 0 and ApplyAll is the last. Inserting
    /// or reordering a member shifts the number of every later member, which changes any value
    /// stored as an integer.
    /// </summary>
    public enum FrameGeneratorParameter
    {
        Data0Levels,
        Data1Levels,
        Data2Levels,
        Data3Levels,
        LsGenData0Levels,
        LsGenData1Levels,
        LsGenData2Levels,
        LsGenData3Levels,
        ClockLevels,
        LsGenClockLevels,
        DataRate,
        DataRateDeviation,
        AutoExternalDataRate,
        PwmDataRate,
        PwmRatio,
        ReferenceClock,
        ReferenceClockAdjusted,
        DeEmphasis,
        PreShoot,
        CommonInterferenceEnabled,
        CommonInterferenceAmplitude,
        CommonInterferenceFrequency,
        DifferentialInterferenceEnabled,
        DifferentialInterferenceAmplitude,
        DifferentialInterferenceFrequency,
        UseClockRecovery,
        CustomClockRecovery,
        CdrLoopBandwidth,
        CdrLoopOrder,
        CdrPeaking,
        CdrTransitionDensityPercent,
        CdrTrackSsc,
        CdrSscDeviationPercent,
        AnalyzerEqualization,
        GeneratorClockSource,
        SSC,
        RandomJitter,
        BujJitter,
        PeriodicJitter,
        ClockJitter,
        UseForceAmplitudeLevel,
        ForceAmplitudeEnabled,
        ForceAmplitudeLevel,
        Use50OhmToGNDTermination,
        UseUnterminatedTermination,
        UseSequencer,
        UseJBertErrorDetector,
        ErrorRateMeasurementDisplay,
        SwitchWithZeroAmplitude,
        ProtocolSettings,
        ScriptSettings,
        ConnectionStatus,
        ExpertMode,
        SpecificConfigureGeneric,
        JitterSourcesChanged,
        ApplyAll
    }

    /// <summary>
    /// Every value is held as a string, so callers format and parse numbers and booleans
    /// themselves. Because this is a Dictionary, each parameter can occur at most once.
    /// </summary>
    public class FrameGeneratorParameters : Dictionary<FrameGeneratorParameter, string>
    {
        public FrameGeneratorParameters()
            : base()
        {
        }
        public FrameGeneratorParameters(FrameGeneratorParameter key, string value)
            : base()
        {
            Add(key, value);
        }
        /// <summary>
        /// Both pairs go through Add, which throws ArgumentException on a repeated key, so passing
        /// the same parameter as key1 and key2 fails at the second Add instead of overwriting the
        /// first value.
        /// </summary>
        public FrameGeneratorParameters(FrameGeneratorParameter key1, string value1, FrameGeneratorParameter key2, string value2)
            : base()
        {
            Add(key1, value1);
            Add(key2, value2);
        }
    }

    /// <summary>
    /// Internal is 0, so a field of this type that is never assigned, such as the one in a default
    /// GenericSystemConnectionInfo, reads as Internal.
    /// </summary>
    public enum FrameGeneratorClockSource
    {
        Internal = 0,
        External,
        ExternalPll,
        ClockMultiplier
    }

    public enum FrameGeneratorExternalClockSourceE
    {
        None = 0,
        Esg,
        ParBERT_3G,
        Ag81134A
    }

    /// <summary>
    /// The explicit values keep each source's number fixed even if members are reordered.
    /// </summary>
    public enum FrameGeneratorRefClockSourceE
    {
        External = 0, // External
        HsDataSystem = 1, // Hs Data System
        Arb = 2, // Arb
        HsClockSystem = 3, // HsClockSystem
        JBertAux = 4,   // JBert System Aux Outputs
        Dut = 5 // Dut
    }

    /// <summary>
    /// In a default-constructed instance, every bool is false, every int is 0, every string and
    /// MultiArbModules are null, and BertConfig is ParBert, its first member, which is 0. Readers
    /// should check these values before using an instrument name or address.
    /// </summary>
    [Serializable]
    public struct GenericSystemConnectionInfo
    {
        public GenericSystemConfigE BertConfig;
        public bool RefSignalGeneratorAvailable;
        public bool DataSignalGeneratorAvailable;
        public bool ArbAvailable;
        public bool ArbClockAvailable;
        public bool CmInterferenceArbAvailable;
        public bool LowSpeedGeneratorAvailable;
        public bool CombineWithSwitch;
        public int Channels;
        public int LowSpeedGeneratorChannels;
        public string AnalyserRefSystem;
        public bool DataSameAsRef;
        public int Bit3000DataOutputIndexOffset;
        public string HsDataBertSystem;
        public string jBertSystem;
        public string M8000System;
        public bool UseMuxModule;
        public string Bit3000System;
        public string LowSpeedSystem;
        public string ParBertHost;
        public string SwitchSystem;
        public string RefSignalGenerator;
        public string DataSignalGenerator;
        public string ArbGenerator;
        public string ArbClockGenerator;
        public string CmInterferenceArbGenerator;
        public string CalibrationFolder;
        public string ClockSystem;
        public string PatternGenerator;
        public bool ClockSystemAvailable;
        public bool PatternGeneratorAvailable;
        public bool UsePowerSwitch;
        public int PowerSwitchChannel;
        public string PowerSwitchAddress;
        public string PowerSwitchDll;

        /// <summary>
        /// When serialized data has no value for this field, deserialization leaves it at its
        /// default, Internal, instead of failing.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        private FrameGeneratorClockSource  m_GeneratorClockSource;

        /// <summary>
        /// The property only passes values through to the backing field. Serialization works on
        /// fields, which is why the OptionalField attribute sits on m_GeneratorClockSource.
        /// </summary>
        public FrameGeneratorClockSource GeneratorClockSource
        {
            get
            {
                return m_GeneratorClockSource;
            }
            set
            {
                m_GeneratorClockSource = value;
            }
        }
        /// <summary>
        /// If this is missing from older data, it deserializes as External, which is 0.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        public FrameGeneratorRefClockSourceE RefClockSource;
        /// <summary>
        /// If this is missing from older data, it deserializes as None, which is 0.
        /// </summary>
        [System.Runtime.Serialization.OptionalField]
        public FrameGeneratorExternalClockSourceE ClockSource;
        public bool useJBertDeEmphasisBox;
        public bool useJBertAuxDeEmphasisBox;
        public bool useJBertAuxDataForDeEmphasis;
        public int jBertAnalyzerChannel;
        public bool useJBertRefClkMultiplier;
        public int NumberOfChannels;
        public string AwgHostIp;
        public bool ArbSyncModuleRequired;
        public string[] MultiArbModules;
        public AwgChannelModeE AwgMode;
        public bool AlpMode;
        public bool Offline;
        public bool UseCalibratedValues;
    }

    /// <summary>
    /// Unlike the connection info, this struct has no Serializable attribute. The two counts are
    /// uint, so they cannot go below zero, and a default instance reports every feature as
    /// unsupported with both counts at 0.
    /// </summary>
    public struct GenericSystemConnectionCaps
    {
        public bool Support3GSetup;
        public bool Support7GSetup;
        public bool SupportJBert;
        public bool SupportM8020;
        public bool SupportM8040;
        public bool SupportMuxModule;
        public bool SupportBit3000;
        public bool SupportJBert2Channel;
        public uint SupportedNumberOfDutLanes;
        public uint SupportedNumberOfDeemphasisBoxes;
        public bool SupportAuxDataForDeemphasis;
        public bool SupportLowSpeedGenerator;
        public bool SupportCmInterferenceArb;
        public bool SupportRefClkMultiplier;
        public bool SupportCalibration;
        public bool SupportPowerSwitch;
    }

    /// <summary>
    /// Sync is 0, so an unset AnalyzerState reads as synchronized rather than as a missing signal.
    /// </summary>
    public enum AnalyzerState
    {
        Sync = 0,
        NoSignal,
        NoData
    }

    /// <summary>
    /// Identify the different signals of the frame generator instrument.
    /// </summary>
    public enum FrameGeneratorChannel : int
    {
        /// <summary>
        /// The first data output.
        /// </summary>
        Data0 = 0,
        /// <summary>
        /// The second data output.
        /// </summary>
        Data1 = 1,
        /// <summary>
        /// Data output channel 2
        /// </summary>
        Data2 = 2,
        /// <summary>
        /// Data output channel 3
        /// </summary>
        Data3 = 3,
        /// <summary>
        /// All defined data outputs.
        /// </summary>
        DataAll = 4,
        /// <summary>
        /// The reference clock output.
        /// </summary>
        RefClock = 5,
        /// <summary>
        /// All available outputs.
        /// </summary>
        All = 6
    }

}
