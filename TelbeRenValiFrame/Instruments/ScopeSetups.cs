/*
 * Defines the argument records that oscilloscope drivers take for triggers, measurements, clock
 * recovery, jitter filters and acquisitions, and the records that results come back in. Trigger
 * settings appear twice: as structs with public fields, which are copied on each assignment, and
 * as the VFTriggerSetup classes, whose getters let a caller read edge and glitch terms through one
 * base type. VFScopeMeasurementSetup owns a list of parameter kinds that SetHorizontalWindow
 * extends. Anything left unset keeps its type's default, which for most enums here is the member
 * with value 0.
 */
using System.Collections.Generic;

namespace TelbeRen.ValiFrame.Instruments
{
    /// <summary>
    /// A trigger struct made without setting its fields holds 0 in each: Slope is then Positive,
    /// but Source is a DsoTriggerSourceE value that no member names.
    /// </summary>
    public struct VFTriggerEdgeSetup
    {
        public DsoTriggerSourceE Source;
        public DsoTriggerSlopeE Slope;
    }

    public struct VFTriggerGlitchSetup
    {
        public DsoTriggerSourceE Source;
        public DsoTriggerSlopeE Polarity;
        public double Width;
    }

    public struct VFTriggerAdvancedCommSetup
    {
        public DsoTriggerSourceE Source;
        public DsoTriggerSlopeE Polarity;
        /// <summary>
        /// Pattern is a string reference and stays null until set, unlike the numeric fields beside
        /// it.
        /// </summary>
        public string Pattern;
        public double Level;
        public int ChannelNumber;
        public DsoTriggerCommWaveFormEncodingE Encoding;
        public double BitWidth;
    }

    public struct VFTriggerAdvancedPatternSetup
    {
        public double Time;
        public double ThresholdLevel;
        public double LtTime;
        public double GtTime;
        public DsoPatternE PatternLogic;
        public DsoTriggerPatternCondition PatternCondition;
        public DsoPatternGTModeE GtMode;
        public int ChannelPatternLogic;
        public int ChannelThreshold;
    }

    public struct VFTriggerAdvancedStateSetup
    {
        public double ThresholdLevel;
        public bool DontCare;
        public DsoTriggerSourceE ClockSource;
        public int ChannelThreshold;
        public int ChannelPatternLogic;
        public DsoTriggerStateLTypeE LogicType;
        public DsoPatternE PatternLogic;
        public DsoTriggerSlopeE Slope;
    }

    public struct VFTriggerAdvancedDelaySetup
    {
        public DsoTriggerSourceE TriggerSource;
        public DsoTriggerSourceE EventSource;
        public DsoTriggerSourceE ArmSource;
        public DsoTriggerSlopeE TriggerSlope;
        public DsoTriggerSlopeE EventSlope;
        public DsoTriggerSlopeE ArmSlope;
        public double TimeDelay;
        public int EventNoOfEdges;
    }

    public struct VFTriggerAdvancedStandardTVSetup
    {
        public DsoTriggerSTVModedE Mode;
        public DsoTriggerSourceE Source;
        public DsoTriggerSlopeE Polarity;
        public DsoTriggerSTVFieldE Field;
        public int LineNumber;
    }

    public struct VFTriggerAdvancedUserDefinedTVSetup
    {
        public double MinPulseWidth;
        public int NumberOfEvents;
        public DsoTriggerSlopeE Polarity;
        public DsoTriggerSourceE Source;
    }

    public struct VFTriggerAdvancedViolationPWidthSetup
    {
        public double Width;
        public DsoTriggerSourceE Source;
        public DsoTriggerSlopeE Polarity;
        public DsoTriggerPWViolationDirE Direction;
        public DsoTriggerPointE TriggerPoint;
    }

    public struct VFTriggerAdvancedViolationSetupSetup
    {
        public int ChannelClockSourceLevel;
        public int ChannelHighThreshold;
        public int ChannelLowThreshold;
        public DsoTriggerViolationEdgeE ClockEdge;
        public DsoTriggerSourceE ClockSource;
        public DsoTriggerSourceE DataSource;
        public double ClockSourceLevel;
        public double HighThreshold;
        public double HoldTime;
        public double LowThreshold;
        public double SetupTime;
        public DsoTriggerSetupViolationModeE Mode;
    }

    public struct VFTriggerAdvancedViolationTransitionSetup
    {
        public bool LessThan;
        public int ChannelLowThreshold;
        public int ChannelHighThreshold;
        public DsoTriggerSourceE Source;
        public double HighThreshold;
        public double LowThreshold;
        public double Time;
        public DsoTriggerTransitionviolationTypeE Type;
    }

    /// <summary>
    /// One term of a sequence trigger, on the channel its source names; Slope is a glitch's
    /// polarity.
    /// </summary>
    public abstract class VFTriggerSetup
    {
        /// <summary>
        /// These are public fields, so a term can be changed after it is built; the getters below
        /// read them at call time.
        /// </summary>
        public DsoTriggerSourceE Source;
        public DsoTriggerSlopeE Slope;
        public double Level;

        /// <summary>
        /// The number of the source's channel.
        /// </summary>
        public int GetTriggerSource()
        {
            // The cast yields a channel number because DsoTriggerSourceE gives Channel1 to
            // Channel4 the values 1 to 4; Aux yields 5 and an unset source 0.
            return (int)Source;
        }

        public DsoTriggerSlopeE GetSlope()
        {
            return Slope;
        }

        public double GetTriggerLevel()
        {
            return Level;
        }

        /// <summary>
        /// Reads the same Slope field as GetSlope, so a glitch term's polarity and its slope are
        /// one value and setting either sets both.
        /// </summary>
        public DsoTriggerSlopeE GetGlitchPolarity()
        {
            return Slope;
        }

        /// <summary>
        /// Each subclass answers: an edge term returns 0 and a glitch term returns its Width, so a
        /// caller can ask any term without checking its type.
        /// </summary>
        public abstract double GetGlitchWidth();
    }

    public class VFTriggerEdgeSetupClass : VFTriggerSetup
    {
        public override double GetGlitchWidth()
        {
            // A glitch term whose Width is 0 gives the same answer, so this value alone does not
            // show which kind of term it is.
            return 0;
        }
    }

    public class VFTriggerGlitchSetupClass : VFTriggerSetup
    {
        /// <summary>
        /// Width is a public field and is 0 until set.
        /// </summary>
        public double Width;

        public override double GetGlitchWidth()
        {
            return Width;
        }
    }

    /// <summary>
    /// The part of a measurement setup that names signal edges.
    /// </summary>
    public abstract class VFScopeEdgeSetup
    {
        /// <summary>
        /// The SCPI keyword of an edge direction: RISing, FALLing or EITHer.
        /// </summary>
        public string GetSCPIforTransitions(EdgeDirectionE direction)
        {
            // Anything that is neither Rising nor Falling falls to the default branch, including a
            // cast value such as (EdgeDirectionE)7, which also gives EITHer.
            switch (direction)
            {
                case EdgeDirectionE.Rising: return "RISing";
                case EdgeDirectionE.Falling: return "FALLing";
                default: return "EITHer";
            }
        }
    }

    /// <summary>
    /// How a measurement is taken: the parameters in its list are sent before it starts.
    /// </summary>
    public class VFScopeMeasurementSetup : VFScopeEdgeSetup
    {
        /// <summary>
        /// A null array gives an empty list; otherwise the elements are copied into a new list in
        /// order, duplicates kept, so later changes to the array do not reach ParameterList.
        /// </summary>
        public VFScopeMeasurementSetup(string name, DsoMeasParTypeE[] parameters)
        {
            Name = name;
            ParameterList = new List<DsoMeasParTypeE>(parameters ?? new DsoMeasParTypeE[0]);
        }

        public string Name { get; }
        /// <summary>
        /// The property has no setter, but its list can still be changed; SetHorizontalWindow adds
        /// to this one instance, and any holder of the reference can too.
        /// </summary>
        public List<DsoMeasParTypeE> ParameterList { get; }
        /// <summary>
        /// Unset enum properties read as their 0 members: Source as NoSource, both edge directions
        /// as Rising and ThresholdMethod as Auto; the numbers start at 0.
        /// </summary>
        public ScopeSourceE Source { get; set; }
        public EdgeDirectionE StartEdgeDirection { get; set; }
        public EdgeDirectionE StopEdgeDirection { get; set; }
        public int StartEdgeNumber { get; set; }
        public int StopEdgeNumber { get; set; }
        public int NumberOfHitsBeforeStart { get; set; }
        public int HorizontalStartingPoint { get; set; }
        public int HorizontalStoppingPoint { get; set; }
        public bool ThresholdRelative { get; set; }
        public double ThresholdUpperPercentage { get; set; }
        public double ThresholdMiddlePercentage { get; set; }
        public double ThresholdLowerPercentage { get; set; }
        public double ThresholdUpperVoltage { get; set; }
        public double ThresholdMiddleVoltage { get; set; }
        public double ThresholdLowerVoltage { get; set; }
        public double ThresholdHysteresisRange { get; set; }
        public double ThresholdHysteresisLevel { get; set; }
        public ThresholdMethodE ThresholdMethod { get; set; }

        /// <summary>
        /// Sets the horizontal window and adds it to the parameters that are sent.
        /// </summary>
        public void SetHorizontalWindow(int start, int stop)
        {
            // Start and stop are stored as given, without reordering.
            HorizontalStartingPoint = start;
            HorizontalStoppingPoint = stop;
            // The Contains check keeps HorizontalRange in the list once however often the window
            // is set: calling with (10, 20) and then (30, 40) leaves one entry and the points 30
            // and 40.
            if (!ParameterList.Contains(DsoMeasParTypeE.HorizontalRange))
                ParameterList.Add(DsoMeasParTypeE.HorizontalRange);
        }
    }

    public class VFScopeClockMethodSetup : VFScopeEdgeSetup
    {
        /// <summary>
        /// Source starts as NoSource and ClockEdges as Rising, the 0 members of their enums.
        /// </summary>
        public ScopeSourceE Source { get; set; }
        public EdgeDirectionE ClockEdges { get; set; }
        public int ClockMultiplier { get; set; }
        public double Frequency { get; set; }
        public double LoopBandwidth { get; set; }
        public double Peaking { get; set; }
        public FixedModeE FixedMode { get; set; }
    }

    public class VFScopeTieFilterSetup
    {
        public double StartFrequency { get; set; }
        public double StopFrequency { get; set; }
        public VFTIETypeE FilterType { get; set; }
        public bool State { get; set; }
    }

    public class VFScopeJitterTrendSetup
    {
        public bool Smoothing { get; set; }
        public int SmoothingPoints { get; set; }
        public bool ManualScaling { get; set; }
        public double Offset { get; set; }
        public double Range { get; set; }
        public bool State { get; set; }
    }

    /// <summary>
    /// One triggered acquisition of a source, read with a threshold at a data rate.
    /// </summary>
    public abstract class VFScopeAcquisitionSetup
    {
        /// <summary>
        /// TriggerSource and Source are separate ScopeSourceE values; both start as NoSource, and
        /// every number starts at 0 until set.
        /// </summary>
        public ScopeSourceE TriggerSource { get; set; }
        public double TriggerLevel { get; set; }
        public double TriggerOffset { get; set; }
        public int NrOfSamples { get; set; }
        public double SampleRate { get; set; }
        public ScopeSourceE Source { get; set; }
        public double Threshold { get; set; }
        public double DataRate { get; set; }
    }

    /// <summary>
    /// An acquisition read back as a bit pattern.
    /// </summary>
    public class VFScopeDigitizeSetup : VFScopeAcquisitionSetup
    {
        /// <summary>
        /// TriggerSweep starts as dtsAUTO, the member with value 0.
        /// </summary>
        public DsoTriggerSweepE TriggerSweep { get; set; }
    }

    /// <summary>
    /// An acquisition searched for a bit pattern.
    /// </summary>
    public class VFScopePatternSearchSetup : VFScopeAcquisitionSetup
    {
        /// <summary>
        /// Pattern is null until set.
        /// </summary>
        public string Pattern { get; set; }
    }

    /// <summary>
    /// A measurement's statistics. Until a result is read, every value is the instrument's
    /// "no result" value 9.99999E+37 and the state is -1.
    /// </summary>
    public class ScopeMeasResult
    {
        public double Current { get; set; } = 9.99999e+37;
        public double Min { get; set; } = 9.99999e+37;
        public double Max { get; set; } = 9.99999e+37;
        public double Mean { get; set; } = 9.99999e+37;
        public double StdDev { get; set; } = 9.99999e+37;
        /// <summary>
        /// NoOfMeas has no initializer, so a new result counts 0 measurements while its values hold
        /// the no-result value.
        /// </summary>
        public int ResultState { get; set; } = -1;
        public int NoOfMeas { get; set; }
    }

    /// <summary>
    /// The parts of a separated jitter measurement.
    /// </summary>
    public struct VFSeparatedJitterData
    {
        /// <summary>
        /// Made with default or new VFSeparatedJitterData(), every field is 0 or false and
        /// ErrorCode is NoError; the constructor below differs only in the twelve double values it
        /// fills.
        /// </summary>
        public bool ContainsMeasuredValues;
        public int Transitions;
        public VFSeparatedJitterErrorCodeE ErrorCode;
        public double TotalJitterBitErrorRate;
        public double TotalJitter;
        public double RandomJitterRootMeanSquare;
        public double DeterministicJitterDualDiracDelta;
        public double PeriodicJitterRootMeanSquare;
        public double PeriodicJitterDualDiracDelta;
        public double BoundedUncorrelatedJitterDualDiracDelta;
        public double DataDependentJitterPeakToPeak;
        public double DutyCycleDistortion;
        public double InterSymbolInterferencePeakToPeak;
        public double ScopeRJrms;
        public double F2_Jitter;

        /// <summary>
        /// Sets every jitter value to the given one.
        /// </summary>
        public VFSeparatedJitterData(double value)
        {
            // The constructor always clears ContainsMeasuredValues, Transitions and ErrorCode,
            // whatever value is passed.
            ContainsMeasuredValues = false;
            Transitions = 0;
            ErrorCode = VFSeparatedJitterErrorCodeE.NoError;
            // All twelve doubles, the bit error rate included, get the same number: new
            // VFSeparatedJitterData(9.99999e+37) fills each with the value ScopeMeasResult uses
            // for no result.
            TotalJitterBitErrorRate = value;
            TotalJitter = value;
            RandomJitterRootMeanSquare = value;
            DeterministicJitterDualDiracDelta = value;
            PeriodicJitterRootMeanSquare = value;
            PeriodicJitterDualDiracDelta = value;
            BoundedUncorrelatedJitterDualDiracDelta = value;
            DataDependentJitterPeakToPeak = value;
            DutyCycleDistortion = value;
            InterSymbolInterferencePeakToPeak = value;
            ScopeRJrms = value;
            F2_Jitter = value;
        }
    }

    public class AcquisitionSettings
    {
        public double Bandwidth { get; set; }
        /// <summary>
        /// NumberOfSamples is a double here, while VFScopeAcquisitionSetup.NrOfSamples is an int,
        /// so copying this one into that one needs an explicit cast, which drops any fraction.
        /// </summary>
        public double NumberOfSamples { get; set; }
        public double SampleRate { get; set; }
    }
}
