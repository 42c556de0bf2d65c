using System;
using System.Threading;

namespace TelbeRen.ValiFrame.Instruments
{
    /// <summary>
    /// Remote controlled Agilent oscilloscope.
    /// </summary>
    public class VFAgDsoChannel : VFVisaInstrumentChannel, IVFAgDsoChannel, IVFInstrument, IVFScopeInputChannel, IInfSimEmbedding, IVFScopeFunction
    {
        private VFAgDso m_Parent;
        private string m_Chan;
        private ScopeSourceE m_Source;
        private int m_Index;

        private bool IsFunction
        {
            get
            {
                // The test depends on FUNCtion1 through FUNCtion16 being consecutive in
                // ScopeSourceE. Any source whose numeric value falls between them counts as a
                // function.
                return m_Source >= ScopeSourceE.FUNCtion1 && m_Source <= ScopeSourceE.FUNCtion16;
            }
        }

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">Parent instrument</param>
        /// <param name="channel">Channel number</param>
        internal VFAgDsoChannel(VFAgDso parent, ScopeSourceE source, int channel, bool isFunction)
            : base(parent, channel)
        {
            m_Parent = parent;

            // isFunction alone picks the SCPI node prefix; channel supplies the number and source
            // supplies the measurement argument, and they are not checked against one another.
            if (isFunction)
                m_Chan = ":FUNC" + Channel;
            else
                m_Chan = ":CHAN" + Channel;

            m_Source = source;
            m_Index = channel;
        }
        #endregion

        #region Channel Configuration
        #region Display offset independent from probe offset
        /// <summary>
        /// Sets the actual display offset depending on the measurement mode.
        /// Reason: Measuring voltage levels in differential mode is not possible.
        /// </summary>
        /// <param name="offset">Display offset.</param>
        public void SetDisplayOffsetAutomatic(double offset)
        {
            // In differential mode the channel offset cannot place voltage levels, so the separate
            // display offset is set instead; otherwise the channel offset itself moves the trace.
            if (GetDifferential())
                SetDisplayOffset(offset);
            else
                SetOffset(offset);
        }

        /// <summary>
        /// Gets the actual display offset depending on the measurement mode.
        /// Reason: Measuring voltage levels in differential mode is not possible.
        /// </summary>
        /// <returns>Display offset.</returns>
        public double GetDisplayOffsetAutomatic()
        {
            // This must mirror SetDisplayOffsetAutomatic, so that a value read back here comes
            // from the same command the setter used.
            if (GetDifferential())
                return GetDisplayOffset();
            else
                return GetOffset();
        }
        #endregion

        /// <summary>
        /// Gets the offset for the vertical axis.
        /// </summary>
        /// <returns>Offset for vertical axis.</returns>
        public double GetOffset()
        {
            return QueryDouble("Offset", m_Chan + ":OFFS?");
        }

        /// <summary>
        /// Sets the offset for the vertical axis.
        /// </summary>
        /// <param name="offset">Offset for vertical axis.</param>
        public void SetOffset(double offset)
        {
            SendCommand(m_Chan + ":OFFS " + offset.ToScpiString());
        }

        /// <summary>
        /// Gets the skew.
        /// </summary>
        /// <returns></returns>
        public double GetSkew()
        {
            return QueryDouble("Skew", m_Chan + ":PROB:SKEW?");
        }
        /// <summary>
        /// Sets the skew.
        /// </summary>
        /// <param name="skew">Skew</param>
        public void SetSkew(double skew)
        {
            SendCommand(m_Chan + ":PROB:SKEW " + skew.ToScpiString());
        }

        /// <summary>
        /// Gets the full scale value of the vertical axis.
        /// </summary>
        /// <returns>Full scale value of the vertical axis.</returns>
        public double GetRange()
        {
            return QueryDouble("Range", m_Chan + ":RANG?");
        }

        /// <summary>
        /// Sets the full scale value of the vertical axis.
        /// </summary>
        /// <param name="range">Full scale value of the vertical axis.</param>
        public void SetRange(double range)
        {
            SendCommand(m_Chan + ":RANG " + range.ToScpiString());
        }

        /// <summary>
        /// Gets the scale divider of the vertical axis.
        /// </summary>
        /// <returns>Scale divider of the vertical axis.</returns>
        public double GetScale()
        {
            return QueryDouble("Scale", m_Chan + ":SCAL?");
        }

        /// <summary>
        /// Sets the scale divider of the vertical axis.
        /// </summary>
        /// <param name="scale">Scale divider of the vertical axis.</param>
        public void SetScale(double scale)
        {
            // Function sources take the range in full-screen units, so the per-division scale is
            // multiplied by 8 divisions; for example 0.05 V/div is sent as 0.4 full scale. The
            // prefix test relies on the constructor having built m_Chan from the isFunction flag.
            if (m_Chan.StartsWith(":FUNC"))
            {
                SendCommand(m_Chan + ":RANG " + (scale * m_Parent.NumberOfVerticalDivisions).ToScpiString());
            }
            else
            {
                SendCommand(m_Chan + ":SCAL " + scale.ToScpiString());
            }
        }

        /// <summary>
        /// Turns the specified channel on or off.
        /// </summary>
        /// <returns>true, if the specified channel is turned on, otherwiese false.</returns>
        public bool GetDisplay()
        {
            return QueryBool("Display", m_Chan + ":DISP?");
        }

        /// <summary>
        /// Turns the specified channel on or off.
        /// </summary>
        /// <param name="display">true to turn the indicated channel on, otherwise false.</param>
        public void SetDisplay(bool display)
        {
            if (display)
            {
                SendCommand(m_Chan + ":DISP 1");
            }
            else
            {
                SendCommand(m_Chan + ":DISP 0");
            }
        }

        /// <summary>
        /// Gets the display offset for the vertical axis.
        /// </summary>
        /// <returns>Display offset for the vertical axis.</returns>
        public double GetDisplayOffset()
        {
            return QueryDouble("Display Offset", m_Chan + ":DISP:OFFS?");
        }

        /// <summary>
        /// Sets the display offset for the vertical axis.
        /// </summary>
        /// <param name="offset">Display offset for the vertical axis.</param>
        public void SetDisplayOffset(double offset)
        {
            SendCommand(m_Chan + ":DISP:OFFS " + offset.ToScpiString());
        }

        /// <summary>
        /// Gets the display full scale value of the vertical axis.
        /// </summary>
        /// <returns>Display full scale value of the vertical axis.</returns>
        public double GetDisplayRange()
        {
            return QueryDouble("Display Range", m_Chan + ":DISP:RANG?");
        }

        /// <summary>
        /// Gets the display full scale value of the vertical axis.
        /// </summary>
        /// <returns>Display full scale value of the vertical axis.</returns>
        public double GetDisplayRangeAutomatic()
        {
            // This uses the same differential decision as the offset methods, so the range and the
            // offset always come from the same command set.
            if (GetDifferential())
                return GetDisplayRange();
            else
                return GetRange();
        }

        /// <summary>
        /// Sets the display scale for the vertical axis so that the indicated range fits over the diplay.
        /// </summary>
        /// <param name="range">Display full scale value of the vertical axis.</param>
        public void SetDisplayRange(double range)
        {
            SendCommand(m_Chan + ":DISP:RANG " + range.ToScpiString());
        }

        /// <summary>
        /// Sets the display scale for the vertical axis so that the indicated range fits over the diplay.
        /// <param name="range">Display full scale value of the vertical axis.</param>
        /// </summary>
        public void SetDisplayRangeAutomatic(double range)
        {
            // This uses the same split as SetDisplayRangeAutomatic: the display range applies in
            // differential mode, and the channel range applies otherwise.
            if (GetDifferential())
                SetDisplayRange(range);
            else
                SetRange(range);
        }

        /// <summary>
        /// Gets the display scale divider of the vertical axis.
        /// </summary>
        /// <returns>Display scale divider of the vertical axis.</returns>
        public double GetDisplayScale()
        {
            return QueryDouble("Display Scale", m_Chan + ":DISP:SCAL?");
        }

        /// <summary>
        /// Sets the display scale divider for the vertical axis.
        /// </summary>
        /// <param name="scale">Display scale divider value of the vertical axis.</param>
        public void SetDisplayScale(double scale)
        {
            SendCommand(m_Chan + ":DISP:SCAL " + scale.ToScpiString());
        }

        /// <summary>
        /// Turns the differential channel function on or off
        /// </summary>
        /// <param name="differential">True to enable differential mode, otherwise false.</param>
        public void SetDifferential(bool differential)
        {
            if (differential)
            {
                SendCommand(m_Chan + ":DIFF ON");
            }
            else
            {
                SendCommand(m_Chan + ":DIFF OFF");
            }
        }

        /// <summary>
        /// Retrieves the current state of the differential mode
        /// </summary>
        /// <returns>True if differential mode is enabled, otherwise false.</returns>
        public bool GetDifferential()
        {
            // Differential mode is only queried on 90k scopes and never for math functions; in
            // every other case it reports false, so the automatic offset and range methods fall
            // back to the plain channel commands.
            if (!m_Parent.Is90kScope)
                return false;

            if (IsFunction)
                return false;

            return QueryBool("Differential Channel", m_Chan + ":DIFF?");
        }

        /// <summary>
        /// Turns the display automatic on or off
        /// </summary>
        /// <param name="auto">True to enable display automatic, otherwise false.</param>
        public void SetDisplayAuto(bool auto)
        {
            if (auto)
            {
                SendCommand(m_Chan + ":DISP:AUTO ON");
            }
            else
            {
                SendCommand(m_Chan + ":DISP:AUTO OFF");
            }
        }

        /// <summary>
        /// Retrieves the current state of the display automatic
        /// </summary>
        /// <returns>True if display automatic is enabled, otherwise false.</returns>
        public bool GetDisplayAuto()
        {
            return QueryBool("Display Auto", m_Chan + ":DISP:AUTO?");
        }

        /// <summary>
        /// Get/Set channel input coupling (AC, DC)
        /// </summary>
        public void SetCoupling(CouplingE coupling)
        {
            Coupling.Set(coupling);
        }

        /// <summary>
        /// Get/Set channel input coupling (AC, DC)
        /// </summary>
        public CouplingE GetCoupling()
        {
            return Coupling.Get();
        }

        /// <summary>
        /// Get/Set channel input coupling (AC, DC)
        /// </summary>
        private IInstrumentParameter<CouplingE> Coupling
        {
            get
            {
                // A new parameter object is built on every access, so nothing is cached between a
                // Set and a Get; each call goes to the instrument.
                return new ScpiParameter<CouplingE>(m_Parent, m_Chan + ":INPut", default(CouplingE));
            }
        }
        #endregion

        #region IVFAgDsoChannel Members
        /// <summary>
        /// Gets the source that belongs to this channel.
        /// </summary>
        public ScopeSourceE Source
        {
            get { return m_Source; }
        }

        /// <summary>
        /// Gets the index of this channel.
        /// </summary>
        public int Index
        {
            get { return m_Index; }
        }

        #endregion

        #region IVFScopeInputChannel Members

        /// <summary>
        /// Returns the state of all channels of the scope.
        /// 
        /// This method checks if every configured measurement is completed and does not
        /// return until all configured measurements are available.
        /// 
        /// </summary>
        /// <returns>True if everything went fine. If false, the waiting time is reached
        /// and one of the configured measurements hasn't delivered results or something
        /// went wrong.</returns>
        public bool CheckReadyState()
        {
            //This is not necessary for the DSO. It performs aggregation and applies the
            //limits by itself.
            return true;
        }

        /// <summary>
        /// Turns the probe external scaling off.
        /// </summary>
        public void DisableExternalScaling()
        {
            SendCommand(m_Chan + ":PROB:EXT OFF");
        }

        /// <summary>
        /// Enters the scale parameters of the probe.
        /// </summary>
        /// <param name="gain">Gain value.</param>
        /// <param name="gainRatio">True if gain is a ratio, otherwise false.</param>
        /// <param name="offset">Offset value.</param>
        /// <param name="unit">Unit of the gain.</param>
        public void SetExternalScaling(double gain, bool gainRatio, double offset, string unit)
        {
            // The gain qualifier tells the instrument whether the value is a ratio or a decibel
            // figure.
            if (gainRatio)
            {
                SendCommand(m_Chan + ":PROB:EXT:GAIN " + gain.ToScpiString() + ", RATIO");
            }
            else
            {
                SendCommand(m_Chan + ":PROB:EXT:GAIN " + gain.ToScpiString() + ", DEC");
            }
            // External scaling is switched on only after the gain, offset and unit have been sent,
            // so the probe scaling is enabled with all of its values already in place.
            SendCommand(m_Chan + ":PROB:EXT:OFFS " + offset.ToScpiString());
            SendCommand(m_Chan + ":PROB:EXT:UNIT " + unit);
            SendCommand(m_Chan + ":PROB:EXT ON");
        }

        /// <summary>
        /// Sets the tolerance of the specified channel to differential probe input.
        /// </summary>
        /// <param name="differential">If true, the channel will measure 'differential probed signals', otherwise false.</param>
        public void SetSignalTypeDifferential(bool differential)
        {
            if (differential)
            {
                SendCommand(m_Chan + ":PROBe:STYPe DIFF");
            }
            else
            {
                SendCommand(m_Chan + ":PROBe:STYPe SING");
            }
        }

        /// <summary>
        /// Sets the tolerance prefix of the specified channel to differential probe input.
        /// </summary>
        /// <param name="type">Type prefix</param>
        public void SetProbeSignalType(ProbeTypeE type)
        {
            SendCommand(m_Chan + ":PROBe:STYPe " + type.ToString());
        }

        /// <summary>
        /// Gets the tolerance prefix of the specified channel.
        /// </summary>
        /// <returns></returns>
        public ProbeTypeE GetProbeSignalType()
        {
            // When disconnected this returns single-ended without touching the instrument, rather
            // than failing the query.
            if (!Connected)
                return ProbeTypeE.SINGle;

            return VFUtilities.ParseScpiStringToEnum<ProbeTypeE>(QueryString(m_Chan + ":PROBe:STYPe?"));
        }
        
        /// <summary>
        /// This subquery returns the amplifier type of the probe being connected and used at the
        /// specified channel.
        /// </summary>
        /// <returns></returns>
        public VFDsoProbeAmplifierE GetProbeAmplifierType()
        {
            // When disconnected this returns NOPRobe without issuing a query.
            if (!Connected)
                return VFDsoProbeAmplifierE.NOPRobe;

            // The probe ID is always queried on the CHAN node, even when this object represents a
            // function.
            string queryId = ":CHAN" + Channel.ToString() + ":PROBE:ID?";

            return VFUtilities.ParseScpiStringToEnum<VFDsoProbeAmplifierE>(QueryString(queryId));
        }

        /// <summary>
        /// Gets the probe head type
        /// </summary>
        /// <returns>Head type of probe</returns>
        public string GetProbeHeadType()
        {
            // Like the probe ID, this query always uses the CHAN node, regardless of whether the
            // object is a function.
            return QueryString(":CHAN" + Channel.ToString() + ":PROB:HEAD:SEL? MOD");
        }
        
        /// <summary>
        /// Sets the termination of the probe head type
        /// </summary>
        /// <param name="terminationType">Termination type</param>
        /// <param name="voltageForInternalTermination">Voltage for 'internal' termination</param>
        public void SetProbeHeadTermination(VFDsoProbeHeadTerminationE terminationType, double voltageForInternalTermination)
        {
            // Only internal termination carries a voltage argument; for other types the voltage
            // parameter is ignored.
            if (terminationType == VFDsoProbeHeadTerminationE.INTernal)
            {
                SendCommand(m_Chan + ":PROBe:HEAD:VTERm " + terminationType.ToString() + "," + voltageForInternalTermination.ToScpiString());
            }
            else
            {
                SendCommand(m_Chan + ":PROBe:HEAD:VTERm " + terminationType.ToString());
            }
        }

        /// <summary>
        /// Sets the mode of the probe
        /// </summary>
        /// <param name="mode">Mod type</param>
        public void SetProbeMode(ProbeModeE mode)
        {
            SendCommand(m_Chan + ":PROBe:MODE " + mode.ToString());
        }

        /// <summary>
        /// Gets the mode of the probe
        /// </summary>
        /// <returns>Mode of probe</returns>
        public ProbeModeE GetProbeMode()
        {
            return VFUtilities.ParseScpiStringToEnum<ProbeModeE>(QueryString(m_Chan + ":PROBE:MODE?"));
        }
        #endregion

        #region Indivdual measurements on vertical and time axes
        /// <summary>
        ///		<para>
        ///		Gets the base value of the waveform. This command only
        /// measures the waveform present in the analysis window of the display. It ignores data on the
        /// left and right side of the waveform if that data is outside of the analysis window.
        ///		</para>
        ///		<para>
        ///		A vertical measurement results in a value that is measured by taking the opposite
        /// correction into account.
        ///		</para>
        /// </summary>
        /// <param name="measurementSetup">Measurement setup needed for measurement</param>
        /// <param name="integrationTimeInSeconds">Integration time between two measurements</param>
        /// <returns>A double precision floating point number specifying the base value (in
        /// volts). If the indicated source is turned off, was never displayed, or an
        /// error occurred during processing of this command, a 9.91100000E+37 is
        /// returned from SCPI and to the caller.</returns>
        public double MeasureVBase(VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            // The measurement parameters are applied first, then the measurement is started. The
            // thread then blocks for the full integration time so that results can accumulate
            // before the query is sent.
            m_Parent.SetMeasurementParameter(measurementSetup);

            SendCommand(":MEAS:VBAS " + m_Source.ToString());
            // A zero integration time queries straight away. A negative value makes
            // TimeSpan/Thread.Sleep throw, unless it equals exactly -1 ms, which means wait
            // indefinitely.
            Thread.Sleep(TimeSpan.FromSeconds(integrationTimeInSeconds));

            return QueryDouble("Voltage Base", ":MEAS:VBAS? " + m_Source.ToString());
        }

        /// <summary>
        ///		<para>
        ///		Gets the base value of the waveform. This command only
        /// measures the waveform present in the analysis window of the display. It ignores data on the
        /// left and right side of the waveform if that data is outside of the analysis window.
        ///		</para>
        ///		<para>
        ///		A vertical measurement results in a value that is measured by taking the opposite
        /// correction into account.
        ///		</para>
        /// </summary>
        /// <param name="integrationTimeInSeconds">Integration time between two measurements</param>
        /// <returns>A double precision floating point number specifying the base value (in
        /// volts). If the indicated source is turned off, was never displayed, or an
        /// error occurred during processing of this command, a 9.91100000E+37 is
        /// returned from SCPI and to the caller.</returns>
        public double MeasureVBaseRepeated(double integrationTimeInSeconds)
        {
            // Unlike MeasureVBase, this neither reapplies the setup nor restarts the measurement.
            // It assumes MeasureVBase already configured it, then clears the display so that only
            // fresh acquisitions are counted.
            m_Parent.ClearDisplay();
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(integrationTimeInSeconds));
            return QueryDouble("Voltage Base", ":MEAS:VBAS? " + m_Source.ToString());
        }

        /// <summary>
        ///		<para>
        ///		Gets the voltage level above the lower reference level.
        ///		</para>
        ///		<para>
        ///		A vertical measurement results in a value that is measured by taking the opposite
        ///		correction into account.
        ///		</para>
        /// </summary>
        /// <param name="measurementSetup">Measurement setup needed for measurement</param>
        /// <param name="integrationTimeInSeconds">Integration time between two measurements</param>
        /// <returns>A double precision floating point number specifying the voltage above the
        /// lower reference level (in volts). If the indicated source is turned off,
        /// was never displayed, or an error occurred during processing of this
        /// command, a 9.91100000E+37 is returned from SCPI and to the caller.</returns>
        public double MeasureVLower(VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds)
        {
            // This follows the same order as MeasureVBase: apply the setup, start the measurement,
            // wait, then query.
            m_Parent.SetMeasurementParameter(measurementSetup);
            
            SendCommand(":MEAS:VLOW " + m_Source.ToString());
            Thread.Sleep(TimeSpan.FromSeconds(integrationTimeInSeconds));

            return QueryDouble("Voltage Lower", ":MEAS:VLOW? " + m_Source.ToString());
        }

        /// <summary>
        ///		<para>
        ///		Gets the voltage level above the lower reference level.
        ///		</para>
        ///		<para>
        ///		A vertical measurement results in a value that is measured by taking the opposite
        ///		correction into account.
        ///		</para>
        /// </summary>
        /// <param name="integrationTimeInSeconds">Integration time between two measurements</param>
        /// <returns>A double precision floating point number specifying the voltage above the
        /// lower reference level (in volts). If the indicated source is turned off,
        /// was never displayed, or an error occurred during processing of this
        /// command, a 9.91100000E+37 is returned from SCPI and to the caller.</returns>
        public double MeasureVLowerRepeated(double integrationTimeInSeconds)
        {
            // This expects a previous MeasureVLower to have set up the measurement; it only clears
            // the display and reads the result again.
            m_Parent.ClearDisplay();
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(integrationTimeInSeconds));
            return QueryDouble("Voltage Lower", ":MEAS:VLOW? " + m_Source.ToString());
        }
        #endregion

        #region InfiniiSim
        /// <summary>
        /// This command applies the specified filter to the embedding source. It will be referred
        /// to as the transfer function filter. The filter should be defined using the InfiniiSim
        /// Filter culating Program without the
        /// filter defining command.<para/>
        /// Use the ":CHAN<n>:ISIM:SAVE" command to save the transfer function
        /// filter to a .cff file. To convert between a .cff file and this ISIM:APPLy command
        /// string, see the couple of simple example macros in:
        ///		c:\Program Files\Infiniium\Apps\InfiniiSim\ISIM_APPLY_String_Conv_macros.txt
        /// </summary>
        /// <param name="transferFunction">Coefficients of the transferfunction</param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimApplyTransferFunction(string transferFunction)
        {
            // The filter text is wrapped in double quotes, so the string passed in must not
            // contain a quote of its own. InfiniiSim commands always address the CHAN node.
            SendCommand(":CHAN" + Channel + ":ISIM:APPLy \"" + transferFunction + "\"");
        }

        /// <summary>
        /// This query outputs the coefficients of a transfer filter expression for the
        /// embedding source.
        /// </summary>
        /// <returns>Transferfunction coefficients</returns>
        [InstrumentOption("N5465A InfiniiSim")]
        public string InfSimGetTransferFunction()
        {
            return QueryString(":CHAN" + Channel + ":ISIM:APPLy?");
        }
        /// <summary>
        /// This command sets the bandwidth limit of embedding process. This 
        /// limits the bandwidth of the source waveform.
        /// </summary>
        /// <param name="bandwidth">Bandwidth in Hz</param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimSetBandwidthLimit(double bandwidth)
        {
            SendCommand(":CHAN" + Channel + ":ISIM:BANDwidth " + bandwidth.ToScpiString());
        }
        /// <summary>
        /// This command turns ON or OFF the bandwidth limit of
        /// embedding process. This limits the bandwidth of the source
        /// waveform.
        /// </summary>
        /// <param name="state">True if state is on, otherwise false.</param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimSetBandwithLimitState(bool state)
        {
            SendCommand(":CHAN" + Channel + ":ISIM:BWLimit " + (state ? "ON" : "OFF"));
        }
        /// <summary>
        /// This command loads, or reloads, the S parameter file for
        /// the embedding process. The file must be one of the file formats
        /// supported by the host PC.<para/>
        /// Previously mapped ports are converted to the new s parameter file. If the number of 
        /// ports in the new s parameter file are less than the previous data.
        /// </summary>
        /// <param name="sParameterFile"></param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimConvolve(string sParameterFile)
        {
            SendCommand(":CHAN" + Channel + ":ISIM:CONVolve  \"" + sParameterFile + "\"");
        }
        /// <summary>
        /// This command deconvolves the source waveform with the
        /// specified S parameter file.
        /// </summary>
        /// <param name="sParameterFile"></param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimDeConvolve(string sParameterFile)
        {
            SendCommand(":CHAN" + Channel + ":ISIM:DEConvolve  \"" + sParameterFile + "\"");
        }
        /// <summary>
        /// This command enables (ON) or disables (OFF) the inclusion of
        /// delay in the transfer function filter. By default delay is included in the transfer function
        /// filter.
        /// </summary>
        /// <param name="state"></param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimSetDelayState(InfSimFilterDelayE state)
        {
            SendCommand(":CHAN" + Channel + ":ISIM:DELay " + state);
        }

        /// <summary>
        /// This command sets the time span (T) to be used in the InfiniiSim.
        /// </summary>
        /// <param name="maxtime">Time span (T)</param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimSetMaxTimeSpan(double maxtime)
        {
            SendCommand(":CHAN" + Channel + ":ISIM:SPAN " + maxtime.ToScpiString());
        }
        /// <summary>
        /// This command selects the 
        /// Equalization/De-embedding mode. In the ‘Port 2’ or ‘Port 4’ modes, the 
        /// InfiniiSim filter setup is auto-configured for the defined setup in the ViewPoint TDR/TDT 
        /// software. This mode can also be used when setting the InfiniiSim filter to directly view 
        /// impedance.
        /// </summary>
        /// <param name="state">State to use</param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimSetState(InfSimEmbeddingStateE state)
        {
            // Any state that the switch does not cover leaves stateStr empty, and the command is
            // then sent with no argument.
            string stateStr = "";
            switch (state)
            {
                case InfSimEmbeddingStateE.Off: stateStr = "OFF"; break;
                case InfSimEmbeddingStateE.Port2: stateStr = "PORT2"; break;
                case InfSimEmbeddingStateE.Port4: stateStr = "PORT4"; break;
                case InfSimEmbeddingStateE.Port4_1: stateStr = "PORT41"; break;
            }
            SendCommand(":CHAN" + Channel + ":ISIM:STATe " + stateStr);
        }
        /// <summary>
        /// Sets the port which is used for extraction.
        /// </summary>
        /// <param name="extractionPort">Extraction Port</param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimSetPortExtraction(InfSimPortExtractionE extractionPort)
        {
            SendCommand(":CHAN" + Channel + ":ISIM:PEXTraction " + extractionPort.ToScpiString());
        }

        /// <summary>
        /// Normalizes gain in the filter to 1.0 at the bottom of the first Nyquist zone.
        /// It is defaulted to ON and it is on when the 
        /// filter transfer function can also be modified automatically as the 
        /// :CHAN<n>:ISIM:APPLy and :CHAN<n>:ISIM:LOAD commands load 
        /// and/or apply the specified file.
        /// </summary>
        /// <param name="normalizeGain">True, if gain should be normalzied, otherwise false.</param>
        [InstrumentOption("N5465A InfiniiSim")]
        public void InfSimSetGainNormalization(bool normalizeGain)
        {
            SendCommand(":CHAN" + Channel + ":ISIM:NORMalize " + normalizeGain.ToScpiString());
        }
        #endregion

        #region Fast Fourier Transform
        /// <summary>
        /// Sets the resolution of the FFT in Hertz.
        /// </summary>
        /// <param name="resolution">Resolution of the FFT in Hertz.</param>
        public void SetFftResolution(double resolution)
        {
            string cmd = m_Chan + ":FFT:RES " + resolution.ToScpiString();
            SendCommand(cmd);
        }

        /// <summary>
        /// Sets the FFT unit type in which the amplitude of the FFT is calculated.
        /// </summary>
        /// <param name="unit">Unit type of the FFT.</param>
        public void SetFftUnit(FftUnitTypeE unit)
        {
            string cmd = m_Chan + ":FFT:VUN " + unit.ToString();
            SendCommand(cmd);
        }

        /// <summary>
        /// Sets the FFT center frequency.
        /// </summary>
        /// <param name="frequency">Center frequency in Hertz.</param>
        public void SetFftCenterFrequency(double frequency)
        {
            string cmd = m_Chan + ":FFT:FREQ " + frequency.ToScpiString();
            SendCommand(cmd);
        }

        /// <summary>
        /// Sets the FFT span.
        /// </summary>
        /// <param name="span">Span in Hertz.</param>
        public void SetFftSpan(double span)
        {
            string cmd = m_Chan + ":FFT:SPAN " + span.ToScpiString();
            SendCommand(cmd);
        }
        #endregion

        #region Measurement Plots
        /// <summary>
        /// Specifies which Measurement is used for the MTRend generation.
        /// The channel must have its measurement enabled. 
        /// The current settings for the measurement are used.
        /// </summary>
        /// <param name="measurementNumber">Number of the measurement, which is used to plot the MTRend. Range 1 - 14</param>
        public void SetMeasurementTrend(int measurementNumber)
        {
            // The number is appended to MEAS with nothing in between; for example 3 gives "MEAS3".
            // The summary gives 1 to 14 as the valid range, but nothing here checks it.
            string cmd = m_Chan + ":MTRend MEAS" + measurementNumber.ToString();
            SendCommand(cmd);
        }
        /// <summary>
        /// Specifies which Measurement is used for the MHIStogram generation.
        /// The channel must have its measurement enabled. 
        /// The current settings for the measurement are used.
        /// </summary>
        /// <param name="measurementNumber">Number of the measurement, which is used to plot the histogram. Range 1 - 14</param>
        public void SetMeasurementHistogram(int measurementNumber)
        {
            // This is built the same way as the trend command; for example 5 gives ":MHIStogram
            // MEAS5" on this channel's node.
            string cmd = m_Chan + ":MHIStogram MEAS" + measurementNumber.ToString();
            SendCommand(cmd);
        }
        #endregion
    }
}// namespace TelbeRen.ValiFrame.Instruments
