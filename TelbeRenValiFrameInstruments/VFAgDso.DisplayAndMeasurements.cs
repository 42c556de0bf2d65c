/*
 * Drives a real-time oscilloscope over SCPI through the inherited SendCommand and Query helpers,
 * covering display options, acquisition control, state and calibration queries, math functions,
 * screenshots, the aux output and waveform measurements. Many display and acquisition methods
 * return early when Connected is false, and some getters then return a fixed default. Most
 * measurements follow one sequence: apply the measurement setup, send the :MEAS command, sleep for
 * the integration time, read statistics through GetResult, and throw ApplicationException when the
 * value is above the range they accept. The Repeated variants skip the setup and the :MEAS
 * command. They clear the display and then wait, so they read a measurement that a previous call
 * has already configured.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace TelbeRen.ValiFrame.Instruments
{
    public partial class VFAgDso : VFVisaInstrument, IVFRealTimeOscilloscope
    {
        #region Display options

        /// <summary>
        /// Returns true when Options contains either of the two equalization option codes, and
        /// false otherwise.
        /// </summary>
        public bool IsEqualizationOptionInstalled()
        {
            if (Options.Contains("DEQ") || Options.Contains("D9020ASIA"))
                return true;
            return false;
        }

        public void DisplayInfiniisimGraphs(bool display)
        {
            // Acts only on UXR models; on any other model the call does nothing, and Connected is
            // not checked.
            if (IsUxr)
                SendCommand(":DISP:ISIM:DGR " + (display ? "1" : "0"));
        }

        public bool GetColorGrade()
        {
            // Returns true while disconnected, so callers see color grade as on when there is no
            // instrument.
            if (!Connected)
                return true;
            return QueryBool("ColorGrade", ":DISP:CGRade?");
        }

        public void SetColorGrade(bool colorGrade, ScopeSourceE channel = ScopeSourceE.ALL)
        {
            if (!Connected)
                return;

            // With ALL no channel is appended. Otherwise the suffix is " ," plus the enum name, so
            // CH1 turns on as ":DISP:CGRade 1 ,CH1".
            string channelSuffix = "";
            if (channel != ScopeSourceE.ALL)
                channelSuffix = " ," + channel.ToString();

            if (colorGrade)
                SendCommand(":DISP:CGRade 1" + channelSuffix);
            else
                SendCommand(":DISP:CGRade 0" + channelSuffix);

            // On 90k scopes with firmware major version 5 or higher, color grade turns the main
            // display off, and turning color grade off turns it back on.
            if (Version.Major >= 5 && Is90kScope)
            {
                if (colorGrade)
                    SendCommand(":DISP:MAIN OFF");
                else
                    SendCommand(":DISP:MAIN ON");
                try
                {
                    // Removes one graticule. For example, 3 becomes 2, while 1 becomes 0 and is
                    // skipped by the > 0 test. Any failure while reading or setting the count is
                    // swallowed, so the color grade change still stands.
                    int graticules = GetNumberOfGraticule() - 1;
                    if (graticules > 0)
                        SetNumberOfGraticule(graticules);
                }
                catch
                {
                }
            }
        }

        public bool GetInfinitePersistence()
        {
            // Returns true while disconnected. When connected, it is true when the persistence
            // reply contains "INF", so the minimum setting reads as false.
            if (!Connected)
                return true;
            if (QueryString(":DISP:PERSistence?").Contains("INF"))
                return true;
            return false;
        }

        public void SetNumberOfGraticule(int numberOfGraticule)
        {
            if (!Connected)
                return;
            SendCommand(":DISPlay:GRATicule:NUMBer " + numberOfGraticule.ToString());
        }

        public int GetNumberOfGraticule()
        {
            // Returns 1 while disconnected, so the graticule arithmetic in SetColorGrade is then
            // skipped.
            if (!Connected)
                return 1;
            return QueryInt("Number of graticule", ":DISPlay:GRATicule:NUMBer?");
        }

        public void SetInfinitePersistence(bool state)
        {
            if (!Connected)
                return;
            if (state)
            {
                // Returns after sending INFinite so that MINimum is sent only for false.
                SendCommand(":DISP:PERSistence INFinite");
                return;
            }
            SendCommand(":DISP:PERSistence MINimum");
        }

        public void EnableAdcClipWarning(bool enable)
        {
            Version minimumVersion = new Version(10, 0);
            // The comparison is strict, so version 10.0 itself does not qualify and the request is
            // silently dropped; only later versions send :DISP:CLIP.
            if (Version > minimumVersion)
                EnableAdcClipWarningParameter.Set(enable);
        }

        private IInstrumentParameter<bool> EnableAdcClipWarningParameter
        {
            // A new parameter object is built on every access. It binds :DISP:CLIP to this
            // instrument with false as its default.
            get { return new ScpiParameter<bool>(this, ":DISP:CLIP", false); }
        }

        #endregion

        #region Acquisition Control

        public void StopAcquiring()
        {
            if (!Connected)
                return;
            SendCommand(":STOP");
        }

        /// <summary>
        /// Start continuous acquisition and allow the scope to make measurements on the running signal.
        /// </summary>
        public void StartAcquiring()
        {
            if (!Connected)
                return;
            SendCommand(":RUN");
        }

        public void AcquireOnce()
        {
            if (!Connected)
                return;
            // Goes through the class's Digitize, whereas AcquireOnceNoWait sends ":DIG" directly
            // and skips the error query that SendCommand performs.
            Digitize();
        }

        public void AcquireOnceNoWait()
        {
            if (!Connected)
                return;
            SendCommandWithoutErrorQuery(":DIG");
        }

        public void ClearStatus()
        {
            if (!Connected)
                return;
            // *CLS resets the instrument's status registers and error queue.
            SendCommand("*CLS");
        }

        public void SingleAcquisition()
        {
            if (!Connected)
                return;
            SendCommand(":SING");
        }
        
        #endregion

        #region Query State
        
        /// <summary>
        /// Returns whether or not the instrument has explicitly been set to acquire or not
        /// </summary>
        public AcquisitionStateE GetAcquisitionState()
        {
            // :AST? returns RUN or STOP
            string state = QueryString(":AST?");
            // Enum.Parse throws ArgumentException unless the reply text is exactly a name defined
            // in AcquisitionStateE.
            return (AcquisitionStateE)Enum.Parse(typeof(AcquisitionStateE), state);
        }

        public bool GetProcessingComplete()
        {
            // Processing is complete only when the trimmed :PDER? reply is exactly "+1"; any other
            // reply, including "1" without the sign, gives false.
            return QueryString(":PDER?").Trim() == "+1";
        }

        public bool GetAcquisitionComplete()
        {
            // Uses the same exact "+1" test on the acquisition-done register :ADER?.
            return QueryString(":ADER?").Trim() == "+1";
        }

        private string MonthStringToIntString(string monthString, string correspondingScpiCommand)
        {
            // Matches only exact upper-case three-letter month names. The two-digit zero-padded
            // result is later passed to Convert.ToInt32.
            switch (monthString)
            {
                case "JAN": return "01";
                case "FEB": return "02";
                case "MAR": return "03";
                case "APR": return "04";
                case "MAY": return "05";
                case "JUN": return "06";
                case "JUL": return "07";
                case "AUG": return "08";
                case "SEP": return "09";
                case "OCT": return "10";
                case "NOV": return "11";
                case "DEC": return "12";
                // Any other text throws, and the message names the SCPI command whose reply could
                // not be decoded.
                default: throw new Exception("Could not Decode Response from the SCPI Command <" + correspondingScpiCommand + ">");
            }
        }

        /// <summary>
        /// Returns the date of the last user calibration
        /// </summary>
        public DateTime GetUserCalibrationDate()
        {
            // The :CALibrate:DATE? reply holds comma-separated entries; the user calibration is
            // the first. Each entry is split on spaces as day, month abbreviation, year and
            // hh:mm:ss, in that order.
            string[] userCal = QueryString(":CALibrate:DATE?").Split(',')[0].Split(' ');

            // Replaces the month abbreviation in place with its number, so index 1 can be parsed
            // like the other fields.
            userCal[1] = MonthStringToIntString(userCal[1], ":CALibrate:DATE?");

            string[] time = userCal[3].Split(':');
            // DateTime takes year, month and day, so the fields are read from indexes 2, 1 and 0,
            // followed by the three time parts.
            return new DateTime(Convert.ToInt32(userCal[2]), Convert.ToInt32(userCal[1]), Convert.ToInt32(userCal[0])
                    , Convert.ToInt32(time[0]), Convert.ToInt32(time[1]), Convert.ToInt32(time[2]));
        }

        /// <summary>
        /// Returns the date of the last timescale calibration
        /// </summary>
        public DateTime GetTimeScaleCalibrationDate()
        {
            // Reads the same reply as GetUserCalibrationDate but takes the second comma-separated
            // entry, with the same field layout.
            string[] timeScalesCal = QueryString(":CALibrate:DATE?").Split(',')[1].Split(' ');
            timeScalesCal[1] = MonthStringToIntString(timeScalesCal[1], ":CALibrate:DATE?");

            string[] time = timeScalesCal[3].Split(':');

            return new DateTime(Convert.ToInt32(timeScalesCal[2]), Convert.ToInt32(timeScalesCal[1]), Convert.ToInt32(timeScalesCal[0])
                    , Convert.ToInt32(time[0]), Convert.ToInt32(time[1]), Convert.ToInt32(time[2]));
        }

        /// <summary>
        /// Returns the degrees Celcius difference between now and the last time scale calibration
        /// </summary>
        public int GetTimeScaleCalibrationTempDifference()
        {
            // Reads the first comma-separated value of :CALibrate:TEMP?, which is the time scale
            // entry. The cast truncates toward zero, so 2.7 gives 2 and -2.7 gives -2.
            return (int)Double.Parse(QueryString(":CALibrate:TEMP?").Split(',')[0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the degrees Celcius difference between now and the last user-calibration
        /// </summary>
        public int GetUserCalibrationTempDifference()
        {
            // Reads the second value of the same reply, which is the user calibration entry, with
            // the same truncation.
            return (int)Double.Parse(QueryString(":CALibrate:TEMP?").Split(',')[1], CultureInfo.InvariantCulture);
        }

        public bool IsResultValid(double resultValue)
        {
            // Uses an exact equality test against the class's invalid-result marker; any other
            // value, including infinities, counts as valid.
            return (resultValue != m_InvalidValue);
        }

        public bool WaitOperationComplete()
        {
            // *OPC? blocks until pending operations finish. Unlike the :PDER?/:ADER? checks, the
            // trimmed reply must be "1" without a sign.
            return QueryString("*OPC?").Trim().Equals("1");
        }

        #endregion
        
        #region Display configuration

        /// <summary>
        /// Sets the mathematical function between two sources.
        /// Note that the function can not operate in FFT mode but it can operate on FFT sources
        /// </summary>
        /// <example> SetMeasFunction(MeasFunctionE.ADD, CH1, CH2)
        /// </example>
        public void SetMathFunction(DsoMathFunctionE operation, DSOFunctionE function, ScopeSourceE sourceA, ScopeSourceE sourceB)
        {
            // When disconnected this overload returns before validating, so an unsupported
            // operation throws only while connected.
            if (Connected)
            {
                string operation_str = "";
                // Only SUB, ADD and COMM are accepted; SUB maps to the long form ":SUBTract".
                switch (operation)
                {
                    case DsoMathFunctionE.SUB: operation_str = ":SUBTract"; break;
                    case DsoMathFunctionE.ADD: operation_str = ":ADD"; break;
                    case DsoMathFunctionE.COMM: operation_str = ":COMM"; break;

                    default:
                        throw new NotImplementedException("Operation: " + operation.ToString());
                }
                // Builds the header from the enum names, for example ":FUNC1:ADD CH1,CH2" for
                // FUNC1, ADD, CH1 and CH2.
                SendCommand(":" + function.ToString() + operation_str + " " + sourceA.ToString() + "," + sourceB.ToString());
            }
        }

        /// <summary>
        /// Unlike the other overloads, this one takes the function first and the operation second.
        /// </summary>
        public void SetMathFunction(DSOFunctionE function, DsoMathFunctionE operation, ScopeSourceE sourceA, ScopeSourceE sourceB, ScopeSourceE sourceC)
        {
            if (!Connected)
                return;

            // This is an exclusion list: the two-source and averaging operations are rejected, and
            // every other operation is sent under its enum name.
            if (operation == DsoMathFunctionE.SUB ||
                operation == DsoMathFunctionE.ADD ||
                operation == DsoMathFunctionE.COMM ||
                operation == DsoMathFunctionE.AVER)
                throw new NotSupportedException(String.Format("Operation {0}", operation));

            // Prefixes the enum name with a colon, so an operation named MULT becomes ":MULT".
            string operation_str = String.Format(":{0}", operation);

            SendCommand(":" + function.ToString() + operation_str + " " + sourceA.ToString() + "," + sourceB.ToString() + "," + sourceC.ToString());
        }

        /// <summary>
        /// Sets the matlab operator to be used for the function specified
        /// <example> Input
        /// -------
        /// <para> SetMatlabOperator(FUNC1, "diff(ydata)")</para>
        /// Output
        /// ------
        /// Function 1 operation setting will be set to diff(ydata)
        /// </example>
        /// </summary>
        public void SetMatlabOperator(DSOFunctionE function, string matlabOperator)
        {
            if (!Connected)
                return;

            //:FUNCTION1:MATLAB:OPER <string>
            SendCommand(":" + function.ToString() + ":MATLab:OPERator " + matlabOperator.ToScpiString());
        }
        /// <summary>
        /// Sets the controls to be used for the specified function. If the desired control is of a string type instead of a number then double quotes will have to included.
        /// <example> Input
        /// -------
        /// <para> SetMatlabControl(FUNC1, MatlabControlE.Unit, "\"Isoa\"")</para>
        /// Output
        /// ------
        /// FUNCTION1 MATLab:UNIT control will be set to isoa
        /// </example>
        /// </summary>
        public void SetMatlabControl(DSOFunctionE function, MatlabControlE matlabControl, string controlStringorValue)
        {
            if (!Connected)
                return;

            //:FUNCTION1:MATLAB:UNIT "V"
            SendCommand(":" + function.ToString() + ":MATLab:" + matlabControl.ToString() + " " + controlStringorValue);
        }

        /// <summary>
        /// Sets the mathematical function between two sources.
        /// <example> SetMathFunction(MeasFunctionE.ADD, CH1, CH2)
        /// </example>
        /// </summary>
        public void SetMathFunction(DsoMathFunctionE operation, DSOFunctionE function, ScopeSourceE source)
        {
            if (!Connected)
                return;

            string operation_str = "";

            // Any operation outside the list leaves the string empty, which triggers the exception.
            if (operation == DsoMathFunctionE.DIFF || operation == DsoMathFunctionE.AVER || operation == DsoMathFunctionE.INV || operation == DsoMathFunctionE.FFT)
            {
                operation_str = ":" + operation.ToString();
            }
            if (operation_str == "")
            {
                throw new NotSupportedException("Function " + operation.ToString() + " can not be called with one parameter.");
            }
            // For example, DIFF on FUNC2 with source CH1 gives ":FUNC2:DIFF CH1".
            string cmd = ":" + function.ToString() + operation_str + " " + source.ToString();
            SendCommand(cmd);
        }

        /// <summary>
        /// Sets the mathematical function between two sources.
        /// <example> SetMathFunction(MeasFunctionE.ADD, CH1, CH2)
        /// </example>
        /// </summary>
        public void SetMathFunction(DsoMathFunctionE operation, DSOFunctionE function, ScopeSourceE source, double val)
        {
            if (!Connected)
                return;

            string operation_str = "";

            // The same membership test, for operations that take a source and a numeric constant.
            if (operation == DsoMathFunctionE.ADD ||
                operation == DsoMathFunctionE.SUB ||
                operation == DsoMathFunctionE.MULT ||
                operation == DsoMathFunctionE.COMM ||
                operation == DsoMathFunctionE.LPF ||
                operation == DsoMathFunctionE.THR)
            {
                operation_str = ":" + operation.ToString();
            }
            if (operation_str == "")
            {
                throw new NotSupportedException("Function " + operation.ToString() + " can not be called with an numeric parameter.");
            }

            SendCommand(":" + function.ToString() + operation_str + " " + source.ToString() + "," + val.ToScpiString());
        }

        /// <summary>
        /// Sets the measformance function between the object and the source.
        /// Note that the measFunction is defined in standard VISA name
        /// </summary>
        public void SetMeasFunction(DsoMeasFunctionE measFunction, DSOFunctionE function, string value)
        {
            if (!Connected)
                return;

            string operation_str = "";

            // KFILter is the only measure function accepted; any other value throws
            // ApplicationException, but only while connected.
            if (measFunction == DsoMeasFunctionE.KFILter)
            {
                operation_str = ":" + measFunction.ToString();
            }
            else
                throw new ApplicationException("Function " + measFunction.ToString() + " is not supported");

            // The value string is sent verbatim after the header, so the caller supplies any
            // quoting or units.
            SendCommand(":" + function.ToString() + operation_str + " " + value);

        }

        public void SetUserFunction(string function)
        {
            // Always throws, whatever the argument.
            throw new Exception("The user defined math function is not an option for this instrument");
        }




        #endregion

        #region DisplaySettings

        public void DisplaySource(ScopeSourceE source, bool value, EqualizerSourceE eqSource = EqualizerSourceE.EQUALIZER)
        {
            if (!Connected)
                return;
            // The same SCPI boolean text is used by all three command forms below.
            string boolValue = value.ToScpiString();

            if (source == ScopeSourceE.EQUALIZER)
            {
                // Firmware below the multi-lane threshold uses the single CTLE display command and
                // ignores eqSource. Newer firmware prefixes a lane identifier built from eqSource
                // and sets the CTLE state instead.
                if (Version < MiniumVersionForMultiLaneEqualization)
                    SendCommand(":SPRocessing:CTLequalizer:DISPlay " + boolValue);
                else
                {
                    var cmd = GetLaneIdentifier(eqSource) + $":EQUalizer:CTLE:STATe {boolValue}";
                    SendCommand(cmd);
                }
            }
            else
                SendCommand(":" + source.ToString() + ":DISPlay " + boolValue);
            // Blocks on *OPC? until the display change is processed; the returned flag is not
            // checked.
            WaitOperationComplete();
        }


        #endregion

        #region screenshot

        public void MakeScreenshot(string path)
        {
            // The path is wrapped in double quotes and sent as-is. The image is written by the
            // scope to its own disk, not to the local machine.
            SendCommand(":DISK:SIMage \"" + path + "\"");
        }

        /// <summary>
        /// Save the current screen shot to a .png file at the location indicated by the input parameter.
        /// Returns true upon success, false otherwise
        /// </summary>
        public bool GetScreenshot(string imageCompletePath)
        {
            try
            {
                // Requests the current screen as PNG bytes from the instrument.
                byte[] img = QueryUInt8Array("Get scope screenshot", ":DISPlay:DATA? PNG");
                int length = img.Length;

                // FileMode.Create overwrites any existing file at the path.
                using (FileStream fr = File.Open(imageCompletePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    fr.Write(img, 0, length);
                Log.Internal(string.Format("Screen image ({0} bytes) written to {1}", length, imageCompletePath));
            }
            catch (Exception )
            {
                Log.Warning("Could not save scope screenshot to " + imageCompletePath);
                return false;
            }

            return true;
        }
        #endregion
        #region aux output
        public void SetAuxOutput(AuxOutputModeE mode, double dcVoltage)
        {
            string cmd = ":CALibrate:OUTPut " + mode.ToString();
            // The voltage argument is sent only in DC mode; in every other mode it is ignored.
            if (mode == AuxOutputModeE.DC)
                cmd += ("," + dcVoltage.ToScpiString());

            SendCommand(cmd);
        }

        public AuxOutputModeE GetAuxOutput()
        {
            string auxMode = QueryString(":CALibrate:OUTPut?");
            // Enum.Parse throws ArgumentException unless the reply is exactly an AuxOutputModeE
            // name.
            return (AuxOutputModeE)Enum.Parse(typeof(AuxOutputModeE), auxMode);
        }

        #endregion

        #region Measurements

        public double MeasureVAmplitude(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            SendCommand(":MEAS:VAMP " + source.ToString());
            // The setup path waits three times as long as MeasureVAmplitudeRepeated; for example,
            // 0.5 s becomes 1500 ms here and 500 ms there.
            return GetAmplitude(source, integrationTimeInSeconds * 3000);
        }
        public double MeasureVAmplitudeRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            ClearDisplay();
            return GetAmplitude(source, integrationTimeInSeconds * 1000);
        }
        /// <summary>
        /// The integrationTime parameter is in milliseconds, unlike the seconds taken by the public
        /// methods.
        /// </summary>
        private double GetAmplitude(ScopeSourceE source, double integrationTime)
        {
            Thread.Sleep((int)integrationTime);
            double value = GetResult("V amptd", source).Mean;
            // A mean above LargestExpectedNumber is taken to mean that no valid signal was found;
            // it is logged as critical and thrown.
            if (value > VFAgDsoConst.LargestExpectedNumber)
            {
                Log.Critical("V amptd measurement failed. No valid signals were found.");
                throw new ApplicationException("V amptd measurement failed. No valid signals were found.");
            }
            return value;
        }

        public double MeasureSkew(ScopeSourceE sourceA, ScopeSourceE sourceB, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds, double maxStdDev)
        {
            SetMeasurementParameter(measurementSetup);
            // With sourceB set to NONE only one source is sent, here and in the fallback query.
            if (sourceB == ScopeSourceE.NONE)
                SendCommand(":MEAS:DELT " + sourceA.ToString());
            else
                SendCommand(":MEAS:DELT " + sourceA.ToString() + ", " + sourceB.ToString());
            Thread.Sleep((int)(1000 * integrationTimeInSeconds));
            // Reads statistics for the pair; when sourceB is NONE it is passed through to
            // GetResult unchanged.
            var result = GetResult("Time", sourceA, sourceB);
            double value = result.Mean;
            // A mean above 1e+09 or a spread at or above maxStdDev triggers one direct :MEAS:DELT?
            // query as a second attempt. That reply has no spread, so only its value is checked.
            if (value > VFAgDsoConst.LargestExpectedNumber || result.StdDev >= maxStdDev)
            {
                value = QueryDouble("Skew", ":MEAS:DELT? " + sourceA.ToString() + (sourceB == ScopeSourceE.NONE ? "" : ", " + sourceB.ToString()));
                if (value > VFAgDsoConst.LargestExpectedNumber)
                {
                    throw new ApplicationException("Skew measurement failed. No valid signals were found.");
                }
            }
            return value;
        }

        public double MeasureSkew(ScopeSourceE sourceA, ScopeSourceE sourceB, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            // Passes LargestExpectedNumber as the spread limit, so the direct re-query is
            // triggered by a too-large mean, or by a spread at least that large.
            return MeasureSkew(sourceA, sourceB, measurementSetup, integrationTimeInSeconds, VFAgDsoConst.LargestExpectedNumber);
        }

        public double MeasureSkewRepeated(ScopeSourceE sourceA, ScopeSourceE sourceB, double integrationTimeInSeconds)
        {
            // Uses the same fixed check as MeasureSkew but has no spread test and no re-query
            // fallback.
            ClearDisplay();
            Thread.Sleep((int)(1000 * integrationTimeInSeconds));
            double value = GetResult("Time", sourceA, sourceB).Mean;
            if (value > VFAgDsoConst.LargestExpectedNumber)
            {
                throw new ApplicationException("Skew measurement failed. No valid signals were found.");
            }
            return (value);
        }

        public double MeasureRiseTime(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            // Unlike MeasureFallTime, this does not clear the display before waiting, so
            // statistics gathered earlier may be included.
            SendCommand(":MEAS:RIS " + source.ToString());
            Thread.Sleep((int)(1000 * integrationTimeInSeconds));
            double value = GetResult("Rise time", source).Mean;
            if (value > VFAgDsoConst.LargestExpectedNumber)
            {
                Log.Critical("Rise time measurement failed. No valid signals were found.");
                throw new ApplicationException("Rise time measurement failed. No valid signals were found.");
            }
            return value;

        }

        public double MeasureFallTime(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            // Clears the display after applying the setup and before adding the measurement, so
            // the statistics start fresh.
            ClearDisplay();
            SendCommand(":MEAS:FALL " + source.ToString());
            Thread.Sleep((int)(1000 * integrationTimeInSeconds));
            double value = GetResult("Fall time", source).Mean;
            if (value > VFAgDsoConst.LargestExpectedNumber)
            {
                Log.Critical("Fall time measurement failed. No valid signals were found.");
                throw new ApplicationException("Fall time measurement failed. No valid signals were found.");
            }
            return value;
        }

        /// <summary>
        /// A new parameter object on every access, bound to :ANALyze:AEDGes with false as its
        /// default.
        /// </summary>
        IInstrumentParameter<bool> AnalyzeAllEdges
        {
            get { return new ScpiParameter<bool>(this, ":ANALyze:AEDGes", false); }
        }
        /// <summary>
        /// Setting this sends :MEASure:DATarate with the chosen source; CH1 is its default.
        /// </summary>
        IInstrumentParameter<ScopeSourceE> MeasureDataRateCommand
        {
            get { return new ScpiParameter<ScopeSourceE>(this, ":MEASure:DATarate", ScopeSourceE.CH1); }
         }

        public double MeasureDataRate(ScopeSourceE source, TimeSpan integrationTime)
        {
            // Saves the current all-edges setting so the finally block can put it back after the
            // measurement, even when GetDataRate throws.
            var analyzeAllEdges = AnalyzeAllEdges.Get();
            try
            {
                // All-edges analysis is switched on before the data rate measurement is added.
                AnalyzeAllEdges.Set(true);
                MeasureDataRateCommand.Set(source);

                return GetDataRate(source, integrationTime);
            }
            finally
            {
                AnalyzeAllEdges.Set(analyzeAllEdges);
            }
        }
        private double GetDataRate(ScopeSourceE source, TimeSpan integrationTime)
        {
            // Uses the TimeSpan overload of Sleep, so no seconds-to-milliseconds conversion is
            // needed here.
            Thread.Sleep(integrationTime);
            ScopeMeasResult measurement = GetResult("Data rate", source);
            double dataRateMean = measurement.Mean;  
            // Failure is detected by exact equality with the class's Infinite value, not by the
            // LargestExpectedNumber threshold used elsewhere.
            if (dataRateMean == Infinite)
            {
                Log.Critical("Data rate measurement failed. No valid signals were found.");
                throw new ApplicationException("Data Rate measurement failed. No valid signals were found.");
            }
            else
                return dataRateMean;
        }

        public double MeasureFftMagnitude(DSOFunctionE functionSource, int peakNumber, double peakLevel)
        {
            // Queries the FFT peak directly without GetResult or a wait. The function and peak
            // level are formatted with ToScpiString, while the peak number is formatted as a plain
            // integer.
            double measVal = QueryDouble("FFT Magnitude", string.Format(":MEASure:FFT:MAGNitude? {0},{1},{2}", functionSource.ToScpiString(), peakNumber, peakLevel.ToScpiString()));
            // An Infinite reply is reported as the function not being set to FFT.
            if (measVal == Infinite)
            {
                Log.Critical(String.Format("FFT Magnitude measurement failed. Please check if {0} is set to measure FFT.", functionSource));
                throw new ApplicationException(String.Format("FFT Magnitude measurement failed. Please check if {0} is set to measure FFT.", functionSource));
            }
            return measVal;
        }

        public double MeasureFftFrequency(DSOFunctionE functionSource, int peakNumber, double peakLevel)
        {
            // Same query shape and failure test as MeasureFftMagnitude, but reads the peak
            // frequency.
            double measVal = QueryDouble("FFT Frequency", string.Format(":MEASure:FFT:FREQuency? {0},{1},{2}", functionSource.ToScpiString(), peakNumber, peakLevel.ToScpiString()));
            if (measVal == Infinite)
            {
                Log.Critical(String.Format("FFT Frequency measurement failed. Please check if {0} is set to measure FFT.", functionSource));
                throw new ApplicationException(String.Format("FFT Frequency measurement failed. Please check if {0} is set to measure FFT.", functionSource));
            }
            return measVal;
        }

        public double MeasureFrequency(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, EdgeDirectionE direction, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            // The edge direction is sent after the source, for example ":MEASure:FREQuency
            // CH1,RISing" when the enum name is RISing.
            SendCommand(":MEASure:FREQuency " + source.ToString() + "," + direction.ToString());
            return GetFrequency(source, integrationTimeInSeconds);
        }

        public double MeasureFrequencyRepeated(ScopeSourceE source, EdgeDirectionE direction, double integrationTimeInSeconds)
        {
            ClearDisplay();
            return GetFrequency(source, integrationTimeInSeconds);
        }
        
        private double GetFrequency(ScopeSourceE source, double integrationTimeInSeconds)
        {
            Thread.Sleep((int)(integrationTimeInSeconds * 1000d));
            double value = GetResult("Frequency", source).Mean;
            // Uses a fixed 1e+20 limit rather than LargestExpectedNumber.
            if (value > 1.0e+20)
            {
                Log.Critical("Frequency measurement failed. No valid signals were found.");
                throw new ApplicationException("Frequency measurement failed. No valid signals were found.");
            }
            return value;
        }

        public ScopeMeasResult MeasurePeriod(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, EdgeDirectionE direction, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            SendCommand(":MEASure:PERiod " + source.ToString() + "," + direction.ToString());
            return GetPeriod(source, integrationTimeInSeconds);
        }

        public ScopeMeasResult MeasurePeriodRepeated(ScopeSourceE source, EdgeDirectionE direction, double integrationTimeInSeconds)
        {
            ClearDisplay();
            return GetPeriod(source, integrationTimeInSeconds);
        }

        private ScopeMeasResult GetPeriod(ScopeSourceE source, double integrationTimeInSeconds)
        {
            Thread.Sleep((int)(integrationTimeInSeconds * 1000d));
            ScopeMeasResult period = GetResult("Period", source);
            // Tests the Max of the statistics rather than the Mean, so a single out-of-range
            // sample fails the call; on success the full statistics are returned.
            if (period.Max > VFAgDsoConst.LargestExpectedNumber)
            {
                Log.Critical("Period measurement failed. No valid signals were found.");
                throw new ApplicationException("Period measurement failed. No valid signals were found.");
            }
            return period;
        }

        /// <summary>
        /// InstrumentOption names the software options this measurement needs.
        /// </summary>
        [InstrumentOption("E2681A Jitter Analysis Software or the N5400A/5401A EZJIT+")]
        public double MeasureUnitInterval(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, DsoClockMethodE clockMethod, VFScopeClockMethodSetup clockMethodSetup, double integrationTimeInSeconds)
        {
            SetMeasurementParameter(measurementSetup);
            // The clock recovery method must be set before unit-interval measurement, because the
            // result depends on the recovered clock.
            SetClockMethod(clockMethod, clockMethodSetup);
            SendCommand(":MEASure:UNITinterval " + source.ToString());
            Thread.Sleep((int)(integrationTimeInSeconds * 1000d));
            // Reads the value directly with :MEASure:UNITinterval? instead of using GetResult
            // statistics, so there is no range check.
            return QueryDouble("Unit Interval", ":MEASure:UNITinterval? " + source.ToString());
        }

        [InstrumentOption("E2681A Jitter Analysis Software or the N5400A/5401A EZJIT+")]
        public double MeasureUnitIntervalRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            ClearDisplay();
            Thread.Sleep((int)(integrationTimeInSeconds * 1000d));
            // The query label reads "Period", but the value comes from the unit-interval query.
            return QueryDouble("Period", ":MEASure:UNITinterval? " + source.ToString());
        }


        [InstrumentOption("E2681A Jitter Analysis Software, Serial Data Analysis, or the N5400A/5401A")]
        public double MeasureDataTimeIntError(ScopeSourceE source, VFScopeMeasurementSetup measurementSetup, DsoClockMethodE clockMethod, VFScopeClockMethodSetup clockMethodSetup, double integrationTimeInSeconds)
                        {
                            SetMeasurementParameter(measurementSetup);
                            SetClockMethod(clockMethod, clockMethodSetup);
                            // Measures data TIE with seconds as units against the recovered clock.
                            // The wait and read go through the Repeated variant, which clears the
                            // display first.
                            SendCommand(":MEAS:TIEData " + source.ToString() + ", SECond, CLOCk");
                            return MeasureDataTimeIntErrorRepeated(source, integrationTimeInSeconds);
                        }

        [InstrumentOption("E2681A Jitter Analysis Software, Serial Data Analysis, or the N5400A/5401A")]
        public void ConfigureTIEFilter(VFTIETypeE type, double startFreq, double stopFreq)
        {
            SendCommand(":MEASure:TIEFilter:TYPE " + type.ToString());
            // LPASS sends only the stop frequency, HPASS sends only the start frequency, and any
            // other type sends both. For example, a band-pass filter from 1e6 to 1e8 sends STARt
            // 1e6 and then STOP 1e8, each formatted with ToScpiString.
            if (type != VFTIETypeE.LPASS)
            {
                SendCommand(":MEASure:TIEFilter:STARt " + startFreq.ToScpiString());
            }
            if (type != VFTIETypeE.HPASS)
            {
                SendCommand(":MEASure:TIEFilter:STOP " + stopFreq.ToScpiString());
            }
        }

        [InstrumentOption("E2681A Jitter Analysis Software, Serial Data Analysis, or the N5400A/5401A")]
        public void SetTIEFilter(bool enabled)
        {
            SendCommand(":MEASure:TIEFilter:STATe " + enabled.ToScpiString());
        }

        public double MeasureDataTimeIntErrorRepeated(ScopeSourceE source, double integrationTimeInSeconds)
        {
            ClearDisplay();
            Thread.Sleep((int)(integrationTimeInSeconds * 1000d));
            // The result is fetched before the source check below, so an unsupported source is
            // still queried before it throws.
            ScopeMeasResult dataTIE = GetResult("Data TIE", source);
            // Only CH1 to CH4 and FUNC1 to FUNC4 are accepted.
            if (source != ScopeSourceE.CH1 && source != ScopeSourceE.CH2 && source != ScopeSourceE.CH3 && source != ScopeSourceE.CH4 &&
                source != ScopeSourceE.FUNC1 && source != ScopeSourceE.FUNC2 && source != ScopeSourceE.FUNC3 && source != ScopeSourceE.FUNC4)
            {
                throw new ApplicationException("Scope Source " + source.ToString() + " not supported for TIE error measurement");
            }
            else if (dataTIE.ResultState == -1) {
                Log.Critical("Time interval error measurement failed. No result was found.");
                throw new ApplicationException("Time interval error measurement failed. No result was found.");
            }
            else
                return Math.Abs((dataTIE.Max) - (dataTIE.Min));
        }
        #endregion
    }
}
