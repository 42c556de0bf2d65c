/*
 * Lists the settings that oscilloscope drivers and their setup types take as arguments; the enums
 * hold no logic. Meaning comes from member values, from aliases declared equal to another member,
 * and from EnumMember texts. Aliases are the same value at run time, so comparing or casting
 * cannot tell them apart, and a switch cannot list two aliases of one value as separate cases. An
 * implicit member after an alias counts on from the alias's value.
 */
using System.Runtime.Serialization;

namespace TelbeRen.ValiFrame.Instruments
{
    // Oscilloscope settings. Where a member's name is sent as a command argument, the name is the
    // argument; an EnumMember value is sent instead where the name is not one. Members with the
    // same value are two names of one thing; the name that Enum.ToString() picks among them is
    // not chosen, so instruments must accept each.

    /// <summary>
    /// A signal source. Channel1 to Channel4 are consecutive; so are FUNCtion1 to FUNCtion16,
    /// which FFTn, Functionn, FUNCn and Mathn name as well.
    /// </summary>
    public enum ScopeSourceE
    {
        /// <summary>
        /// All three names are 0, which is also default(ScopeSourceE), so an unset source field or
        /// property reads as no source.
        /// </summary>
        NoSource = 0,
        None = NoSource,
        NONE = NoSource,
        /// <summary>
        /// A channel's value is its number, and CH1 to CH4 count on from Channel1, so CH3, Channel3
        /// and 3 are one value; these match DsoTriggerSourceE's channels.
        /// </summary>
        Channel1 = 1,
        Channel2,
        Channel3,
        Channel4,
        CH1 = Channel1,
        CH2,
        CH3,
        CH4,
        /// <summary>
        /// Aux is set to 5 explicitly, and the members after it count on, giving HistAcquire 6,
        /// MathTMP 7 and EQUALIZER 8.
        /// </summary>
        Aux = 5,
        HistAcquire,
        MathTMP,
        EQUALIZER,
        CtleEqualizer = EQUALIZER,
        /// <summary>
        /// ALL follows the alias CtleEqualizer (8), so it is 9, and All is 9 as well.
        /// </summary>
        ALL,
        All = ALL,
        /// <summary>
        /// Functions start at 101, leaving a gap after ALL; FUNCtion16 is 116, so a function's
        /// number is its value minus 100.
        /// </summary>
        FUNCtion1 = 101,
        FUNCtion2,
        FUNCtion3,
        FUNCtion4,
        FUNCtion5,
        FUNCtion6,
        FUNCtion7,
        FUNCtion8,
        FUNCtion9,
        FUNCtion10,
        FUNCtion11,
        FUNCtion12,
        FUNCtion13,
        FUNCtion14,
        FUNCtion15,
        FUNCtion16,
        /// <summary>
        /// Not every alias set covers all sixteen functions: Function and FUNC name only 101 to
        /// 104, Math 101 to 106, and FFT all of 101 to 116.
        /// </summary>
        Function1 = FUNCtion1,
        Function2,
        Function3,
        Function4,
        FUNC1 = FUNCtion1,
        FUNC2,
        FUNC3,
        FUNC4,
        FFT1 = FUNCtion1,
        FFT2,
        FFT3,
        FFT4,
        FFT5,
        FFT6,
        FFT7,
        FFT8,
        FFT9,
        FFT10,
        FFT11,
        FFT12,
        FFT13,
        FFT14,
        FFT15,
        FFT16,
        Math1 = FUNCtion1,
        Math2,
        Math3,
        Math4,
        Math5,
        Math6
    }

    /// <summary>
    /// An equalizer lane; the global equalizer and the CTLE and DFE defaults are lane 1.
    /// </summary>
    public enum EqualizerSourceE
    {
        Lane1,
        Lane2,
        Lane3,
        Lane4,
        /// <summary>
        /// These three aliases equal Lane1 and so are 0, the default; a lane's number is its value
        /// plus one, so Lane4 is 3.
        /// </summary>
        EQUALIZER = Lane1,
        EqualizerCtle = Lane1,
        EqualizerDfe = Lane1
    }

    public enum EqualizerLocationE
    {
        EqualizeTail
    }

    public enum VerticalScaleModeE
    {
        AUTO,
        MANual
    }

    public enum DSOFunctionE
    {
        /// <summary>
        /// FUNC1 is 1, so a value here is the function's number, while ScopeSourceE holds function
        /// n as 100 + n; a plain cast between the two enums does not map FUNCn to FUNCtionn.
        /// </summary>
        FUNC1 = 1,
        FUNC2,
        FUNC3,
        FUNC4,
        FUNC5,
        FUNC6,
        FUNC7,
        FUNC8,
        FUNC9,
        FUNC10,
        FUNC11,
        FUNC12,
        FUNC13,
        FUNC14,
        FUNC15,
        FUNC16
    }

    public enum DsoMathFunctionE
    {
        ADD,
        SUB,
        MULT,
        COMM,
        AVER,
        DIFF,
        INV,
        FFT,
        LPF,
        THR
    }

    public enum DsoMeasFunctionE
    {
        KFILter
    }

    public enum MatlabControlE
    {
        Unit
    }

    public enum AuxOutputModeE
    {
        AC,
        DC,
        TRIGOUT
    }

    public enum EdgeDirectionE
    {
        /// <summary>
        /// Either is 2; VFScopeEdgeSetup.GetSCPIforTransitions returns EITHer for it and for any
        /// value that is neither Rising nor Falling.
        /// </summary>
        Rising,
        Falling,
        Either
    }

    public enum DsoClockMethodE
    {
        Explicit,
        Fixed
    }

    public enum DsoClockMethodJtfE
    {
        FirstOrderPhaseLockedLoop,
        SecondOrderPhaseLockedLoop,
        ExplicitFirstOrderPhaseLockedLoop,
        ExplicitSecondOrderPhaseLockedLoop
    }

    public enum FixedModeE
    {
        Auto,
        Semi,
        Manual
    }

    public enum VFTIETypeE
    {
        LPASS,
        HPASS,
        BPASS
    }

    public enum DsoMeasE
    {
        DataTie,
        RiseTime,
        FallTime,
        Time,
        Voltage,
        Amplitude,
        Peak,
        DeviceChange
    }

    public enum DsoMeasParTypeE
    {
        Midpoint,
        HorizontalRange,
        VerticalThreshold,
        TopBase,
        Hysteresis,
        DataDevicePeriodWithin,
        HighThreshold
    }

    public enum ThresholdMethodE
    {
        /// <summary>
        /// Auto is 0, so a VFScopeMeasurementSetup whose ThresholdMethod is never set uses it.
        /// </summary>
        Auto,
        HistogramOnly,
        MinMax,
        Absolute
    }

    public enum EzJitBerE
    {
        /// <summary>
        /// E6 is 0 and each member counts on by one, so E18 is 12; the number in a name is the
        /// value plus 6.
        /// </summary>
        E6,
        E7,
        E8,
        E9,
        E10,
        E11,
        E12,
        E13,
        E14,
        E15,
        E16,
        E17,
        E18
    }

    public enum EzJitDataLengthModeE
    {
        UserDefined,
        Automatic,
        Pattern
    }

    public enum EzJitDisplayUnitE
    {
        [EnumMember(Value = "SECond")]
        IntervalDistribution,
        [EnumMember(Value = "UNITinterval")]
        Units
    }

    public enum EzJitRjDjBandwidthE
    {
        NARRow,
        WIDE
    }

    public enum EzJitRjDjMethodE
    {
        Spectral,
        TailFit
    }

    public enum EzRemoveScopeRjStateE
    {
        On,
        Auto,
        Off
    }

    /// <summary>
    /// The state code of a separated-jitter result; the numbers are the instrument's codes.
    /// </summary>
    public enum VFSeparatedJitterErrorCodeE
    {
        /// <summary>
        /// NoError is 0, the default, so a VFSeparatedJitterData whose ErrorCode is never assigned
        /// reports NoError.
        /// </summary>
        NoError = 0,
        E43 = 43,
        E46 = 46
    }

    public enum AvergaeMeasE
    {
        CYCLe,
        DISPlay
    }

    public enum VRMSOptionE
    {
        AC,
        DC
    }

    public enum EyeMeasurementAlgorithmTypeE
    {
        Find,
        Extract
    }

    public enum EHMeasurementLocationTypeE
    {
        Optimum,
        Manual
    }

    public enum EyeWidthMeasurementThresholdTypeE
    {
        ZERO,
        CROSsing
    }

    public enum HistogramAxisE
    {
        Vertical,
        Horizontal,
        /// <summary>
        /// VerticalMode is Vertical under another name (0), not a third axis; Horizontal is 1.
        /// </summary>
        VerticalMode = Vertical
    }

    public enum HistogramModeE
    {
        Off,
        Measure,
        Waveform
    }

    public enum HistogramSourceE
    {
        Channel,
        Function,
        WaveformMemory
    }

    public enum HistogramResultTypeE
    {
        Min,
        Max,
        Mean,
        MostFreq
    }

    public enum TimeViewE
    {
        Main,
        Window
    }

    public enum DelayReferenceE
    {
        Left,
        Center,
        Right
    }

    public enum DsoTriggerModeE
    {
        Edge,
        Glitch,
        Pattern,
        Violation,
        Sequence,
        /// <summary>
        /// dtmADVanced counts on from Sequence and is 5; dtmEDGE and dtmGLITch are 0 and 1, the
        /// same values as Edge and Glitch.
        /// </summary>
        [EnumMember(Value = "ADVanced")]
        dtmADVanced,
        dtmEDGE = Edge,
        dtmGLITch = Glitch
    }

    public enum DsoTriggerHysteresisE
    {
        Normal,
        Millivolt
    }

    public enum DsoTriggerSweepE
    {
        [EnumMember(Value = "AUTO")]
        dtsAUTO,
        [EnumMember(Value = "TRIG")]
        dtsTRIG,
        [EnumMember(Value = "SING")]
        dtsSING,
        /// <summary>
        /// RollMode is 3 and, unlike the three members before it, carries no EnumMember text.
        /// </summary>
        RollMode
    }

    /// <summary>
    /// A trigger source; the channels' values are their numbers.
    /// </summary>
    public enum DsoTriggerSourceE
    {
        /// <summary>
        /// No member is 0, so default(DsoTriggerSourceE), the value of an unset trigger struct
        /// field, has no name here; Aux is 5, equal to ScopeSourceE.Aux.
        /// </summary>
        Channel1 = 1,
        Channel2,
        Channel3,
        Channel4,
        Aux,
        dtsCHAN1 = Channel1,
        dtsCHAN2,
        dtsCHAN3,
        dtsCHAN4,
        dtsAUX = Aux
    }

    public enum DsoTriggerSlopeE
    {
        Positive,
        /// <summary>
        /// dtlfPOS is Positive (0) and has no EnumMember text; dtlfNEG counts on from the alias and
        /// is 1, the only member here that has one.
        /// </summary>
        dtlfPOS = Positive,
        [EnumMember(Value = "NEGative")]
        dtlfNEG
    }

    public enum DsoTriggerCommWaveFormEncodingE
    {
        [EnumMember(Value = "NRZ")]
        dtcweENRZ,
        [EnumMember(Value = "RZ")]
        dtcweERZ
    }

    public enum DsoTriggerPatternCondition
    {
        [EnumMember(Value = "ENTered")]
        gtpcENTERs,
        [EnumMember(Value = "EXITed")]
        gtpcEXIT,
        [EnumMember(Value = "GT")]
        gtpcGT,
        [EnumMember(Value = "LT")]
        gtpcLT,
        [EnumMember(Value = "RANGe")]
        gtpcRange
    }

    public enum DsoPatternE
    {
        [EnumMember(Value = "HIGH")]
        dplHIGH,
        [EnumMember(Value = "LOW")]
        dplLOW,
        [EnumMember(Value = "DONTcare")]
        dplDC,
        [EnumMember(Value = "RISing")]
        dplRISing,
        [EnumMember(Value = "FALLing")]
        dplFALLng
    }

    public enum DsoPatternGTModeE
    {
        [EnumMember(Value = "PATTernSTIMe")]
        gtmPATTernSTIMe,
        [EnumMember(Value = "TRUE")]
        gtmTRUE
    }

    public enum DsoTriggerStateLTypeE
    {
        [EnumMember(Value = "AND")]
        dtslAND,
        [EnumMember(Value = "OR")]
        dtslOR
    }

    public enum DsoTriggerSTVModedE
    {
        dtstv525Lines,
        dtstv625Lines
    }

    public enum DsoTriggerSTVFieldE
    {
        dtstvField1,
        dtstvField2
    }

    public enum DsoTriggerPWViolationDirE
    {
        [EnumMember(Value = "LTHan")]
        dtpwlt,
        [EnumMember(Value = "GTHan")]
        dtpwgt
    }

    public enum DsoTriggerPointE
    {
        [EnumMember(Value = "CENTer")]
        t_center,
        [EnumMember(Value = "END")]
        t_pattern_end_point
    }

    /// <summary>
    /// The keywords SETup, HOLD and SHOLd come first, so they are the names sent.
    /// </summary>
    public enum DsoTriggerSetupViolationModeE
    {
        SETup,
        HOLD,
        SHOLd,
        /// <summary>
        /// These aliases are 0, 1 and 2, the same values as SETup, HOLD and SHOLd.
        /// </summary>
        Setup = SETup,
        Hold = HOLD,
        SetupHold = SHOLd
    }

    public enum DsoTriggerViolationEdgeE
    {
        Rising,
        Falling
    }

    public enum DsoTriggerTransitionviolationTypeE
    {
        Rising,
        Falling
    }

    public enum MarkerModeE
    {
        Off,
        Manual,
        Waveform,
        Track
    }

    public enum MarkerSourceE
    {
        /// <summary>
        /// Channel1 is 0 here, while in ScopeSourceE and DsoTriggerSourceE it is 1, so a cast
        /// between these enums is off by one; Function1 is 4 and WMemory4 is 11.
        /// </summary>
        Channel1,
        Channel2,
        Channel3,
        Channel4,
        Function1,
        Function2,
        Function3,
        Function4,
        WMemory1,
        WMemory2,
        WMemory3,
        WMemory4
    }

    public enum MaskUnitE
    {
        Current,
        Division
    }

    public enum MaskRunModeE
    {
        Forever,
        Time,
        Waveforms
    }

    public enum MaskSourceE
    {
        Channel,
        Function
    }

    public enum MaskFoldingTypeE
    {
        ClockRecovery,
        RaiseBit,
        SpecialBit
    }

    public enum MaskImpedanceE
    {
        FiftyOhms,
        SeventyFiveOhms,
        OneHundredOhms,
        OneHundredTenOhms,
        OneMegaOhm
    }

    public enum ByteOrderE
    {
        MostSignificantByteFirst,
        LeastSignificantByteFirst
    }

    public enum WaveformFormatE
    {
        ASCii,
        BINary,
        BYTE,
        WORD
    }

    public enum InterpolationRatiosE
    {
        /// <summary>
        /// none is 0, so an unset value of this type stands for the OFF text.
        /// </summary>
        [EnumMember(Value = "OFF")]
        none,
        [EnumMember(Value = "ON")]
        sinx_x
    }

    public enum ProbeTypeE
    {
        DIFFerential,
        SINGle
    }

    public enum ProbeModeE
    {
        DIFF,
        SEA,
        SEB,
        CM
    }

    public enum VFDsoProbeAmplifierE
    {
        NOPRobe,
        InfiniiMode3A
    }

    public enum VFDsoProbeHeadTerminationE
    {
        INTernal,
        EXTernal
    }

    public enum InfSimFilterDelayE
    {
        OFF,
        ON
    }

    public enum InfSimEmbeddingStateE
    {
        /// <summary>
        /// Off is 0, so an unset embedding state is Off.
        /// </summary>
        Off,
        Port2,
        Port4,
        Port4_1
    }

    public enum InfSimPortExtractionE
    {
        P12,
        P32,
        P14,
        P34
    }

    public enum FftUnitTypeE
    {
        DB,
        LINear
    }
}
