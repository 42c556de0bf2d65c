/*
 * Turns measurement, clock-recovery, TIE-filter, jitter-trend and separated-jitter settings into
 * SCPI command strings for the oscilloscope, and parses the scope's comma-separated replies back
 * into result objects. Most setters choose between two command dialects. Is90kScope selects the
 * measurement threshold syntax, and ScpiUsesNewClockMethodCommands also takes firmware Version
 * into account for the clock method headers. The GetResult overloads all end in one label-matching
 * parser over the :MEAS:RESULTS? reply, and that reply's layout depends on the send-valid state
 * set by SetResultSendState. The separated-jitter methods share the m_SeparatedJitterData field:
 * the Measure methods overwrite it from the parsed :MEASure:RJDJ:ALL? reply, and
 * GetSeparatedJitterData hands it out afterwards, so a measure call has to come first.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace TelbeRen.ValiFrame.Instruments
{
    public partial class VFAgDso: VFVisaInstrument, IVFRealTimeOscilloscope, IVFOscilloscope, IVFInstrument, IVFTimeBase, IVFTrigger, IVFScopeWaveform, IVFHistogram, IVFMaskTest, IVFMarker, IVFMeasurement, IVFEzjitPlus, IVFPatternSearch, IVFEqualizer
    {
        /// <summary>
        /// Sends one group of commands for each entry of ParameterList, in list order, so a later
        /// entry can override a setting sent by an earlier one. A null setup or a null list sends
        /// nothing and also skips the final pause. Entry types not named in the switch are ignored
        /// without error.
        /// </summary>
        public void SetMeasurementParameter(VFScopeMeasurementSetup measurementSetup)
        {
            if (measurementSetup != null && measurementSetup.ParameterList != null)
            {
                // One builder is reused for every entry and cleared at the top of each pass, so
                // text from the previous entry never leaks into the next command.
                StringBuilder command = new StringBuilder();

                foreach (DsoMeasParTypeE item in measurementSetup.ParameterList)
                {
                    command.Clear();

                    switch (item)
                    {
                        // Defines a delta-time measurement between two edges, both taken at the
                        // middle threshold. On the non-Is90kScope dialect the command reads
                        // ":MEAS:DEF DELT, <start transitions>, <start edge number>, MIDD, <stop
                        // transitions>, <stop edge number>, MIDD".
                        case DsoMeasParTypeE.Midpoint:
                            command.Clear();
                            if (Is90kScope)
                                command.Append(":MEAS:DELT:DEF ");
                            else
                                command.Append(":MEAS:DEF DELT, ");
                            // GetSCPIforTransitions turns the edge direction into the transition
                            // keyword; the edge numbers are appended with their default ToString.
                            command.Append(measurementSetup.GetSCPIforTransitions(measurementSetup.StartEdgeDirection));
                            command.Append(", " + measurementSetup.StartEdgeNumber);
                            command.Append(", MIDD"); //MIDDle
                            command.Append(", " + measurementSetup.GetSCPIforTransitions(measurementSetup.StopEdgeDirection));
                            command.Append(", " + measurementSetup.StopEdgeNumber);
                            command.Append(", MIDD"); //MIDDdle
                            SendCommand(command.ToString());
                            break;
                        // Sets the edge window: starting point, stopping point, then
                        // NumberOfHitsBeforeStart. The argument order is the same on both
                        // dialects; only the header differs.
                        case DsoMeasParTypeE.HorizontalRange:
                            command.Clear();
                            if (Is90kScope)
                                command.Append(":MEAS:CGR:EWIN ");
                            else
                                command.Append(":MEAS:DEF EWIN, ");
                            command.Append(measurementSetup.HorizontalStartingPoint);
                            command.Append(", " + measurementSetup.HorizontalStoppingPoint);
                            command.Append(", " + measurementSetup.NumberOfHitsBeforeStart);
                            SendCommand(command.ToString());
                            break;
                        // On the Is90kScope dialect thresholds are per source, and the method
                        // (PERC or ABS) is chosen in its own command before the values are sent.
                        // The other dialect puts method and values in one command and appends the
                        // source at the end.
                        case DsoMeasParTypeE.VerticalThreshold:
                            command.Clear();
                            if (Is90kScope)
                            {
                                if (measurementSetup.ThresholdRelative)
                                {
                                    // In the relative case the top-base method is sent before the
                                    // threshold method and percentages; the absolute branch does
                                    // not touch top-base at all.
                                    SetMeasurementThresholdTopBaseMethod(measurementSetup);
                                    SendCommand(":MEAS:THR:METH " + measurementSetup.Source.ToString() + ", PERC");
                                    command.Append(":MEAS:THR:PERC ");
                                    command.Append(measurementSetup.Source);
                                    // Values go upper, middle, lower, each formatted by
                                    // ToScpiString.
                                    command.Append(", " + measurementSetup.ThresholdUpperPercentage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdMiddlePercentage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdLowerPercentage.ToScpiString());
                                }
                                else
                                {
                                    SendCommand(":MEAS:THR:METH " + measurementSetup.Source.ToString() + ", ABS");
                                    command.Append(":MEAS:THR:ABS ");
                                    command.Append(measurementSetup.Source);
                                    command.Append(", " + measurementSetup.ThresholdUpperVoltage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdMiddleVoltage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdLowerVoltage.ToScpiString());
                                }
                            }
                            else
                            {
                                command.Append(":MEAS:DEF THR");
                                if (measurementSetup.ThresholdRelative)
                                {
                                    command.Append(", PERC");
                                    command.Append(", " + measurementSetup.ThresholdUpperPercentage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdMiddlePercentage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdLowerPercentage.ToScpiString());
                                }
                                else
                                {
                                    command.Append(", VOLT");
                                    command.Append(", " + measurementSetup.ThresholdUpperVoltage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdMiddleVoltage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdLowerVoltage.ToScpiString());
                                }
                                // The source is the last argument here, whereas the Is90kScope
                                // commands put it straight after the header.
                                command.Append(", " + measurementSetup.Source);
                            }
                            SendCommand(command.ToString());
                            break;
                        // Only selects how top and base are determined. No threshold values are
                        // sent apart from those the chosen method carries itself.
                        case DsoMeasParTypeE.TopBase:
                            command.Clear();
                            if (Is90kScope)
                                SetMeasurementThresholdTopBaseMethod(measurementSetup);
                            else
                                SetMeasurementThresholdTopBaseMethodLegacy(measurementSetup);
                            break;
                        // On the Is90kScope dialect hysteresis is a threshold method of its own
                        // and takes two commands: first select HYST, then send range followed by
                        // level.
                        case DsoMeasParTypeE.Hysteresis:
                            command.Clear();
                            if (Is90kScope)
                            {
                                command.Append(":MEAS:THR:METH ");
                                command.Append(measurementSetup.Source);
                                command.Append(", HYST"); //HYSTeresis
                                SendCommand(command.ToString());
                                command.Clear();
                                command.Append(":MEAS:THR:HYST ");
                                command.Append(measurementSetup.Source);
                                command.Append(", " + measurementSetup.ThresholdHysteresisRange.ToScpiString());
                                command.Append(", " + measurementSetup.ThresholdHysteresisLevel.ToScpiString());
                            }
                            else
                            {
                                // The legacy dialect gets the hysteresis as three absolute voltage
                                // thresholds: upper = level + range, middle = level, lower = level
                                // - range. With level 0.2 and range 0.05 the values sent are 0.25,
                                // 0.2 and 0.15, followed by the source.
                                command.Append(":MEAS:DEF THR,VOLT");
                                command.Append("," + (measurementSetup.ThresholdHysteresisLevel + measurementSetup.ThresholdHysteresisRange).ToScpiString());
                                command.Append("," + measurementSetup.ThresholdHysteresisLevel.ToScpiString());
                                command.Append("," + (measurementSetup.ThresholdHysteresisLevel - measurementSetup.ThresholdHysteresisRange).ToScpiString());
                                command.Append("," + measurementSetup.Source);
                            }
                            SendCommand(command.ToString());
                            break;
                        // Sends in one pass what the Midpoint, HorizontalRange and
                        // VerticalThreshold cases send separately, then the top-base method. Here
                        // top-base always follows the thresholds, while the relative
                        // VerticalThreshold case sends it before them.
                        case DsoMeasParTypeE.DataDevicePeriodWithin:
                            command.Clear();

                            if (Is90kScope)
                            {
                                SendCommand(":MEAS:DELT:DEF " + measurementSetup.GetSCPIforTransitions(measurementSetup.StartEdgeDirection) + ", " +
                                    measurementSetup.StartEdgeNumber + ", MIDD"
                                    + ", " + measurementSetup.GetSCPIforTransitions(measurementSetup.StopEdgeDirection) + ", " +
                                    measurementSetup.StopEdgeNumber + ", MIDD");

                                SendCommand(":MEAS:CGR:EWIN , " + measurementSetup.HorizontalStartingPoint + ", " +
                                    measurementSetup.HorizontalStoppingPoint + ", " + measurementSetup.NumberOfHitsBeforeStart);

                                if (measurementSetup.ThresholdRelative)
                                {
                                    SendCommand(":MEAS:THR:METH " + measurementSetup.Source.ToString() + ", PERC");
                                    command.Append(":MEAS:THR:PERC ");
                                    command.Append(measurementSetup.Source);
                                    command.Append(", " + measurementSetup.ThresholdUpperPercentage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdMiddlePercentage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdLowerPercentage.ToScpiString());
                                }
                                else
                                {
                                    SendCommand(":MEAS:THR:METH " + measurementSetup.Source.ToString() + ", ABS");
                                    command.Append(":MEAS:THR:ABS ");
                                    command.Append(measurementSetup.Source);
                                    command.Append(", " + measurementSetup.ThresholdUpperVoltage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdMiddleVoltage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdLowerVoltage.ToScpiString());
                                }
                                SendCommand(command.ToString());
                                // Top-base goes after the thresholds, for relative and absolute
                                // thresholds alike.
                                SetMeasurementThresholdTopBaseMethod(measurementSetup);
                            }
                            else
                            {
                                // Uses the same legacy commands as the separate cases, sent as
                                // whole strings; only the threshold command reuses the builder.
                                SendCommand(":MEAS:DEF DELT, " +
                                    measurementSetup.GetSCPIforTransitions(measurementSetup.StartEdgeDirection) + ", " + measurementSetup.StartEdgeNumber + ", MIDD, "
                                    + measurementSetup.GetSCPIforTransitions(measurementSetup.StopEdgeDirection) + ", " + measurementSetup.StopEdgeNumber + ", MIDD");

                                SendCommand(":MEAS:DEF EWIN, " +
                                    measurementSetup.HorizontalStartingPoint + ", " + measurementSetup.HorizontalStoppingPoint + ", " + measurementSetup.NumberOfHitsBeforeStart);

                                command.Append(":MEAS:DEF THR");
                                if (measurementSetup.ThresholdRelative)
                                {
                                    command.Append(", PERC");
                                    command.Append(", " + measurementSetup.ThresholdUpperPercentage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdMiddlePercentage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdLowerPercentage.ToScpiString());
                                }
                                else
                                {
                                    command.Append(", VOLT");
                                    command.Append(", " + measurementSetup.ThresholdUpperVoltage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdMiddleVoltage.ToScpiString());
                                    command.Append(", " + measurementSetup.ThresholdLowerVoltage.ToScpiString());
                                }
                                command.Append(", " + measurementSetup.Source);
                                SendCommand(command.ToString());

                                // The legacy top-base command is sent last, mirroring the order of
                                // the Is90kScope branch.
                                SetMeasurementThresholdTopBaseMethodLegacy(measurementSetup);
                            }
                            break;
                        default:
                            break;
                    }
                }

                // A fixed 500 ms pause, taken once per call after all entries are sent, before
                // control returns to the caller.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Sets the thresholds for topbase measurements. This does not enable the measurement or adds it to the measurements.
        /// If this is not set manually, it will be set to the standard method
        /// </summary>
        /// <param name="measurementSetup">The measurement setup including the threshold method</param>
        private void SetMeasurementThresholdTopBaseMethod(VFScopeMeasurementSetup measurementSetup)
        {
            // Maps ThresholdMethod onto the per-source top-base command, with Auto sent as STAN.
            // MinMax and Absolute send identical commands here (ABS plus upper and lower voltage),
            // so on this dialect the two behave alike. An unknown value sends nothing.
            switch (measurementSetup.ThresholdMethod)
            {
                case ThresholdMethodE.Auto:
                    SendCommand(":MEAS:THR:TOPB:METH " + measurementSetup.Source.ToString() + ", STAN");
                    break;
                case ThresholdMethodE.HistogramOnly:
                    SendCommand(":MEAS:THR:TOPB:METH " + measurementSetup.Source.ToString() + ", HISTONLY");
                    break;
                case ThresholdMethodE.MinMax:
                    SendCommand(":MEAS:THR:TOPB:METH " + measurementSetup.Source.ToString() + ", ABS");
                    SendCommand(":MEAS:THR:TOPB:ABS " + measurementSetup.Source.ToString() + ", " + measurementSetup.ThresholdUpperVoltage.ToScpiString()
                        + ", " + measurementSetup.ThresholdLowerVoltage.ToScpiString());
                    break;
                case ThresholdMethodE.Absolute:
                    SendCommand(":MEAS:THR:TOPB:METH " + measurementSetup.Source.ToString() + ", ABS");
                    SendCommand(":MEAS:THR:TOPB:ABS " + measurementSetup.Source.ToString() + ", " + measurementSetup.ThresholdUpperVoltage.ToScpiString() +
                        ", " + measurementSetup.ThresholdLowerVoltage.ToScpiString());
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Sets the thresholds for topbase measurements. This does not enable the measurement or adds it to the measurements.
        /// If this is not set manually, it will be set to the standard method
        /// </summary>
        /// <param name="measurementSetup">The measurement setup including the threshold method</param>
        private void SetMeasurementThresholdTopBaseMethodLegacy(VFScopeMeasurementSetup measurementSetup)
        {
            // The legacy form is a single ":MEAS:DEF TOPB, ..." command with no source. Absolute
            // appends upper then lower voltage in place of a keyword. For an unknown method the
            // bare ":MEAS:DEF TOPB" is still sent.
            StringBuilder command = new StringBuilder();

            command.Append(":MEAS:DEF TOPB");

            switch (measurementSetup.ThresholdMethod)
            {
                case ThresholdMethodE.Auto:
                    command.Append(", STAN"); //STANdard
                    break;
                case ThresholdMethodE.HistogramOnly:
                    command.Append(", HISTONLY"); //HISTONLY
                    break;
                case ThresholdMethodE.MinMax:
                    command.Append(", MINM"); //MINMax
                    break;
                case ThresholdMethodE.Absolute:
                    command.Append(", " + measurementSetup.ThresholdUpperVoltage.ToScpiString());
                    command.Append(", " + measurementSetup.ThresholdLowerVoltage.ToScpiString()); //ABSolute
                    break;
                default: break;
            }
            SendCommand(command.ToString());
        }

        /// <summary>
        /// Controls whether the result list carries a state field. GetResult reads this back with
        /// :MEAS:SEND? to decide how to step through :MEAS:RESULTS?.
        /// </summary>
        public void SetResultSendState(bool state)
        {
            if (state)
                this.SendCommand(":MEAS:SEND 1");
            else
                this.SendCommand(":MEAS:SEND 0");
        }

        /// <summary>
        /// Finds one measurement in the :MEAS:RESULTS? reply by its label and reads the fields
        /// after it. The label is the measurement name followed by the sources in parentheses.
        /// "Rise time" with a single-ended Channel1 (real-edge off) and NoSource gives "Rise
        /// time(1)"; "Time" with Channel1 and Channel3 gives "Time(1-3)". If the label is missing,
        /// or too few fields follow it, a default ScopeMeasResult comes back.
        /// </summary>
        public ScopeMeasResult GetResult(string measurement, ScopeSourceE source1, ScopeSourceE source2)
        {
            SendCommand(":ACQ:COMP:STAT 1");

            // Read in the same call as the results because it decides the field layout parsed
            // below.
            bool valid = this.QueryBool("Send Valid", ":MEAS:SEND? ");

            // The reply is split at every comma, so labels and numbers end up in one flat string
            // array that is scanned for the label.
            string[] resultArray = this.QueryString(":MEAS:RESULTS? ").Split(',');
            string measurementString = measurement;
            string source1Name = "";
            string source2Name = "";

            ScopeMeasResult result = new ScopeMeasResult();

            source1Name = this.GetMeasurementSourceName(source1);
            source2Name = this.GetMeasurementSourceName(source2);

            // Two names are joined as "a-b", a single name stands alone, and with no names the
            // bare measurement name has to match.
            if (source1Name != "" && source2Name != "")
                measurementString = measurementString + "(" + source1Name + "-" + source2Name + ")";
            else if (source1Name != "")
                measurementString = measurementString + "(" + source1Name + ")";
            else if (source2Name != "")
                measurementString = measurementString + "(" + source2Name + ")";

            for (int n = 0; n < resultArray.Length; n++)
            {
                // The match is exact and case-sensitive, and the first match wins. The length
                // check requires six fields after the label.
                if (resultArray[n] == measurementString && resultArray.Length > n + 6)
                {
                    result.Current = ParseDouble(resultArray[n + 1]);
                    // With send-valid on and the label at index n: Current comes from n+1 and
                    // ResultState from n+2. Then n is bumped, so Min, Max, Mean, StdDev and
                    // NoOfMeas are read from the original n+3 to n+7. With send-valid off there is
                    // no state field and those five come from n+2 to n+6.
                    if (valid)
                    {
                        result.ResultState = ParseInt(resultArray[n + 2]);
                        n = n + 1;
                    }
                    else
                    {
                        // -1 is also what ParseInt returns for text that is not a number.
                        result.ResultState = -1; // not calculated
                    }

                    result.Min = ParseDouble(resultArray[n + 2]);
                    result.Max = ParseDouble(resultArray[n + 3]);
                    result.Mean = ParseDouble(resultArray[n + 4]);
                    result.StdDev = ParseDouble(resultArray[n + 5]);
                    result.NoOfMeas = ParseInt(resultArray[n + 6]);

                    return result;
                }
            }

            return result;
        }
        /// <summary>
        /// Parses through double so replies in exponent form, such as "1E+02", still give an int
        /// (100). The cast truncates toward zero, so "7.9" gives 7; unparsable text gives -1. The
        /// invariant culture keeps the decimal point independent of the machine locale.
        /// </summary>
        private int ParseInt(string stringToParse)
        {
            int returnValue;

            double doubleTest;

            if (double.TryParse(stringToParse, NumberStyles.Float, CultureInfo.InvariantCulture, out doubleTest))
                returnValue = (int)doubleTest;
            else
                returnValue = -1;

            return returnValue;
        }
        /// <summary>
        /// Invariant-culture float parse that returns NaN instead of throwing when the text does
        /// not parse.
        /// </summary>
        private double ParseDouble(string stringToParse)
        {
            double returnValue;
            if (!double.TryParse(stringToParse, NumberStyles.Float, CultureInfo.InvariantCulture, out returnValue))
                returnValue = Double.NaN;
            return returnValue;
        }
        /// <summary>
        /// Gives the name the scope prints inside a result label for a source. Differential
        /// Channel1 and Channel2 depend on m_NumberOfChannels: with 2 channels they give "1-2" and
        /// "1+2", otherwise "1-3" and "2-4". Channels 1 and 3 gain an R suffix when real-edge input
        /// is enabled. Sources not listed, such as NoSource, give an empty string, which GetResult
        /// treats as absent.
        /// </summary>
        private string GetMeasurementSourceName(ScopeSourceE source)
        {
            switch (source)
            {
                case ScopeSourceE.Channel1:
                    // Differential mode is checked before real-edge input, so a differential
                    // channel never gets the R suffix.
                    if (GetSource(source).GetDifferential())
                    {
                        if (m_NumberOfChannels == 2)
                        {
                            return "1-2";
                        }
                        else
                        {
                            return "1-3";
                        }
                    }
                    else if (IsRealEdgeInputEnabled())
                    {
                        return "1R";
                    }
                    else
                        return "1";
                case ScopeSourceE.Channel2:
                    if (GetSource(source).GetDifferential())
                    {
                        if (m_NumberOfChannels == 2)
                        {
                            return "1+2";
                        }
                        else
                        {
                            return "2-4";
                        }
                    }
                    return "2";
                case ScopeSourceE.Channel3:
                    if (GetSource(source).GetDifferential())
                    {
                        return "1+3";
                    }
                    else if (IsRealEdgeInputEnabled())
                    {
                        return "3R";
                    }
                    else
                        return "3";
                case ScopeSourceE.Channel4:
                    if (GetSource(source).GetDifferential())
                    {
                        return "2+4";
                    }
                    return "4";
                case ScopeSourceE.Math1:
                    return "f1";
                case ScopeSourceE.Math2:
                    return "f2";
                case ScopeSourceE.Math3:
                    return "f3";
                case ScopeSourceE.Math4:
                    return "f4";
                case ScopeSourceE.Math5:
                    return "f5";
                case ScopeSourceE.Math6:
                    return "f6";
                case ScopeSourceE.MathTMP:
                    return "mt";
                default: return "";
            }
        }

        /// <summary>
        /// Maps a measurement type to the label text it is looked up by, then defers to the string
        /// overload. Types that are not mapped search for "unknown" plus the sources.
        /// </summary>
        public ScopeMeasResult GetResult(DsoMeasE measType, ScopeSourceE source1, ScopeSourceE source2)
        {
            string measString = "unknown";

            switch (measType)
            {
                case DsoMeasE.DataTie:
                    measString = "Data TIE";
                    break;
                case DsoMeasE.RiseTime:
                    measString = "Rise time";
                    break;
                case DsoMeasE.FallTime:
                    measString = "Fall time";
                    break;
                case DsoMeasE.Time:
                    measString = "Time";
                    break;
                case DsoMeasE.Voltage:
                    measString = "V middle";
                    break;
                case DsoMeasE.Amplitude:
                    measString = "V amptd";
                    break;
                case DsoMeasE.Peak:
                    measString = "V p-p";
                    break;
                case DsoMeasE.DeviceChange:
                    measString = "DDPWS";
                    break;
                default:
                    break;
            }

            return this.GetResult(measString, source1, source2);
        }

        /// <summary>
        /// Single-source form: NoSource maps to an empty name, so the label carries only one source
        /// in parentheses.
        /// </summary>
        public ScopeMeasResult GetResult(string measurement, ScopeSourceE source)
        {
            return this.GetResult(measurement, source, ScopeSourceE.NoSource);
        }

        public ScopeMeasResult GetResult(DsoMeasE measType, ScopeSourceE source)
        {
            return this.GetResult(measType, source, ScopeSourceE.NoSource);
        }

        /// <summary>
        /// Clearing can fail with the scope's invalid-selection error. That one error, recognised
        /// by its message text, is logged and ignored. Any other exception is rethrown by the bare
        /// throw with its stack intact.
        /// </summary>
        public void ClearMeasurements()
        {
            try
            {
                SendCommand(":MEAS:CLEar");
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("'25,\"This entry isn't a valid selection."))
                {
                    Log.Internal(ex.Message);
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Points the clock-recovery method at a waveform source by appending ":SOUR
        /// &lt;source&gt;" to the header from GetClockMethodCommand, so it follows the same
        /// firmware switch as SetClockMethod.
        /// </summary>
        [InstrumentOption(OptionName = "E2688A High-Speed Serial Data Analysis or N5400A/N5401A EZJIT+")]
        public void SetClockMethodWaveformSource(ScopeSourceE source)
        {
            StringBuilder command = new StringBuilder();
            command.Append(GetClockMethodCommand());
            command.Append(":SOUR ");
            command.Append(source);
            SendCommand(command.ToString());
        }

        /// <summary>
        /// Builds one clock-recovery command on the header from GetClockMethodCommand. Explicit
        /// sends source, transition keyword and multiplier. Fixed sends AUTO, SEMI with a
        /// frequency, or for Manual just a frequency. A FixedMode outside these three sends
        /// nothing. A clockMethodType other than Explicit or Fixed throws NotImplementedException
        /// before anything is sent.
        /// </summary>
        [InstrumentOption(OptionName = "E2688A High-Speed Serial Data Analysis or N5400A/N5401A EZJIT+")]
        public void SetClockMethod(DsoClockMethodE clockMethodType, VFScopeClockMethodSetup clockSetup)
        {
            string measClockMethodCommand = GetClockMethodCommand();

            StringBuilder command = new StringBuilder();

            command.Append(measClockMethodCommand);

            switch (clockMethodType)
            {
                case DsoClockMethodE.Explicit:
                    {
                        command.Append(" EXPlicit, ");
                        command.Append(clockSetup.Source);
                        command.Append(", ");
                        command.Append(clockSetup.GetSCPIforTransitions(clockSetup.ClockEdges));
                        command.Append(", ");
                        command.Append(clockSetup.ClockMultiplier);
                        SendCommand(command.ToString());
                        break;
                    }

                case DsoClockMethodE.Fixed:
                    {
                        switch (clockSetup.FixedMode)
                        {
                            case FixedModeE.Auto:
                                command.Append(" FIXed, AUTO");
                                SendCommand(command.ToString());
                                break;
                            case FixedModeE.Semi:
                                command.Append(" FIXed, SEMI, ");
                                command.Append(clockSetup.Frequency.ToScpiString());
                                SendCommand(command.ToString());
                                break;
                            case FixedModeE.Manual:
                                command.Append(" FIXed, ");
                                command.Append(clockSetup.Frequency.ToScpiString());
                                SendCommand(command.ToString());
                                break;
                            default:
                                break;
                        }
                        break;
                    }
                default:
                    throw new NotImplementedException(clockMethodType.ToString());
            }
        }

        /// <summary>
        /// Returns the analysis-subsystem header when ScpiUsesNewClockMethodCommands is true,
        /// otherwise the measurement-subsystem header.
        /// </summary>
        private string GetClockMethodCommand()
        {
            if (ScpiUsesNewClockMethodCommands())
                return ":ANAL:CLOC:METH";

            return ":MEAS:CLOC:METH";
        }
        /// <summary>
        /// True only on an Is90kScope instrument whose Version is strictly greater than 5.30.
        /// Version compares major, then minor, as integers, so 5.30 itself stays on the old
        /// commands while 5.31 or 6.0 switch to the new ones.
        /// </summary>
        private bool ScpiUsesNewClockMethodCommands()
        {
            if (Is90kScope && Version > new Version(5,30))
                return true;

            return false;
        }

        /// <summary>
        /// This header is written out in full and does not go through GetClockMethodCommand; the
        /// enum name of edgeDirection is appended as it is.
        /// </summary>
        [InstrumentOption(OptionName = "E2688A High-Speed Serial Data Analysis or N5400A/N5401A EZJIT+")]
        public void SetClockRecoveryEdgeDirection(ClockRecoveryEdgeDirectionE edgeDirection)
        {
            SendCommand(":MEASure:CLOCk:METHod:EDGE " + edgeDirection);
        }

        /// <summary>
        /// Sets a phase-locked-loop clock recovery. The explicit variants name a reference source,
        /// transition keyword and multiplier before frequency and loop bandwidth; the plain
        /// variants send only frequency and loop bandwidth. The second-order variants add Peaking,
        /// but only under the new command set. Any other method type throws NotImplementedException
        /// without sending anything.
        /// </summary>
        [InstrumentOption(OptionName = "E2688A High-Speed Serial Data Analysis or N5400A/N5401A EZJIT+")]
        public void SetClockMethodOjtf(DsoClockMethodJtfE clockMethodType, VFScopeClockMethodSetup clockSetup)
        {
            string clockMethodJtfCommand = GetClockMethodOjtfCommand();

            switch (clockMethodType)
            {
                case DsoClockMethodJtfE.ExplicitFirstOrderPhaseLockedLoop:
                    SendCommand(clockMethodJtfCommand + " EXPFOPLL, " + clockSetup.Source + ", " +
                        clockSetup.GetSCPIforTransitions(clockSetup.ClockEdges) + ", " + clockSetup.ClockMultiplier + ", " + clockSetup.Frequency.ToScpiString() + ", " + clockSetup.LoopBandwidth.ToScpiString());
                    break;
                case DsoClockMethodJtfE.ExplicitSecondOrderPhaseLockedLoop:
                    SendCommand(GetExplicitSecondOrderPhaseLockedLoopCommand(clockSetup, clockMethodJtfCommand));
                    break;
                case DsoClockMethodJtfE.FirstOrderPhaseLockedLoop:
                    SendCommand(clockMethodJtfCommand + " FOPLL, " + clockSetup.Frequency.ToScpiString() + ", " + clockSetup.LoopBandwidth.ToScpiString());
                    break;
                case DsoClockMethodJtfE.SecondOrderPhaseLockedLoop:
                    SendCommand(GetSecondOrderPhaseLockedLoopCommand(clockSetup, clockMethodJtfCommand));
                    break;
                default:
                    throw new NotImplementedException(clockMethodType.ToString());
            }
        }

        /// <summary>
        /// On the new command set the loop variants have their own header; on the old one they
        /// share the ordinary clock-method header.
        /// </summary>
        private string GetClockMethodOjtfCommand()
        {
            if (ScpiUsesNewClockMethodCommands())
                return ":ANAL:CLOC:METH:OJTF";

            return ":MEAS:CLOC:METH";
        }

        /// <summary>
        /// Argument order is source, transitions, multiplier, frequency and loop bandwidth, with
        /// Peaking appended only on the new command set.
        /// </summary>
        private string GetExplicitSecondOrderPhaseLockedLoopCommand(VFScopeClockMethodSetup clockSetup, string clockMethodJtfCommand)
        {
            StringBuilder command = new StringBuilder();

            command.Append(clockMethodJtfCommand);
            command.Append(" EXPSOPLL, ");
            command.Append(clockSetup.Source + ", ");
            command.Append(clockSetup.GetSCPIforTransitions(clockSetup.ClockEdges) + ", ");
            command.Append(clockSetup.ClockMultiplier + ", ");
            command.Append(clockSetup.Frequency.ToScpiString() + ", ");
            command.Append(clockSetup.LoopBandwidth.ToScpiString());
            if (ScpiUsesNewClockMethodCommands())
            {
                command.Append(", ");
                command.Append(clockSetup.Peaking.ToScpiString());
            }

            return command.ToString();
        }

        /// <summary>
        /// Without an explicit clock only frequency and loop bandwidth are sent, plus Peaking on
        /// the new command set.
        /// </summary>
        private string GetSecondOrderPhaseLockedLoopCommand(VFScopeClockMethodSetup clockSetup, string clockMethodJtfCommand)
        {
            StringBuilder command = new StringBuilder();

            command.Append(clockMethodJtfCommand);
            command.Append(" SOPLL, ");
            command.Append(clockSetup.Frequency.ToScpiString() + ", ");
            command.Append(clockSetup.LoopBandwidth.ToScpiString());

            if (ScpiUsesNewClockMethodCommands())
            {
                command.Append(", ");
                command.Append(clockSetup.Peaking.ToScpiString());
            }

            return command.ToString();
        }

        /// <summary>
        /// The frequencies and filter type go out before the state, so the filter is fully
        /// configured by the time it is switched. FilterType is sent by its enum name.
        /// </summary>
        public void SetTieFilter(VFScopeTieFilterSetup setup)
        {
            SendCommand(":MEASure:TIEFilter:STARt " + setup.StartFrequency.ToScpiString());
            SendCommand(":MEASure:TIEFilter:STOP " + setup.StopFrequency.ToScpiString());
            SendCommand(":MEASure:TIEFilter:TYPE " + setup.FilterType);

            if (setup.State)
                SendCommand(":MEASure:TIEFilter:STATe 1");
            else
                SendCommand(":MEASure:TIEFilter:STATe 0");
        }

        /// <summary>
        /// Each feature is configured before its switch command. The point count goes out before
        /// smoothing is enabled, offset and range after MANual is selected, and the trend itself is
        /// switched last. With smoothing or manual scaling off, the point count, offset and range
        /// are not sent.
        /// </summary>
        [InstrumentOption("E2681A Jitter Analysis Software or N5400A/N5401A EZJIT+")]
        public void SetJitterTrend(VFScopeJitterTrendSetup setup)
        {
            if (setup.Smoothing)
            {
                SendCommand(":MEASure:JITTer:TRENd:SMOoth:POINts " + setup.SmoothingPoints);
                SendCommand(":MEASure:JITTer:TRENd:SMOoth 1");
            }
            else
                SendCommand(":MEASure:JITTer:TRENd:SMOoth 0");

            if (setup.ManualScaling)
            {
                SendCommand(":MEASure:JITTer:TRENd:VERTical MANual");
                SendCommand(":MEASure:JITTer:TRENd:VERTical:OFFSet " + setup.Offset.ToScpiString());
                SendCommand(":MEASure:JITTer:TRENd:VERTical:RANGe " + setup.Range.ToScpiString());
            }
            else
                SendCommand(":MEASure:JITTer:TRENd:VERTical AUTO");

            if (setup.State)
                SendCommand(":MEASure:JITTer:TRENd 1");
            else
                SendCommand(":MEASure:JITTer:TRENd 0");
        }

        /// <summary>
        /// Single-acquisition form, equivalent to one average.
        /// </summary>
        public bool MeasureSeparatedJitter()
        {
            return this.MeasureSeparatedJitter(1);
        }

        /// <summary>
        /// Measure the separated jitter.
        /// </summary>
        /// <returns>True if successfully measured. False if not.</returns>
        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public bool MeasureSeparatedJitter(int averages)
        {
            // Resets to NaN data first, so a failure below leaves no stale result from an earlier
            // run.
            m_SeparatedJitterData = new VFSeparatedJitterData(double.NaN);

            // Without a connection the field is built from 5e-12 and marked as measured, so
            // offline callers get numbers and true back.
            if (!Connected)
            {
                // Just return some dummy data, to not invalidate simulations
                m_SeparatedJitterData = new VFSeparatedJitterData(5e-12)
                {
                    ContainsMeasuredValues = true,
                };
                return true;
            }
            else
            {
                string[] results = new string[] { "" };
                try
                {
                    // Clear display (Begin a new jitter collection.)
                    ClearDisplay();
                    // A short pause after clearing, before RJDJ is switched on and acquisition
                    // starts.
                    Thread.Sleep(100);
                    SendCommand(":MEASure:RJDJ:STATe ON");

                    // One Digitize per average, with a 50 ms pause after each. An averages value
                    // of zero or less skips acquisition and only queries the current results.
                    for (int i = averages; i > 0; i--)
                    {
                        Digitize();
                        Thread.Sleep(50);
                    }

                    // All RJDJ results arrive in one reply, and the split array is parsed into the
                    // shared field.
                    results = QueryString(":MEASure:RJDJ:ALL?").Split(',');
                    m_SeparatedJitterData = SplitJitterStringIntoSepartedValues(results);
                }
                catch
                {
                    // Any failure returns false, and the field keeps the NaN data set at the
                    // start.
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Measures the separated jitter with a minimum desired number of transitions.
        /// This function will measure and check the transition count,
        /// looping back and digitizing then forcing new measurements until the transition
        /// count exceeds the minimum required.
        /// </summary>
        /// <param name="transitions">The minimum desired number of transitions (should be matched with SetBER()).</param>
        /// <param name="maxRun">Used to prevent infinite loops/run-aways. Consider the number of transitions to be obtained with RJDJ module relative to the amount of time you can wait. This number gets decreased with each measurement.</param>
        /// <returns>True if successfully measured. False if not.</returns>
        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public bool MeasureSeparatedJitterT(int transitions, int maxRun)
        {
            // Holds the transition count from the previous pass; each pass compares against it to
            // see whether the count is still growing.
            int lastCount = 0;
            bool measured = true;

            // Offline, the field is reset to NaN data and true is returned without measuring.
            if (!Connected)
            {
                m_SeparatedJitterData = new VFSeparatedJitterData(double.NaN);
                return measured;
            }

            // Marks the current data as unmeasured so the first pass does not take lastCount from
            // an earlier run; lastCount stays 0 until a pass has parsed measured values.
            m_SeparatedJitterData.ContainsMeasuredValues = false;
            string[] results;

            try
            {
                ClearDisplay();

                SendCommand(":MEASure:RJDJ:STATe ON");

                // Each pass digitizes once and re-reads all RJDJ results. The loop ends when the
                // count reaches transitions, when it drops below the previous count, or when
                // maxRun runs out. maxRun is spent only on passes where the count did not change.
                // With maxRun 10 and repeated E43 stalls: 10/2=5 then 4; next 4/2=2 then 1; next
                // 1/2=0 then -1, which ends the loop.
                do
                {
                    // if we have divide by 2 error, reduce maxRun by 50%
                    if (m_SeparatedJitterData.ContainsMeasuredValues)
                        lastCount = m_SeparatedJitterData.Transitions;

                    Digitize();
                    Thread.Sleep(10);
                    results = QueryString(":MEASure:RJDJ:ALL?").Split(new char[] { ',' });

                    m_SeparatedJitterData = SplitJitterStringIntoSepartedValues(results);

                    // An unchanged count means the pass added nothing. Error codes E43 and E46
                    // halve the remaining budget before the usual decrement.
                    if (m_SeparatedJitterData.Transitions == lastCount)
                    {
                        if ((m_SeparatedJitterData.ErrorCode == VFSeparatedJitterErrorCodeE.E43) || (m_SeparatedJitterData.ErrorCode == VFSeparatedJitterErrorCodeE.E46)) // device too fast for RJDJ transition counter to keep up with digitize time.  No count increment
                            maxRun /= 2;    // save time

                        maxRun--;
                    }

                } while ((m_SeparatedJitterData.Transitions < transitions) && (m_SeparatedJitterData.Transitions >= lastCount) && (maxRun > 0));
            }
            catch
            {
                // Any failure inside the loop, including a parse or communication error, surfaces
                // as ApplicationException with a fixed message.
                throw new ApplicationException("Could not measure jitter!");
            }

            return measured;
        }

        /// <summary>
        /// Scans the flat reply with a window of three: element i as label, i+1 as value, i+2 as
        /// state. The window moves by one element, so every element is tried as a label. The tests
        /// are independent ifs, so one label can fill more than one field, and a later matching
        /// label overwrites an earlier one. Fields whose labels never appear keep whatever the NaN
        /// constructor gave them.
        /// </summary>
        public VFSeparatedJitterData SplitJitterStringIntoSepartedValues(string[] results)
        {
            VFSeparatedJitterData separatedJitterData = new VFSeparatedJitterData(double.NaN);

            for (int i = 0; i < results.Length - 2; i++)
            {
                string label = results[i];
                string resultString = results[i + 1];

                double resultState = ParseValue(results[i + 2]);

                // A state above 1 marks the value as not measured. A state that fails to parse is
                // NaN, which compares false, so its value is still taken.
                bool notMeasured = resultState > 1.0;

                // The TJ label's state is stored as ErrorCode even when its value is not measured,
                // truncated to int and cast to the error enum.
                if (label.Contains("TJ"))
                    separatedJitterData.ErrorCode = (VFSeparatedJitterErrorCodeE)(int)resultState;

                if (!notMeasured)
                {

                    if (label.Contains("TJ"))
                    {
                        // The BER is the label text between '(' and the trailing ')', so a label
                        // such as "TJ(1E-12)" yields 1e-12. Without '(' IndexOf gives -1, the
                        // whole label is parsed and the BER becomes NaN.
                        string ber = label;
                        ber = ber.Substring(ber.IndexOf('(') + 1);//delete text before '(' 
                        ber = ber.TrimEnd(')');
                        separatedJitterData.TotalJitterBitErrorRate = ParseValue(ber);
                        separatedJitterData.TotalJitter = this.ParseValue(resultString);
                        separatedJitterData.ContainsMeasuredValues = true;
                    }
                    // A label such as "Scope RJrms" also contains RJ and rms, so it is excluded
                    // here and read separately below.
                    if (label.Contains("RJ") && !label.Contains("Scope") && label.Contains("rms"))
                    {
                        separatedJitterData.RandomJitterRootMeanSquare = this.ParseValue(resultString);
                        separatedJitterData.ContainsMeasuredValues = true;
                    }
                    // DJ also occurs inside DDJ, but a label such as "DDJ(p-p)" contains neither
                    // d-d nor dd, so only the DDJ test takes it. Matching is case-sensitive.
                    if (label.Contains("DJ"))
                    {
                        if (label.Contains("d-d") || label.Contains("dd"))
                        {
                            separatedJitterData.DeterministicJitterDualDiracDelta = this.ParseValue(resultString);
                            separatedJitterData.ContainsMeasuredValues = true;
                        }
                    }
                    if (label.Contains("PJ") && label.Contains("rms"))
                    {
                        separatedJitterData.PeriodicJitterRootMeanSquare = this.ParseValue(resultString);
                        separatedJitterData.ContainsMeasuredValues = true;
                    }
                    if (label.Contains("PJ"))
                    {
                        if (label.Contains("d-d") || label.Contains("dd"))
                        {
                            separatedJitterData.PeriodicJitterDualDiracDelta = this.ParseValue(resultString);
                            separatedJitterData.ContainsMeasuredValues = true;
                        }
                    }
                    if (label.Contains("BUJ"))
                    {
                        if (label.Contains("d-d") || label.Contains("dd"))
                        {
                            separatedJitterData.BoundedUncorrelatedJitterDualDiracDelta = this.ParseValue(resultString);
                            separatedJitterData.ContainsMeasuredValues = true;
                        }
                    }
                    if (label.Contains("DDJ"))
                    {
                        if (label.Contains("p-p") || label.Contains("pp"))
                        {
                            separatedJitterData.DataDependentJitterPeakToPeak = this.ParseValue(resultString);
                            separatedJitterData.ContainsMeasuredValues = true;
                        }
                    }
                    if (label.Contains("DCD"))
                    {
                        separatedJitterData.DutyCycleDistortion = this.ParseValue(resultString);
                        separatedJitterData.ContainsMeasuredValues = true;
                    }
                    if (label.Contains("ISI"))
                    {
                        if (label.Contains("p-p") || label.Contains("pp"))
                        {
                            separatedJitterData.InterSymbolInterferencePeakToPeak = this.ParseValue(resultString);
                            separatedJitterData.ContainsMeasuredValues = true;
                        }
                    }
                    // The parsed double is truncated to int.
                    if (label.Contains("Transitions"))
                    {
                        separatedJitterData.Transitions = (int)this.ParseValue(resultString);
                        separatedJitterData.ContainsMeasuredValues = true;
                    }
                    // ScopeRJrms and F2_Jitter are stored but do not set ContainsMeasuredValues,
                    // so a reply that holds only these counts as no measurement.
                    if (label.Contains("Scope RJrms"))
                    {
                        separatedJitterData.ScopeRJrms = this.ParseValue(resultString);
                    }
                    if (label.Contains("F/2"))
                    {
                        separatedJitterData.F2_Jitter = this.ParseValue(resultString);
                    }
                }                
            }
            return separatedJitterData;
        }

        /// <summary>
        /// Same invariant-culture parse as ParseDouble: text that does not parse gives NaN.
        /// </summary>
        private double ParseValue(string sVal)
        {
            double dVal;
            if (!double.TryParse(sVal, NumberStyles.Float, CultureInfo.InvariantCulture, out dVal))
                dVal = double.NaN;

            return dVal;
        }

        /// <summary>
        /// Get the separated jitter results.
        /// </summary>
        /// <param name="separatedJitterData">The separated jitter data, will return Double.NaN on all properties if no valid measurment has been done</param>
        /// <returns></returns>
        public bool GetSeparatedJitterData(out VFSeparatedJitterData separatedJitterData)
        {
            // Hands out the stored data only if a parse marked it as measured. Otherwise it
            // returns a fresh NaN object that carries the stored error code when that code is not
            // NoError, so callers can still see why RJDJ produced nothing. The return value is
            // true in both branches, so the outcome has to be read from the data.
            if (m_SeparatedJitterData.ContainsMeasuredValues)
            {
                separatedJitterData = m_SeparatedJitterData;
            }
            else
            {
                separatedJitterData = new VFSeparatedJitterData(double.NaN);

                if (m_SeparatedJitterData.ErrorCode != VFSeparatedJitterErrorCodeE.NoError)
                    separatedJitterData.ErrorCode = m_SeparatedJitterData.ErrorCode;
            }
            return true;
        }

        /// <summary>
        /// Set the Bit Error Rate
        /// Use :MEAS:RJDJ:BER
        /// </summary>
        /// <param name="ber">The required BER</param>
        /// <returns></returns>
        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public bool SetBER(EzJitBerE ber)
        {
            // Sends only when connected, with the enum name of ber as the argument. Offline calls
            // do nothing and still return true.
            if (Connected)
            {
                SendCommand(":MEASure:RJDJ:BER " + ber);
            }
            return true;
        }

        /// <summary>
        /// Set the data length for the measurement
        /// Use :MEAS:RJDJ:PLEN
        /// </summary>
        /// <param name="mode">Use the Automatic mode. In this case no other paramters are needed</param>
        /// <param name="isiLead">The ISI Lead value</param>
        /// <param name="isiLag">The ISI Lag Value</param>
        /// <param name="numberOfBits">The number of bits</param>
        /// <returns></returns>
        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public bool SetDataLength(EzJitDataLengthModeE mode, int isiLead, int isiLag, int numberOfBits)
        {
            // Each mode uses only some of the arguments: UserDefined sends ARB with isiLead and
            // isiLag, Pattern sends numberOfBits alone, and Automatic sends none of them. Offline,
            // or with an unknown mode, nothing is sent, and true is returned either way.
            if (Connected)
            {
                switch (mode)
                {
                    case EzJitDataLengthModeE.UserDefined:
                        SendCommand(":MEAS:RJDJ:PLEN ARB, " + isiLead.ToString() + ", " + isiLag.ToString());
                        break;
                    case EzJitDataLengthModeE.Automatic:
                        SendCommand(":MEAS:RJDJ:PLEN AUTO");
                        break;
                    case EzJitDataLengthModeE.Pattern:
                        SendCommand(":MEAS:RJDJ:PLEN " + numberOfBits);
                        break;
                    default:
                        break;
                }
            }
            return true;
        }
    }
}
