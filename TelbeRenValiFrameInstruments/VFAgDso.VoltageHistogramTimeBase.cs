/*
 * Wraps SCPI commands for an oscilloscope in several groups: EZJIT+ random/deterministic jitter
 * settings, voltage and DDPWS measurements, eye height and eye width, histogram window and
 * statistics, time base, and trigger. Setters build a command from an enum name, or from a number
 * formatted with ToScpiString, and send it. Getters send a query and parse the reply by prefix, by
 * comma field or through QueryDouble and QueryBool. Most Measure methods first apply a
 * VFScopeMeasurementSetup, add the measurement, wait for the integration time and then read it.
 * Their Repeated variants skip the setup, call ClearDisplay, then wait and read the same way.
 * Histogram axis, mode and source are cached in fields by their setters, and some getters return
 * the cache instead of asking the instrument.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.VisaInstrument;

namespace TelbeRen.ValiFrame.Instruments
{
    public partial class VFAgDso : VFVisaInstrument, IVFRealTimeOscilloscope
    {

        #region Methods

        #region EZJIT+ Option

        /// <summary>
        /// Each read of this property builds a new ScpiParameter for the RJDJ units header, with
        /// IntervalDistribution passed as its default argument, so no instance is kept between
        /// calls.
        /// </summary>
        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public IInstrumentParameter<EzJitDisplayUnitE> DisplayUnit
        {
            get { return new ScpiParameter<EzJitDisplayUnitE>(this, ":MEASure:RJDJ:UNITs", EzJitDisplayUnitE.IntervalDistribution); }
        }


        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public EzJitDisplayUnitE GetDisplayUnit()
        {
            // When not connected, no query is sent and IntervalDistribution is returned.
            EzJitDisplayUnitE displayUnit = EzJitDisplayUnitE.IntervalDistribution;

            if (Connected)
            {
                // The reply is upper-cased and searched for the substring UNIT, so a reply
                // containing it in any letter case gives Units, and every other reply, including
                // an empty one, gives IntervalDistribution.
                if (this.QueryString(":MEASure:RJDJ:UNITs?").ToUpper().Contains("UNIT"))
                {
                    displayUnit = EzJitDisplayUnitE.Units;
                }
                else
                {
                    displayUnit = EzJitDisplayUnitE.IntervalDistribution;
                }
            }

            return displayUnit;
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public void SetDisplayUnit(EzJitDisplayUnitE displayUnit)
        {
            if (Connected)
            {
                // The enum member name is appended as the parameter text, so Units sends
                // ":MEASure:RJDJ:UNITs Units".
                this.SendCommand(":MEASure:RJDJ:UNITs " + displayUnit);
            }
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public bool SetRjDjBandwidth(EzJitRjDjBandwidthE rjDjBandwidthMode)
        {
            if (Connected)
            {
                this.SendCommand(":MEASure:RJDJ:BANDwidth " + rjDjBandwidthMode.ToString());
            }
            // True is returned whether or not a command was sent, so the result carries no
            // connection or instrument status.
            return true;
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public bool SetRjDjMethod(EzJitRjDjMethodE rjDjMethod)
        {
            if (Connected)
            {
                // Spectral sends one command. TailFit sends two in this order: first the method is
                // set to BOTH, then the report is set to TAILfit. Any other enum value sends
                // nothing, and the method still returns true.
                switch (rjDjMethod)
                {
                    case EzJitRjDjMethodE.Spectral:
                        SendCommand(":MEASure:RJDJ:METHod SPECtral");
                        break;
                    case EzJitRjDjMethodE.TailFit:
                        SendCommand(":MEASure:RJDJ:METHod BOTH");
                        SendCommand(":MEASure:RJDJ:REPort TAILfit");
                        break;
                }
            }
            return true;
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public bool SetRjDjSource(ScopeSourceE source)
        {
            if (Connected)
            {
                this.SendCommand(":MEASure:RJDJ:SOURce " + source);
            }
            return true;
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public void ScopeRandomJitterCalibrationStart()
        {
            // Unlike the setters above, this calibration start has no Connected check and always
            // sends the command.
            this.SendCommand(":MEASure:RJDJ:SCOPe:RJ:CALibrate");
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public bool GetRemoveScopeRandomJitter(out double rmsRJ)
        {
            // The reply is trimmed before matching, so surrounding whitespace or a line terminator
            // does not prevent the empty or "OFF" cases from matching.
            string result = this.QueryString(":MEASure:RJDJ:SCOP:RJ?").Trim();

            switch (result)
            {
                case "":
                case "OFF":
                    rmsRJ = 0.0;
                    return false;
            }

            // Any reply other than empty or OFF is split on commas, and the second field is parsed
            // with the invariant culture. For example, "ON,2E-13" gives rmsRJ = 2e-13 and true. A
            // reply with no comma has only one token, and indexing tokens[1] then throws.
            string[] tokens = result.Split(',');

            rmsRJ = double.Parse(tokens[1], CultureInfo.InvariantCulture);
            return true;
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public void SetRemoveScopeRandomJitter(EzRemoveScopeRjStateE state, double rmsRJ = 200e-15)
        {
            // rmsRJ is used only for On. An undefined enum value throws NotSupportedException
            // before anything is sent.
            switch (state)
            {
                case EzRemoveScopeRjStateE.On:
                    // With the default of 200e-15, this sends ":MEASure:RJDJ:SCOP:RJ ON,2E-13".
                    SendCommand(":MEASure:RJDJ:SCOP:RJ ON," + rmsRJ.ToScpiString());
                    break;
                case EzRemoveScopeRjStateE.Auto:
                    SendCommand(":MEASure:RJDJ:SCOP:RJ AUTO");
                    break;
                case EzRemoveScopeRjStateE.Off:
                    SendCommand(":MEASure:RJDJ:SCOP:RJ OFF");
                    break;
                default:
                    throw new NotSupportedException(string.Format("Unsupported EzRemoveScopeRjStateE '{0}'", state));
            }
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public double GetRandomJitterSpecified()
        {
            string result = this.QueryString(":MEASure:RJDJ:RJ?").Trim();

            // Empty or OFF gives the sentinel -1 instead of a reading. Callers must tell -1 apart
            // from a real RMS value, which is why this differs from GetRemoveScopeRandomJitter's
            // bool/out pattern.
            switch (result)
            {
                case "":
                case "OFF":
                    // something wrong!!!
                    return -1;
            }

            string[] tokens = result.Split(',');

            // Other replies are parsed like the scope-RJ query: the second comma field, invariant
            // culture. "ON,2E-13" returns 2e-13.
            return double.Parse(tokens[1], CultureInfo.InvariantCulture);
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public void SetRandomJitterSpecified(bool switchOn, double rmsRJ = 200e-15)
        {
            // When switchOn is false, rmsRJ is ignored and only OFF is sent.
            if (switchOn)
            {
                this.SendCommand(":MEASure:RJDJ:RJ ON," + rmsRJ.ToScpiString());
            }
            else
            {
                this.SendCommand(":MEASure:RJDJ:RJ OFF");
            }
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public void SetRJDJMeasureState(bool switchOn)
        {
            // The bool is turned into its SCPI text by the ToScpiString extension, and there is no
            // Connected check here.
            this.SendCommand(":MEASure:RJDJ:STATe " + switchOn.ToScpiString());
        }

        [InstrumentOption("N5400A/N5401A EZJIT+")]
        public bool GetRJDJMeasureState()
        {
            // The first argument is a label for QueryBool and the second is the query actually
            // sent.
            return QueryBool("Query RJDJ measurement state", ":MEASure:RJDJ:STATe?");
        }

        #endregion


        #region Add Voltage Measurements

        /// <summary>
        /// The setup is applied before the measurement is added so that its parameters are in force
        /// when the measurement starts. The wait uses TimeSpan.FromSeconds, so fractional seconds
        /// survive, for example 1.5 becomes a 1.5 s sleep. A negative integration time is rejected
        /// by Thread.Sleep. The query repeats the same averageSetup and source text as the add
        /// command.
        /// </summary>
        public double MeasureVAverage(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, AvergaeMeasE averageSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            SendCommand(":MEASure:VAVerage " + averageSetup.ToString() + "," + source.ToString());
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(integrationTimeInSeconds));
            return this.QueryDouble("Voltage Average", ":MEASure:VAVerage? " + averageSetup.ToString() + "," + source.ToString());
        }

        /// <summary>
        /// No setup or add command is sent here. It calls ClearDisplay, waits, and sends exactly
        /// the query that MeasureVAverage uses, so it reads the measurement that call added for the
        /// same source and averageSetup.
        /// </summary>
        public double MeasureVAverageRepeated(ScopeSourceE source, AvergaeMeasE averageSetup, double integrationTimeInSeconds)
        {
            ClearDisplay();
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(integrationTimeInSeconds));
            return this.QueryDouble("Voltage Average", ":MEASure:VAVerage? " + averageSetup.ToString() + "," + source.ToString());
        }


        /// <summary>
        /// Base and lower measurements are handed to the object GetSource returns for the given
        /// source, and the setup and integration time are passed through unchanged.
        /// </summary>
        public double MeasureVBase(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            return GetSource(source).MeasureVBase(measurementSetup, integrationTimeInSeconds);
        }
    
        public double MeasureVBaseRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            return GetSource(source).MeasureVBaseRepeated(integrationTimeInSeconds);

        }

        public double MeasureVLower(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            return GetSource(source).MeasureVLower(measurementSetup, integrationTimeInSeconds);

        }

        public double MeasureVLowerRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            return GetSource(source).MeasureVLowerRepeated(integrationTimeInSeconds);
        }


        /// <summary>
        /// Other waits in this region use (int)(seconds * 1000), which truncates to whole
        /// milliseconds: 0.0015 s becomes 1 ms, and a value below 0.001 s becomes no wait.
        /// </summary>
        public double MeasureVMax(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            double result = 0;
            SetMeasurementParameter(measurementSetup);
            SendCommand(":MEAS:VMAX " + source.ToString());
            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));

            // The result is the Mean of the HistAcquire statistics from GetResult. A mean above
            // LargestExpectedNumber is treated as "no valid signal".
            result = GetResult("V max", source, ScopeSourceE.HistAcquire).Mean;
            if (result > VFAgDsoConst.LargestExpectedNumber)
            {
                // One retry after a fixed 5 s. With a 2 s integration time, the worst case before
                // the exception is therefore about 7 s of sleeping plus two reads. The failure is
                // logged as critical and then thrown as ApplicationException.
                System.Threading.Thread.Sleep(5000);
                result = GetResult("V max", source, ScopeSourceE.HistAcquire).Mean;
                if (result > VFAgDsoConst.LargestExpectedNumber)
                {
                    Log.Critical("V max measurement failed. No valid signals were found.");
                    throw new System.ApplicationException("V max measurement failed. No valid signals were found.");
                }
            }

            return result;
        }

        /// <summary>
        /// Same read and validity check as MeasureVMax, but with no setup, no add command and no 5
        /// s retry: an oversized mean throws at once.
        /// </summary>
        public double MeasureVMaxRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            double result = 0;
            ClearDisplay();
            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));

            result = GetResult("V max", source, ScopeSourceE.HistAcquire).Mean;

            if (result > VFAgDsoConst.LargestExpectedNumber)
            {
                Log.Critical("V max measurement failed. No valid signals were found.");
                throw new System.ApplicationException("V max measurement failed. No valid signals were found.");
            }
            return result;
        }


        public double MeasureVMiddle(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            SendCommand(":MEAS:VMID " + source.ToString());
            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));
            // Unlike VMax and VMin, no LargestExpectedNumber check is made, so an invalid mean is
            // returned to the caller as a number.
            return GetResult("V middle", source, ScopeSourceE.HistAcquire).Mean;
        }

        public double MeasureVMiddleRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            ClearDisplay();

            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));
            // This repeated variant reads through a direct ":MEAS:VMID?" QueryDouble rather than
            // the GetResult mean that MeasureVMiddle uses.
            return this.QueryDouble("Voltage Middle", ":MEAS:VMID? " + source.ToString());
        }

        public double MeasureVMin(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            double result = 0;
            SetMeasurementParameter(measurementSetup);
            SendCommand(":MEAS:VMIN " + source.ToString());
            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));
            // Same pattern as MeasureVMax: read the mean, retry once after 5 s if it exceeds
            // LargestExpectedNumber, then log and throw.
            result = GetResult("V min", source, ScopeSourceE.HistAcquire).Mean;
            if (result > VFAgDsoConst.LargestExpectedNumber)
            {
                // one more try
                System.Threading.Thread.Sleep(5000);
                result = GetResult("V min", source, ScopeSourceE.HistAcquire).Mean;
                if (result > VFAgDsoConst.LargestExpectedNumber)
                {
                    Log.Critical("V min measurement failed. No valid signals were found.");
                    throw new System.ApplicationException("V min measurement failed. No valid signals were found.");
                }
            }

            return result;
        }

        public double MeasureVMinRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            ClearDisplay();

            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));
            // No validity check or retry here, so an oversized mean is returned unchanged.
            return GetResult("V min", source, ScopeSourceE.HistAcquire).Mean;
        }


        public double MeasureVPP(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            SendCommand(":MEAS:VPP " + source.ToString());

            // GetVPP does both the wait for a first valid value and the integration wait, so this
            // method adds no sleep of its own.
            return GetVPP(source, integrationTimeInSeconds);
        }

        public double MeasureVPPRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            ClearDisplay();

            // Shares GetVPP with MeasureVPP, so the polling and the failure exception are the same
            // for both.
            return GetVPP(source, integrationTimeInSeconds);
        }

        private double GetVPP(ScopeSourceE source, double integrationTimeInSeconds)
        {
            double result = 0;

            // The loop polls every 250 ms until the mean stops equalling Infinite, the value the
            // scope reports for "no result yet", for at most 5 s; a source that never produces a
            // result then throws. The match is an exact double compare, so a slightly different
            // placeholder would not stop the loop.
            int polls = 0;
            do
            {
                System.Threading.Thread.Sleep(250);
                result = GetResult("V p-p", source, ScopeSourceE.HistAcquire).Mean;
            } while (result == Infinite && ++polls < 20);
            // The loop makes at most 20 reads: polls goes 1 to 20 and stops when ++polls reaches
            // 20. Reaching this check with Infinite therefore means 20 × 250 ms = 5 s passed
            // without a result.
            if (result == Infinite)
            {
                Log.Critical("V p-p measurement failed. No valid signals were found.");
                throw new System.ApplicationException("V p-p measurement failed. No valid signals were found.");
            }

            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));

            // The first valid value only proves a result exists and is discarded. After the
            // integration wait a fresh mean is read, and it is not checked against Infinite again.
            // Example: valid on the third poll with 1 s integration gives 750 ms + 1000 ms of
            // sleep.
            return GetResult("V p-p", source, ScopeSourceE.HistAcquire).Mean;

        }



        public double MeasureVRMS(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, AvergaeMeasE averageSetup, VRMSOptionE option, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            // The add command and the query in GetVRMS join averageSetup, option and source in the
            // same order, so the query names the measurement added here.
            SendCommand(":MEAS:VRMS " + averageSetup.ToString() + "," + option.ToString() + "," + source.ToString());

            return GetVRMS(source, averageSetup, option, integrationTimeInSeconds);

        }

        /// <summary>
        /// No setup or add command, only ClearDisplay, followed by the same polling and integration
        /// wait as MeasureVRMS.
        /// </summary>
        public double MeasureVRMSRepeated(ScopeSourceE source, AvergaeMeasE averageSetup, VRMSOptionE option, double integrationTimeInSeconds)
        {
            ClearDisplay();
            return GetVRMS(source, averageSetup, option, integrationTimeInSeconds);
        }

        private double GetVRMS(ScopeSourceE source, AvergaeMeasE averageSetup, VRMSOptionE option, double integrationTimeInSeconds)
        {
            // The initial Infinite is overwritten by the first read inside the loop, which always
            // runs at least once.
            double result = Infinite;
            string parameter = ":MEAS:VRMS? " + averageSetup.ToString() + "," + option.ToString() + "," + source.ToString();

            // The loop polls until the query returns something other than Infinite, for at most
            // 5 s; a source that never produces a result then throws.
            int polls = 0;
            do
            {
                System.Threading.Thread.Sleep(250);
                result = this.QueryDouble("Voltage RMS", parameter);
            } while (result == Infinite && ++polls < 20);
            if (result == Infinite)
            {
                Log.Critical("V rms measurement failed. No valid signals were found.");
                throw new System.ApplicationException("V rms measurement failed. No valid signals were found.");
            }

            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));

            // The final reading after the integration wait is returned without another Infinite
            // check.
            return this.QueryDouble("Voltage RMS", parameter);

        }

        public double MeasureVTime(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double time, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            // The time value is formatted with ToScpiString both here and in GetVTime, so the
            // query text matches the added measurement.
            SendCommand(":MEAS:VTIM " + time.ToScpiString() + "," + source.ToString());

            return GetVTime(source, time, integrationTimeInSeconds);

        }

        public double MeasureVTimeRepeated(ScopeSourceE source, double time, double integrationTimeInSeconds)
        {
            ClearDisplay();

            return GetVTime(source, time, integrationTimeInSeconds);

        }

        private double GetVTime(ScopeSourceE source, double time, double integrationTimeInSeconds)
        {
            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));
            // No validity check is made, so whatever QueryDouble returns after the wait is the
            // result.
            return  this.QueryDouble("Voltage Time", ":MEAS:VTIM? " + time.ToScpiString() + "," + source.ToString());
        }


        public double MeasureVTop(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            SendCommand(":MEAS:VTOP " + source.ToString());
            // GetVTop waits the integration time and then queries directly, with no validity
            // check.
            return GetVTop(source, integrationTimeInSeconds);

        }

        public double MeasureVTopRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            ClearDisplay();
            return GetVTop(source, integrationTimeInSeconds);
        }

        private double GetVTop(ScopeSourceE source, double integrationTimeInSeconds)
        {
            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));

            return this.QueryDouble("Voltage Top", ":MEAS:VTOP? " + source.ToString());

        }


        public double MeasureVUpper(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            // GetVUpper performs the wait after this command, and no validity check follows.
            SendCommand(":MEAS:VUPP " + source.ToString());
            // wait for result so that statistics are reset
            return GetVUpper(source, integrationTimeInSeconds);

        }

        public double MeasureVUpperRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            ClearDisplay();
            // wait for result so that statistics are reset
            return GetVUpper(source, integrationTimeInSeconds);
        }

        private double GetVUpper(ScopeSourceE source, double integrationTimeInSeconds)
        {
            // The sleep is the integration wait shared by MeasureVUpper and MeasureVUpperRepeated.
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));
            return this.QueryDouble("Voltage Upper", ":MEAS:VUPP? " + source.ToString());
        }


        public double MeasureDDPWS(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            SendCommand(":MEASure:DDPWS " + source.ToString());
            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));
            // The first DDPWS read is a direct query with no validity check, while the repeated
            // variant below reads the GetResult mean and checks it.
            return this.QueryDouble("DDPWS", ":MEASure:DDPWS? " + source.ToString());
        }

        public double MeasureDDPWSRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            ClearDisplay();
            // wait for result so that statistics are reset
            System.Threading.Thread.Sleep((int)(integrationTimeInSeconds * 1000));
            // A mean above LargestExpectedNumber is logged as critical and thrown at once, with no
            // retry.
            double result = GetResult("DDPWS", source, ScopeSourceE.HistAcquire).Mean;
            if (result > VFAgDsoConst.LargestExpectedNumber)
            {
                Log.Critical("DDPWS measurement failed. No valid signals were found.");
                throw new System.ApplicationException("DDPWS measurement failed. No valid signals were found.");
            }
            return result;
        }
        #endregion

        #region Add "Real Eye" Measurements

        public void SetUpEyeHeightMeasurement(ScopeSourceE source, EyeMeasurementAlgorithmTypeE algorithm, EHMeasurementLocationTypeE locationType, int measurementStartingPoint, int measurementStoppingPoint)
        {
            // Find sends three things in order: the location type, then the measurement window via
            // AdaptEyeWindow, then the EHEight command. Extract sends only the EHEight command and
            // ignores locationType and both points. Any other algorithm value throws
            // ArgumentOutOfRangeException before anything is sent.
            switch (algorithm)
            {
                case EyeMeasurementAlgorithmTypeE.Find:
                    // With Find and Optimum, the ELOCation command is sent here first and
                    // AdaptEyeWindow then throws NotImplementedException. The instrument is left
                    // with the location set but no EHEight command sent.
                    SetEyeHeightMeasurementLocationType(source, locationType);
                    AdaptEyeWindow(locationType, measurementStartingPoint, measurementStoppingPoint);
                    // This command separates its arguments with a comma and a space, as do the
                    // other CGRade commands below.
                    SendCommand(":MEASure:CGRade:EHEight " + algorithm.ToString() + ", " + source.ToString());
                    break;
                case EyeMeasurementAlgorithmTypeE.Extract:
                    SendCommand(":MEASure:CGRade:EHEight " + algorithm.ToString() + ", " + source.ToString());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        private void AdaptEyeWindow(EHMeasurementLocationTypeE locationType, int measurementStartingPoint, int measurementStoppingPoint)
        {
            // The setup built here names only the HighThreshold parameter type. The window comes
            // from the two integer points supplied by the caller.
            VFScopeMeasurementSetup measurementSetup = new VFScopeMeasurementSetup("Eye Height Measurement Location Window", new[]
            {
                DsoMeasParTypeE.HighThreshold,
            });

            switch (locationType)
            {
                case EHMeasurementLocationTypeE.Manual:
                    // Only Manual reaches the instrument: the horizontal window is set from the
                    // starting and stopping points and applied through SetMeasurementParameter.
                    measurementSetup.SetHorizontalWindow(measurementStartingPoint, measurementStoppingPoint);
                    SetMeasurementParameter(measurementSetup);
                    break;
                case EHMeasurementLocationTypeE.Optimum:
                    throw new NotImplementedException("We recommend to use the FIND algorithm and to adapt the Window width using starting and stopping point, as long as remote setting of \"Eye Window Width\" is not supported");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        private void SetEyeHeightMeasurementLocationType(ScopeSourceE source, EHMeasurementLocationTypeE locationType)
        {
            switch (locationType)
            {
                // Both defined location types pass straight through as their enum names. Any other
                // value throws before sending.
                case EHMeasurementLocationTypeE.Optimum:
                case EHMeasurementLocationTypeE.Manual:
                    SendCommand(":MEASure:CGRade:ELOCation " + locationType.ToString() + ", " + source.ToString());
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public double MeasureEyeHeight(EyeMeasurementAlgorithmTypeE algorithm)
        {
            // The query names only the algorithm, not a source, so it reads whichever source
            // SetUpEyeHeightMeasurement configured.
            return this.QueryDouble("Eye Height", ":MEASure:CGRade:EHEight? " + algorithm.ToString());
        }


        public void SetUpEyeWidthMeasurement(ScopeSourceE source, EyeMeasurementAlgorithmTypeE algorithm, EyeWidthMeasurementThresholdTypeE thresholdType)
        {
            // The threshold type is sent before the width measurement is added for the same
            // source.
            SendCommand(":MEASure:CGRade:EWIDth:THReshold " + thresholdType.ToString() + ", " + source.ToString());
            SendCommand(":MEASure:CGRade:EWIDth " + algorithm.ToString() + ", " + source.ToString());
        }

        public double MeasureEyeWidth(EyeMeasurementAlgorithmTypeE algorithm)
        {
            return this.QueryDouble("Eye Width", ":MEASure:CGRade:EWIDth? " + algorithm.ToString());
        }
        #endregion

        #region Add other Measurements

        public void AddTieOnDataMeasurent(ScopeSourceE source, MeasurementTimeUnitE unit)
        {
            // The third argument is always AUTO, and only source and unit come from the caller.
            SendCommand(":MEAS:TIED " + source.ToString() + "," + unit.ToString() + ",AUTO");
        }

        public void AddVRmsMeasurement(ScopeSourceE source, bool includeDcComponent)
        {
            // AC is the default. includeDcComponent switches it to DC, so true with Channel1 sends
            // ":MEAS:VRMS DISP,DC,Channel1".
            string parameter = ",AC,";
            if (includeDcComponent)
                parameter = ",DC,";

            SendCommand(":MEAS:VRMS DISP" + parameter + source.ToString());
        }

        #endregion

        #region Histogram Property

        public HistogramAxisE GetHistogramAxis()
        {
            // Returns the cached field without querying. It changes only through a connected call
            // to SetHistogramAxis.
            return m_HistogramAxis;
        }

        public void SetHistogramAxis(HistogramAxisE axis)
        {
            if (!Connected)
                return;

            // Vertical sends VERT, and every other axis value sends HOR.
            if (axis == HistogramAxisE.Vertical)
                this.SendCommand(":HISTOGRAM:AXIS VERT");
            else
                this.SendCommand(":HISTOGRAM:AXIS HOR");

            // The cache is updated after the command is sent. If SendCommand throws, or the
            // instrument is offline, the previous value stays.
            m_HistogramAxis = axis;
        }
       
        public void SetHistogramVerticalLimits(double highValue, double lowValue)
        {
            if (!Connected)
                return;

            // The parameters arrive as (high, low) but the low value is sent first, to Y1P, and
            // the high value second, to Y2P.
            this.SendCommand(":HIST:WIND:Y1P " + lowValue.ToScpiString());
            this.SendCommand(":HIST:WIND:Y2P " + highValue.ToScpiString());
        }

        public double[] GetHistogramVerticalLimits()
        {
            double[] limits = new double[2];

            // No Connected check. Element 0 is Y1 and element 1 is Y2, so limits set through
            // SetHistogramVerticalLimits come back as [low, high].
            limits[0] = this.QueryDouble("Histogram Vertical Limit 1", ":HISTogram:WINDow:Y1Position?");
            limits[1] = this.QueryDouble("Histogram Vertical Limit 2", ":HISTogram:WINDow:Y2Position?");

            return limits;
        }

        public void SetHistogramHorizontalLimits(double startValue, double endValue)
        {
            if (!Connected)
                return;

            // Errors while setting horizontal limits are logged and passed on to the caller. The
            // first limit may already have been applied when the second fails.
            try
            {
                SendCommand(":HIST:WIND:X1P " + startValue.ToScpiString());
                SendCommand(":HIST:WIND:X2P " + endValue.ToScpiString());
            }
            catch (Exception ex)
            {
                Log.Internal(ex);
                throw;
            }
        }

        public double[] GetHistogramHorizontalLimits()
        {
            double[] limits = new double[2];

            // No Connected check. Element 0 is X1, the start, and element 1 is X2, the end.
            limits[0] = this.QueryDouble("Histogram Horizontal Limit 1", ":HISTogram:WINDow:X1Position?");
            limits[1] = this.QueryDouble("Histogram Horizontal Limit 2", ":HISTogram:WINDow:X2Position?");

            return limits;
        }

        public int GetHistogramPeakHits()
        {
            // OfflineHitsNumber is returned unchanged when not connected. MeasureSendValid is
            // cleared before each connected histogram read in this region.
            int result = VFAgDsoConst.OfflineHitsNumber;

            if (Connected)
            {
                MeasureSendValid.Set(false);
                try
                {
                    // Acquisition is stopped so the peak count is read from a frozen histogram. If
                    // the query throws, acquisition is started again before the exception
                    // propagates.
                    StopAcquiring();
                    // The double reply is cast to int, which truncates toward zero: 1234.9 hits
                    // becomes 1234.
                    result = (int)this.QueryDouble("Histogram Peak Hits", ":MEAS:HIST:PEAK? HIST");
                }
                catch (Exception ex)
                {
                    Log.Critical("Could not read number of histogram hits: not read");
                    StartAcquiring();
                    throw (ex);
                }
                StartAcquiring();
            }
            return result;
        }
       
        public int GetHistogramHits()
        {
            int result = VFAgDsoConst.OfflineHitsNumber;

            if (Connected)
            {
                MeasureSendValid.Set(false);
                try
                {
                    // Unlike GetHistogramPeakHits, acquisition is not stopped around this query,
                    // and a failure is logged as a warning rather than a critical message.
                    result = (int)this.QueryDouble("Histogram Hits", ":MEAS:HIST:HITS?");
                }
                catch (Exception ex)
                {
                    Log.Warning("Could not read number of histogram hits: not read");
                    throw (ex);
                }
            }
            return result;
        }

        public double GetHistogramWidthPP()
        {
            // The six statistics getters differ only in label and query, and they share the
            // offline default, logging and rethrow of GetHistogramStatistics.
            return GetHistogramStatistics("Width PP", ":MEAS:HIST:PP?");
        }

        public double GetHistogramMin()
        {
            return GetHistogramStatistics("Min", ":MEAS:HIST:MIN?");
        }

        public double GetHistogramMax()
        {
            return GetHistogramStatistics("Max", ":MEAS:HIST:MAX?");
        }
      
        public double GetHistogramMean()
        {
            return GetHistogramStatistics("Mean", ":MEAS:HIST:MEAN?");
        }
      
        public double GetHistogramMedian()
        {
            return GetHistogramStatistics("Median", ":MEAS:HIST:MED?");
        }
   
        public double GetHistogramStandardDeviation()
        {
            return GetHistogramStatistics("Standard Deviation", ":MEAS:HIST:STDD?");
        }

        private double GetHistogramStatistics(string statisticsName, string queryText)
        {
            double result = 0;
            // The lower-cased name is used only in the failure message, so "Width PP" logs as
            // "width pp".
            string readable = statisticsName.ToLower();

            // When not connected, 0 is returned without any query, so an offline 0 cannot be told
            // apart from a real 0 statistic.
            if (Connected)
            {
                MeasureSendValid.Set(false);
                try
                {
                    result = this.QueryDouble("Histogram " + statisticsName, queryText);
                }
                catch (Exception ex)
                {
                    Log.Critical("Could not read " + readable + " of histogram hits: not read");
                    throw (ex);
                }
            }
            return result;
        }

        public double GetHistogramMostFrequentlyValue()
        {
            // The mode read returns 0.0 offline like the others, but it neither clears
            // MeasureSendValid nor logs on failure.
            if (!Connected)
                return 0.0;

            return this.QueryDouble("Histogram Mode", ":MEAS:HIST:MODE?");
        }

        public void SetHistogramSource(HistogramSourceE source, int number)
        {
            if (!Connected)
                return;

            string prefix = "";

            // The prefix is followed directly by the number, so Channel with 2 sends
            // ":HIST:WIND:SOUR CHAN2". An unmapped source leaves the prefix empty and sends only
            // the number.
            switch (source)
            {
                case HistogramSourceE.Channel:
                    prefix = "CHAN";
                    break;
                case HistogramSourceE.Function:
                    prefix = "FUNC";
                    break;
                case HistogramSourceE.WaveformMemory:
                    prefix = "WMEM";
                    break;
            }

            SendCommand(":HIST:WIND:SOUR " + prefix + number);

            // Source kind and number are cached after sending. GetHistogramSource does not read
            // this cache; it queries the instrument through HistogramSource.
            m_HistogramSource = source;
            m_HistogramSourceNumber = number;
        }

        public ScopeSourceE GetHistogramSource()
        {
            return this.HistogramSource.Get();
        }

        IInstrumentParameter<ScopeSourceE> HistogramSource
        {
            // A new ScpiParameter is built on each access, with Channel1 passed as its default
            // argument.
            get { return new ScpiParameter<ScopeSourceE>(this, ":HIST:WIND:SOUR", ScopeSourceE.Channel1); }
        }

        public HistogramModeE GetHistogramMode()
        {
            // Returns the cached mode, which changes only through a connected SetHistogramMode.
            return m_HistogramMode;
        }

        /// <summary>
        /// Returns one of the results (min, max, mean and most frequently value) of histogram
        /// </summary>
        /// <param name="resultType">min, max, mean, most frequently</param>
        /// <returns>histogram result value</returns>
        public double GetHistogramResult(HistogramResultTypeE resultType)
        {
            // Min, Max and Mean go through GetHistogramStatistics and its logging, while MostFreq
            // uses the plainer mode query. Any other result type throws NotSupportedException.
            switch (resultType)
            {
                case HistogramResultTypeE.Min:
                    return this.GetHistogramMin();
                case HistogramResultTypeE.Max:
                    return this.GetHistogramMax();
                case HistogramResultTypeE.Mean:
                    return this.GetHistogramMean();
                case HistogramResultTypeE.MostFreq:
                    return this.GetHistogramMostFrequentlyValue();
                default:
                    throw new NotSupportedException();
            }
        }

        public void SetHistogramMode(HistogramModeE mode)
        {
            if (!Connected)
                return;

            string keyword = "";
            // An unmapped mode leaves the keyword empty, so ":HIST:MODE " is sent with no argument
            // and that mode is still cached.
            switch (mode)
            {
                case HistogramModeE.Off:
                    keyword = "OFF";
                    break;
                case HistogramModeE.Measure:
                    keyword = "MEAS";
                    break;
                case HistogramModeE.Waveform:
                    keyword = "WAV";
                    break;
            }
            SendCommand(":HIST:MODE " + keyword);

            m_HistogramMode = mode;
        }

        public void SetHistogramDisplay(bool isDisplayed)
        {
            if (!Connected)
                return;

            // Showing uses VIEW and hiding uses BLAN, both on the HIST display.
            if(isDisplayed)
                this.SendCommand(":VIEW HIST");
            else
                this.SendCommand(":BLAN HIST");

        }
        #endregion

        #region Time Base Property

        public void SetTimeBaseScale(double scale)
        {
            // The scale and position setters have no Connected check, while their getters return
            // 0.0 offline without querying.
            SendCommand(":TIMEBASE:SCALE " + scale.ToScpiString());
        }

        public double GetTimeBaseScale()
        {
            if (!Connected)
                return 0.0;

            return this.QueryDouble("Timebase Scale", ":TIMEBASE:SCALE?");
        }

        public void SetTimeBasePosition(double position)
        {
            SendCommand(":TIMEBASE:POSITION " + position.ToScpiString());
        }

        public double GetTimeBasePosition()
        {
            if (!Connected)
                return 0.0;

            return this.QueryDouble("Timebase Position", ":TIMEBASE:POSITION?");
        }

        public void SetTimeRange(double scaleRange)
        {
            if (!Connected)
                return;

            // Unlike SetTimeBaseScale, this range setter does nothing when offline.
            SendCommand(":TIMebase:RANGe " + scaleRange.ToScpiString());
        }

        public double GetTimeRange()
        {
            if (!Connected)
                return 0.0;

            return this.QueryDouble("Time Range", ":TIMebase:RANGe?");
        }

        public void SetReferenceClock(bool enable)
        {
            if (!Connected)
                return;
            // The bool becomes a literal ON or OFF here, rather than going through ToScpiString.
            if (enable)
                SendCommand(":TIMebase:REFClock ON");
            else
                SendCommand(":TIMebase:REFClock OFF");
        }

        public bool GetReferenceClock()
        {
            if (!Connected)
                return false;

            return this.QueryBool("Reference Clock", ":TIMebase:REFClock?");
        }

        public void SetDelayReference(DelayReferenceE delayReference)
        {
            if (!Connected)
                return;

            SendCommand(":TIMebase:REFerence " + delayReference.ToString());

        }

        public bool GetDelayReference(out DelayReferenceE delayReference)
        {
            if (!Connected)
            {
                delayReference = DelayReferenceE.Center;
                return false;
            }

            string result = this.QueryString(":TIMebase:REFerence?");

            // Only the first character decides: L gives Left, C gives Center, and anything else,
            // including an empty reply, gives Right. Offline returns Center with false.
            if (result.StartsWith("L"))
                delayReference = DelayReferenceE.Left;
            else if (result.StartsWith("C"))
                delayReference = DelayReferenceE.Center;
            else
                delayReference = DelayReferenceE.Right;

            return true;
        }

        public void SetRollEnable(bool enable)
        {
            if (!Connected)
                return;

            // ON and OFF are sent as literals, and the getter returns false offline without a
            // query.
            if (enable)
                SendCommand(":TIMebase:ROLL:ENABLE ON");
            else
                SendCommand(":TIMebase:ROLL:ENABLE OFF");
        }

        public bool GetRollEnable()
        {
            if (!Connected)
                return false;

            return this.QueryBool("Roll Enable", ":TIMebase:ROLL:ENABLE?");
        }

        public void SetView(TimeViewE view)
        {
            if (!Connected)
                return;

            SendCommand(":TIMebase:VIEW " + view.ToString());
        }

        public bool GetView(out TimeViewE view)
        {
            if (!Connected)
            {
                view = TimeViewE.Main;
                return false;
            }

            // A reply starting with W gives Window, and every other reply gives Main. Offline
            // yields Main with false.
            if (this.QueryString(":TIMebase:VIEW?").StartsWith("W"))
                view = TimeViewE.Window;
            else
                view = TimeViewE.Main;

            return true;
        }
        public void SetWindowPosition(double position)
        {
            if (!Connected)
                return;

            // The three window setters share one pattern: do nothing offline, otherwise send the
            // value formatted by ToScpiString. Their getters return 0 offline.
            SendCommand(":TIMebase:WINDow:POSition " + position.ToScpiString());
        }

        public double GetWindowPosition()
        {
            if (!Connected)
                return 0;

            return this.QueryDouble("Window Position", ":TIMebase:WINDow:POSition?");
        }

        public void SetWindowRange(double range)
        {
            if (!Connected)
                return;

            SendCommand(":TIMebase:WINDow:RANGe " + range.ToScpiString());
        }

        public double GetWindowRange()
        {
            if (!Connected)
                return 0;

            return this.QueryDouble("Window Range", ":TIMebase:WINDow:RANGe?");
        }

        public void SetWindowScale(double scale)
        {
            if (!Connected)
                return;

            SendCommand(":TIMebase:WINDow:SCALe " + scale.ToScpiString());
        }

        public double GetWindowScale()
        {
            if (!Connected)
                return 0;

            return this.QueryDouble("Window Scale", ":TIMebase:WINDow:SCALe?");
        }
        #endregion

        #region Trigger Property
        public void SetTriggerMode(DsoTriggerModeE triggerMode)
        {
            // The enum is formatted by its ToScpiString extension, not by ToString as in most
            // other setters here.
            SendCommand(":TRIGger:MODE " + triggerMode.ToScpiString());
        }

        public DsoTriggerModeE GetTriggerMode()
        {
            string result = QueryString(":TRIGger:MODE?");

            // EDGE gives Edge and GLIT gives Glitch. Any other reply, including an empty one, is
            // reported as Pattern.
            if (result.StartsWith("EDGE"))
                return DsoTriggerModeE.Edge;
            else
                if (result.StartsWith("GLIT"))
                    return DsoTriggerModeE.Glitch;
                else
                    return DsoTriggerModeE.Pattern;
        }

        public void SetHoldOffTime(double holdOffTime)
        {
            SendCommand(":TRIGger:HOLDoff " + holdOffTime.ToScpiString());
        }

        public double GetHoldOffTime()
        {
            return this.QueryDouble("Hold Off Time", ":TRIGger:HOLDoff?");
        }

        public void SetHighThresHoldVoltage(int channel, double value)
        {
            // The channel number is appended to CHANnel, so channel 3 with 0.5 V sends
            // ":TRIGger:HTHReshold CHANnel3," followed by 0.5 formatted by ToScpiString.
            SendCommand(":TRIGger:HTHReshold CHANnel" + channel.ToString() + "," + value.ToScpiString());
        }

        public double GetHighThresHoldVoltage(int channel)
        {
            return this.QueryDouble("HighThreshold Voltage", ":TRIGger:HTHReshold? CHANnel" + channel.ToString());
        }

        public void SetTriggerHysteresis(DsoTriggerHysteresisE hysteresis)
        {
            SendCommand(":TRIGger:HYSTeresis " + hysteresis.ToString());
        }

        public bool GetTriggerHysteresis(out DsoTriggerHysteresisE hysteresis)
        {
            hysteresis = DsoTriggerHysteresisE.Normal;
            string result = this.QueryString(":TRIGger:HYSTeresis?");
            // An empty reply returns false and leaves Normal in the out value. Otherwise a NORM
            // prefix gives Normal and anything else gives Millivolt.
            if (result.Equals(""))
                return false;
            if (result.StartsWith("NORM"))
                hysteresis = DsoTriggerHysteresisE.Normal;
            else
                hysteresis = DsoTriggerHysteresisE.Millivolt;
            
            return true;
        }

        public void SetTriggerHighBandwidth(bool enabled)
        {
            // There is no Connected check, and the bool is formatted by ToScpiString.
            this.SendCommand(":TRIGger:HIGH " + enabled.ToScpiString());
        }

        public bool CanTheSourceBeTriggeredOn(ScopeSourceE source)
        {
            // The list is fixed and rebuilt on each call, and the instrument is not asked. Only
            // Channel1 to Channel4 and Aux return true; every other source, such as a function or
            // memory, returns false.
            List<ScopeSourceE> triggerableSources =
                new List<ScopeSourceE> { ScopeSourceE.Channel1, ScopeSourceE.Channel2, ScopeSourceE.Channel3, ScopeSourceE.Channel4, ScopeSourceE.Aux };

            return triggerableSources.Contains(source);
        }
        #endregion


        #endregion

    }
}
