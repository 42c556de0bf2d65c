/*
 * Controls a VISA oscilloscope through SCPI commands and queries. The scope's series is worked out
 * from its model string, and that series chooses between command variants and UXR-only steps.
 * Connecting runs under a lock, then refreshes the firmware version cache, the option string and
 * the channel count, and rebuilds the channel and function objects. Acquisition helpers set
 * bandwidth, sample rate and memory depth. Requested sample rates are snapped to a table of
 * allowed rates and the results are checked by reading them back. Many methods return early or
 * return fixed defaults when no instrument is connected.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.VisaInstrument;
using System.Linq;

namespace TelbeRen.ValiFrame.Instruments
{
    public partial class VFAgDso : VFVisaInstrument, IVFRealTimeOscilloscope, IVFMaskTest, IVFMarker, IVFMeasurement, IVFEzjitPlus, IVFPatternSearch, IVFEqualizer
    {

      #region Fields & Properties 

        private const double Infinite = 9.99999e+37;

        /// <summary>
        /// Defaults to four. Only GetNumberOfChannels overwrites it, and only on UXR scopes.
        /// InitChannels accepts only 2 or 4, so this value must be settled before the channel
        /// objects are rebuilt.
        /// </summary>
        private int m_NumberOfChannels = 4;

        public readonly int NumberOfHorizontalDivisions = 10;
        public readonly int NumberOfVerticalDivisions = 8;
        VFSeparatedJitterData m_SeparatedJitterData;
        /// <summary>
        /// Filled by InitChannels with one object per input channel, in order, so index = channel
        /// number - 1.
        /// </summary>
        private IVFAgDsoChannel[] m_Channels;
        /// <summary>
        /// Holds sixteen FFT function objects, numbered 1 to 16. The integer GetFunction overload
        /// reaches only the first four.
        /// </summary>
        private IVFAgDsoChannel[] m_Functions;
        private int m_HistogramSourceNumber = 1;
        /// <summary>
        /// Written through the write-only Abort property.
        /// </summary>
        private bool m_Abort = false;
        /// <summary>
        /// Lazily parsed firmware version. ConnectSpecific clears it so that the next Version read
        /// parses the revision of the newly connected instrument.
        /// </summary>
        private Version m_Version = null;
        private HistogramAxisE m_HistogramAxis = 0;
        private HistogramModeE m_HistogramMode = 0;
        private HistogramSourceE m_HistogramSource = 0;

        /// <summary>
        /// Returns a new list on each read. It includes the 9000, 80000 and 50000 series, which the
        /// constructor does not register as supported.
        /// </summary>
        public static IEnumerable<Enum> AllNonUxrSeries
        {
            get
            {
                return new List<Enum>()
                {
                    SeriesE._9000_Series,
                    SeriesE._90000_Series,
                    SeriesE._80000_Series,
                    SeriesE._50000_Series,
                    SeriesE._V_Series,
                    SeriesE._Q90000_Series,
                    SeriesE._X90000_Series,
                    SeriesE._Z_Series,
                    SeriesE._S_Series,
                };
            }
        }

        /// <summary>
        /// The two series that GetUxrModel chooses between, by bandwidth.
        /// </summary>
        public static IEnumerable<Enum> AllUxrSeries
        {
            get
            {

                return new List<Enum>()
                {
                    SeriesE._UXR_Junior_Series,
                    SeriesE._UXR_Senior_Series,
                };
            }
        }

        /// <summary>
        /// Each read builds a new action for the :DIG command through ScpiCommand.Create.
        /// </summary>
        private Action Digitize
        {
            get
            {
                return ScpiCommand.Create(this, ":DIG");
            }
        }

        /// <summary>
        /// A new parameter wrapper for :MEAS:SEND is created on every access.
        /// </summary>
        private ScpiParameter<bool> MeasureSendValid
        {
            get
            {
                return new ScpiParameter<bool>(this, ":MEAS:SEND");
            }
        }
        #endregion

        #region Constructors & Dtors

        /// <summary>
        /// Runs before any connection exists, so InitChannels builds channels from the default
        /// count of four. ConnectSpecific queries the options again and rebuilds the channels once
        /// connected.
        /// </summary>
        public VFAgDso()
            : base("Keysight DSO")
        {
            DoNotConnect.Value = false;
            InitChannels();
            // Registers the same series set that Is90kScope reports as true. The 9000, 80000 and
            // 50000 series that GetDsoSeries can return are left out.
            SetSupportedModelRevisions(
                ModelRevisions.ForAnyRevision(
                    SeriesE._90000_Series,
                    SeriesE._Q90000_Series,
                    SeriesE._X90000_Series,
                    SeriesE._S_Series,
                    SeriesE._V_Series,
                    SeriesE._Z_Series,
                    SeriesE._UXR_Junior_Series,
                    SeriesE._UXR_Senior_Series,
                    SeriesE.OfflineFirmware));

            m_model.Value = "DSO Infiniium Series";
            m_company.Value = "Keysight Technologies";
            m_Options = QueryString("*OPT?");

            ErrorQueryString = "SYST:ERR? STR";

        }

        #endregion

        #region Connection Control

        /// <summary>
        /// Write-only; it only stores the flag in m_Abort.
        /// </summary>
        public bool Abort
        {
            set
            {
                m_Abort = value;
            }
        }

        /// <summary>
        /// Waits at most timeOut for the connect lock. The same timeout is then handed to the base
        /// connect, so the whole call can take up to about twice that long. The order after a
        /// successful connect matters: the version cache is cleared first, because IsUxr on a
        /// connected UXR reaches GetMaxInstrumentBandwidth, which reads Version. The channel count
        /// is read before SetUxrDifferentialChannelPartner and InitChannels, which both depend on
        /// it.
        /// </summary>
        protected override void ConnectSpecific(string address, TimeSpan timeOut, bool queryIdentity, bool performReset)
        {
            bool lockTaken = false;
            try
            {
                lockTaken = Monitor.TryEnter(m_ConnectLocker, timeOut);
                if (!lockTaken)
                {
                    throw new TimeoutException("DSO: Timeout while waiting for scope connection lock.");
                }

                base.ConnectSpecific(address, timeOut, queryIdentity, performReset);

                // If the base connect did not connect, none of the follow-up queries are sent.
                if (m_Connected)
                {
                    m_Version = null;
                    m_Options = QueryString("*OPT?");
                    GetNumberOfChannels();
                    SetUxrDifferentialChannelPartner();
                    InitChannels();
                    EnableAdcClipWarning(false);
                }
            }
            finally
            {
                // Exit is called only when TryEnter succeeded. Calling Monitor.Exit without owning
                // the lock would throw SynchronizationLockException.
                if (lockTaken)
                {
                    Monitor.Exit(m_ConnectLocker);
                }
            }

        }

        /// <summary>
        /// Does nothing in DoNotConnect mode. Otherwise it clears the error queue before the base
        /// reset, then sends the UXR differential-partner setting again so that it matches the
        /// channel count after the reset.
        /// </summary>
        public override void Reset()
        {
            if (DoNotConnect)
                return;

            this.ClearErrorQueue();
            base.Reset();
            SetUxrDifferentialChannelPartner();
        }

        /// <summary>
        /// The foreach casts each entry to VFAgDsoChannel, which holds for every object
        /// InitChannels creates. Failures on one channel are swallowed, so the remaining channels
        /// still get a zero skew and external scaling disabled.
        /// </summary>
        public void ResetAllChannels()
        {
            foreach (VFAgDsoChannel channel in m_Channels)
            {
                try
                {
                    channel.SetSkew(0);
                    channel.DisableExternalScaling();
                }
                catch { }
            }
        }

        /// <summary>
        /// Parsed once and cached. A revision containing "Unknown" maps to 5.50. Any other revision
        /// must parse as a Version, or the constructor throws. For example, "06.40" becomes major
        /// 6, minor 40, which equals new Version(6, 40).
        /// </summary>
        public Version Version
        {
            get
            {
                if (m_Version == null)
                {
                    if (Revision.Contains("Unknown"))
                        m_Version = new Version(05, 50);
                    else
                        m_Version = new Version(Revision);
                }
                return m_Version;
            }
        }

        /// <summary>
        /// Threshold is 10.20 for UXR scopes and 6.40 for all other series.
        /// </summary>
        private Version MiniumVersionForMultiLaneEqualization
        {
            get
            {
                if (IsUxr)
                    return new Version(10, 20);
                else
                    return new Version(06, 40);
            }
        }

        /// <summary>
        /// Returns the DSO Series.
        /// </summary>
        public SeriesE DsoSeries => GetDsoSeries(Model);

        /// <summary>
        /// Patterns are unanchored and tested in order, and the first match wins. The Q pattern
        /// must run before the plain X9 pattern, and the five-digit 9 pattern before the four-digit
        /// one, because the later patterns would also match those names. Example: "DSOX93204A"
        /// fails every earlier test, then matches X9\d{4} and gives _X90000_Series; "DSO91304A"
        /// falls through to the five-digit 9 pattern and gives _90000_Series.
        /// </summary>
        internal SeriesE GetDsoSeries(string model)
        {
            if (model.Contains("N8900A")) // Virtual scope using Keysight analog signal simulation software
            {
                return SeriesE.OfflineFirmware;
            }
            else if (Regex.IsMatch(model, @"\w*DSO[5]{1}\d{3}\w*")) // oscilloscopes with name like DSO5000
            {
                return SeriesE._50000_Series;
            }
            else if (Regex.IsMatch(model, @"\w*[8]{1}\d{4}\w*")) // oscilloscopes with name like 8000
            {
                return SeriesE._80000_Series;
            }
            else if (Regex.IsMatch(model, @"\w*[X]{1}[9]{1}\d{4}Q\w*")) // oscilloscopes with name like X9000Q
            {
                return SeriesE._Q90000_Series;
            }
            else if (Regex.IsMatch(model, @"\w*[X]{1}[9]{1}\d{4}\w*")) // oscilloscopes with name like X9000
            {
                return SeriesE._X90000_Series;
            }
            else if (Regex.IsMatch(model, @"\w*[V]{1}\d{3}\w*")) // oscilloscopes with name like V000
            {
                return SeriesE._V_Series;
            }
            else if (Regex.IsMatch(model, @"\w*[Z]{1}\d{3}\w*")) // oscilloscopes with name like Z000
            {
                return SeriesE._Z_Series;
            }
            else if (Regex.IsMatch(model, @"\w*[9]{1}\d{4}\w*")) // oscilloscopes with name like 90000
            {
                return SeriesE._90000_Series;
            }
            else if (Regex.IsMatch(model, @"\w*[9]{1}\d{3}\w*")) // oscilloscopes with name like 9000
            {
                return SeriesE._9000_Series;
            }
            else if (Regex.IsMatch(model, @"\w*[S]{1}\d{3}\w*")) // oscilloscopes with name like S000
            {
                return SeriesE._S_Series;
            }
            else if (Regex.IsMatch(model, @"\w*UXR\d{4}\w*")) // oscilloscopes with name like UXR
            {
                return GetUxrModel(model);
            }

            // not supported DSO type
            return SeriesE.unknown;
        }


        /// <summary>
        /// Called from GetDsoSeries, so on a connected UXR every DsoSeries read, including each
        /// IsUxr check, reaches GetMaxInstrumentBandwidth.
        /// </summary>
        private SeriesE GetUxrModel(string model)
        {
            double minSupportedBandwidth;
            if (Connected)
                minSupportedBandwidth = GetMaxInstrumentBandwidth();
            else
                minSupportedBandwidth = GetBandwidth(model, "UXR", expectedNumberOfBandwidthDigits: 3);

            // UXR models above 33 GHz count as Senior, everything else as Junior; offline the
            // bandwidth comes from the three digits after "UXR" in the model, read as GHz, e.g.
            // UXR0702 gives 70 GHz.
            if (minSupportedBandwidth > MinBandwidthUxrSenior)
            {
                return SeriesE._UXR_Senior_Series;
            }

            return SeriesE._UXR_Junior_Series;
        }

        /// <summary>
        /// Compares against the string form of the series recomputed from Model.
        /// </summary>
        public override bool IsModel(string model)
        {
            return model == ModelRevisions.ModelEnumToString(DsoSeries);
        }

        /// <summary>
        /// The comparison in GetUxrModel is strict, so a scope with exactly 33 GHz counts as
        /// Junior.
        /// </summary>
        internal static double MinBandwidthUxrSenior => 33e9;

        /// <summary>
        /// The interpolated pattern uses tripled braces to emit a literal quantifier, for example
        /// "UXR\d{3}". The series prefix is then removed from the match and the remaining digits
        /// are read as GHz. Example: model "DSOX96204Q" with "X9" and 2 digits matches "X962",
        /// leaves "62" and returns 62e9. If nothing matches, int.Parse receives an empty string and
        /// throws FormatException.
        /// </summary>
        internal static double GetBandwidth(string model, string seriesName, int expectedNumberOfBandwidthDigits)
        {
            int bandwidthInGhzDigits = int.Parse(
                    Regex
                        .Match(model, $@"{seriesName}\d{{{expectedNumberOfBandwidthDigits}}}")
                        .Value
                        .Replace(seriesName, ""));

            return 1e9 * bandwidthInGhzDigits;
        }
        public bool HasRealEdge()
        {
            return HasRealEdge(Model);
        }

        /// <summary>
        /// Only the Z and Q90000 series can report RealEdge. Their bandwidth must be strictly above
        /// 33 GHz. Offline, a Z model such as "DSOZ594A" reads "Z59" as 59 GHz and gives true,
        /// while "DSOZ204A" reads 20 GHz and gives false.
        /// </summary>
        internal bool HasRealEdge(string model)
        {
            SeriesE series = GetDsoSeries(model);

            double minSupportedBandwidth;
            if (series == SeriesE._Z_Series)
            {
                if (Connected)
                    minSupportedBandwidth = GetMaxInstrumentBandwidth();
                else
                    minSupportedBandwidth = GetBandwidth(model, seriesName: "Z", expectedNumberOfBandwidthDigits: 2);
            }
            else if (series == SeriesE._Q90000_Series)
            {
                if (Connected)
                    minSupportedBandwidth = GetMaxInstrumentBandwidth();
                else
                    minSupportedBandwidth = GetBandwidth(model, "X9", 2);
            }
            else
            {
                return false;
            }

            return minSupportedBandwidth > MinBandwidthForRealEdge;
        }

        internal static double MinBandwidthForRealEdge => 3.3E+10;

        /// <summary>
        /// True for exactly the series the constructor registers as supported. False for 9000,
        /// 80000, 50000 and unknown. Each comparison re-evaluates DsoSeries.
        /// </summary>
        public bool Is90kScope
        {
            get
            {
                return DsoSeries == SeriesE._90000_Series ||
                    DsoSeries == SeriesE._X90000_Series ||
                    DsoSeries == SeriesE._Q90000_Series ||
                    DsoSeries == SeriesE._V_Series ||
                    DsoSeries == SeriesE._Z_Series ||
                    DsoSeries == SeriesE._S_Series ||
                    IsUxr ||
                    DsoSeries == SeriesE.OfflineFirmware;
            }
        }

        public bool IsUxr
        {
            get
            {
                return IsUxrJunior || IsUxrSenior;
            }
        }

        public bool IsUxrJunior
        {
            get
            {
                return DsoSeries == SeriesE._UXR_Junior_Series;
            }
        }

        public bool IsUxrSenior
        {
            get
            {
                return DsoSeries == SeriesE._UXR_Senior_Series;
            }
        }

        public int NumberOfChannels => m_NumberOfChannels;

        /// <summary>
        /// Only UXR scopes are queried. The reply is trimmed of whitespace and then of quotes, so a
        /// reply of "2" in quotes with a newline parses to 2. A non-integer reply makes int.Parse
        /// throw. Other series keep the current value.
        /// </summary>
        int GetNumberOfChannels()
        {
            if (IsUxr)
                m_NumberOfChannels = int.Parse(QueryString(":SYSTem:CAPability:CHANnel? COUNT").Trim().Trim('"'));

            return m_NumberOfChannels;
        }

        #endregion

        #region Scope Control

        /// <summary>
        /// 90k-family scopes use :DISK:SAVE:SET. Every other series uses the older :DISK:STOR SET
        /// form.
        /// </summary>
        public void SaveSetting(string filename)
        {
            if (Is90kScope)
                SendCommand(":DISK:SAVE:SET \"" + filename + "\"");
            else
                SendCommand(":DISK:STOR SET, \"" + filename + "\"");
        }

        public void SaveWaveformBin(ScopeSourceE source, string fileName)
        {
            SaveWaveform(source, fileName, WaveformFileFormatE.BIN);
        }

        /// <summary>
        /// The enum values are inserted by name, so the member names of ScopeSourceE and
        /// WaveformFileFormatE must be valid SCPI tokens. The header flag is sent in its SCPI
        /// boolean form.
        /// </summary>
        public void SaveWaveform(ScopeSourceE source, string fileName, WaveformFileFormatE fileFormat, bool headerOn = true)
        {
            var scpiHeaderOn = headerOn.ToScpiString();
            SendCommand($":DISK:SAVE:WAVeform {source}, \"{fileName}\",{fileFormat},{scpiHeaderOn}");
        }

        public void SetWaveformViewRange(WaveformViewRangeE waveformViewRange)
        {
            SendCommand($":WAV:VIEW {waveformViewRange}");
        }

        /// <summary>
        /// The extension check ignores case. "setup" is sent as "setup.set", while "A.SET" is sent
        /// unchanged.
        /// </summary>
        public void LoadSetting(string filename)
        {
            if (filename.ToLower().EndsWith(".set"))
            {
                SendCommand(":DISK:LOAD \"" + filename + "\"");
            }
            else
            {
                SendCommand(":DISK:LOAD \"" + filename + ".set\"");
            }
        }

        #endregion

        #region Channel Control

        /// <summary>
        /// Replaces every channel and function object on each call, so any state held by the old
        /// objects is dropped. After a connect, a UXR reporting a count other than 2 or 4 makes
        /// this throw and the connect fails. The last constructor argument is false for inputs and
        /// true for the FFT functions.
        /// </summary>
        private void InitChannels()
        {
            if(m_NumberOfChannels == 2)
            {
                m_Channels = new IVFAgDsoChannel[]
                {
                    new VFAgDsoChannel(this, ScopeSourceE.Channel1, 1, false),
                    new VFAgDsoChannel(this, ScopeSourceE.Channel2, 2, false)
                };

            }
            else if (m_NumberOfChannels == 4)
            {
                m_Channels = new IVFAgDsoChannel[]
                    {
                        new VFAgDsoChannel(this, ScopeSourceE.Channel1, 1, false),
                        new VFAgDsoChannel(this, ScopeSourceE.Channel2, 2, false),
                        new VFAgDsoChannel(this, ScopeSourceE.Channel3, 3, false),
                        new VFAgDsoChannel(this, ScopeSourceE.Channel4, 4, false)
                    };
            }
            else
            {
                throw new NotSupportedException(m_NumberOfChannels.ToString() + " Channel Scope not supported. Only 2 and 4 Channel Scope are support");
            }

            m_Functions = new IVFAgDsoChannel[]
            {
                    new VFAgDsoChannel(this, ScopeSourceE.FFT1, 1, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT2, 2, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT3, 3, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT4, 4, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT5, 5, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT6, 6, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT7, 7, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT8, 8, true) ,
                    new VFAgDsoChannel(this, ScopeSourceE.FFT9, 9, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT10, 10, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT11, 11, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT12, 12, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT13, 13, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT14, 14, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT15, 15, true),
                    new VFAgDsoChannel(this, ScopeSourceE.FFT16, 16, true)
            };
        }

        /// <summary>
        /// A two-channel UXR pairs adjacent channels, and any other UXR uses the EOTHer partner
        /// mode. GetNumberOfChannels queries the instrument again here.
        /// </summary>
        void SetUxrDifferentialChannelPartner()
        {
            if (IsUxr)
            {
                if (GetNumberOfChannels() == 2)
                    SendCommand(":ACQuire:DIFFerential:PARTner ADJacent");
                else
                    SendCommand(":ACQuire:DIFFerential:PARTner EOTHer");
            }
        }

        /// <summary>
        /// The channel number is 1-based and checked against the current count, so asking for
        /// channel 3 on a two-channel scope throws.
        /// </summary>
        public IVFAgDsoChannel GetChannel(int channelNo)
        {
            if (channelNo > 0 && channelNo <= m_NumberOfChannels)
            {
                return m_Channels[channelNo - 1];
            }

            throw new ApplicationException("DSO Channel " + channelNo.ToString() + " not existing.");
        }

        /// <summary>
        /// Accepts 1 to 4 only. FFT5 to FFT16 can be reached through GetFunction(ScopeSourceE) or
        /// GetSource.
        /// </summary>
        public IVFAgDsoChannel GetFunction(int functionNo)
        {
            if (functionNo > 0 && functionNo <= 4)
            {
                return m_Functions[functionNo - 1];
            }

            throw new ApplicationException("DSO Function " + functionNo.ToString() + " not existing.");
        }

        public IVFAgDsoChannel GetChannel(ScopeSourceE channel)
        {
            return GetSource(channel);
        }

        public IVFAgDsoChannel GetFunction(ScopeSourceE function)
        {
            return GetSource(function);
        }

        /// <summary>
        /// Searches input channels first, then functions. SingleOrDefault would throw if two
        /// entries shared a source, which InitChannels never creates. A source absent from both
        /// arrays raises ApplicationException.
        /// </summary>
        public IVFAgDsoChannel GetSource(ScopeSourceE source)
        {
            IVFAgDsoChannel targetChannel = m_Channels.SingleOrDefault(channel => channel.Source == source);
            if (targetChannel != null)
                return targetChannel;

            IVFAgDsoChannel targetFunction = m_Functions.SingleOrDefault(function => function.Source == source);
            if (targetFunction != null)
                return targetFunction;

            throw new ApplicationException($"DSO source {source} does not exist.");
        }

        /// <summary>
        /// Maps by enum member name, so each scope source needs a trigger source with the same
        /// name.
        /// </summary>
        public DsoTriggerSourceE ToTriggerSource(ScopeSourceE scopeSource)
        {
            return VFUtilities.ParseEnum<DsoTriggerSourceE>(scopeSource.ToString());
        }

        #endregion

        #region Setup

        /// <summary>
        /// On a scope without RealEdge, a disable request returns without sending anything, while
        /// an enable request is still sent.
        /// </summary>
        public void EnableRealEdgeInput(bool enable)
        {
            if (!HasRealEdge() && !enable)
                return;

            UseRealEdgeInput.Set(enable);
        }

        /// <summary>
        /// Returns false without querying the instrument when the scope has no RealEdge.
        /// </summary>
        public bool IsRealEdgeInputEnabled()
        {
            if (!HasRealEdge())
                return false;

            return UseRealEdgeInput.Get();
        }

        private IInstrumentParameter<bool> UseRealEdgeInput
        {
            get
            {
                return new ScpiParameter<bool>(this, ":ACQ:REDG");
            }
        }

        #endregion

        #region Acquire

        /// <summary>
        /// Does nothing offline. The value is formatted with ToScpiString before sending.
        /// </summary>
        [InstrumentOption("Enhanced Bandwidth or Noise Reduction options")]
        public void SetBandwidth(double bandwidth)
        {
            if (!Connected)
            {
                return;
            }
            SendCommand(":ACQuire:BANDwidth " + bandwidth.ToScpiString());
        }

        public double GetCurrentBandwidth()
        {
            double bandwidth = 32e9;
            if (Connected)//bandwidth set to max of 32GHz when in offline mode
            {
                bandwidth = QueryDouble("Get current bandwidth", ":ACQuire:BANDwidth?");
            }
            return bandwidth;
        }

        /// <summary>
        /// Firmware 5.20 or later reads the dedicated :ACQ:BAND:FRAM query. Older firmware falls
        /// back to parsing the bandwidth test-limits reply. Reading Version throws if the revision
        /// text cannot be parsed.
        /// </summary>
        public double GetMaxInstrumentBandwidth()
        {
            if (Version >= MinVersionForMaxInstrumentBandwidth)
                return MaxInstrumentBandwidth.Get();
            else
                return GetMaxBandwidth();
        }

        private Version MinVersionForMaxInstrumentBandwidth => new Version(5, 20);

        private IInstrumentParameter<double> MaxInstrumentBandwidth => new ScpiParameter<double>(this, ":ACQ:BAND:FRAM");

        /// <summary>
        /// With the offline reply "1,&lt;numeric&gt;1.00E+09:110E+9", GetMinMaxString yields
        /// "1.00E+09:110E+9". The part after ':' is "110E+9", which parses to 110e9. Invariant
        /// culture keeps '.' as the decimal separator on any locale.
        /// </summary>
        public double GetMaxBandwidth()
        {
            return Double.Parse(GetMinMaxBandwidth().Split(':')[1].Trim('\n'), CultureInfo.InvariantCulture);
        }

        string GetMinMaxBandwidth()
        {
            return GetMinMaxString(":ACQ:BAND:TESTLIMITS", "1,<numeric>1.00E+09:110E+9");
        }

        /// <summary>
        /// Expects a reply shaped like "n,&lt;type&gt;min:max" and returns the text after '&gt;'. A
        /// reply missing ',' or '&gt;' makes the [1] index throw IndexOutOfRangeException.
        /// offlineValue is passed to ScpiQuery.Create together with the command.
        /// </summary>
        string GetMinMaxString(string command, string offlineValue = "")
        {
            return ScpiQuery.Create(this, command, offlineValue).Invoke().Split(',')[1].Split('>')[1];
        }

        /// <summary>
        /// Tries the entries in the given order. An entry is attempted only if its bandwidth and
        /// sample rate are within the queried maxima, and the first one that sets without an
        /// exception wins. Example, with limits of 110 GHz and 80 GSa/s: 120 GHz is skipped, 50 GHz
        /// at 100 GSa/s is skipped, and 50 GHz at 40 GSa/s is attempted. The sample count is not
        /// prechecked; SetSampling checks it by readback.
        /// </summary>
        public void SetAcquisition(params AcquisitionSettings[] preferredSettings)
        {
            if (!Connected)
                return;

            double maxBwSupported = GetMaxBandwidth();

            double maxSampleRateSupported = GetMaximumSampleRate();

            bool successfulSettings = false;
            for (int i = 0; i < preferredSettings.Length; i++)
            {
                if (preferredSettings[i].Bandwidth <= maxBwSupported && preferredSettings[i].SampleRate <= maxSampleRateSupported)
                {
                    try
                    {
                        Log.Internal(string.Format("Try to set Acqisition to BW / SNo / SR: {0} GHz / {1} MUI / {2}GSa/s", preferredSettings[i].Bandwidth / 1e9, preferredSettings[i].NumberOfSamples / 1e6, preferredSettings[i].SampleRate / 1e9));
                        // If SetBandwidth succeeds but SetSampling throws, the new bandwidth stays
                        // on the scope until a later entry overwrites it.
                        SetBandwidth(preferredSettings[i].Bandwidth);
                        SetSampling(preferredSettings[i].NumberOfSamples, preferredSettings[i].SampleRate);
                        successfulSettings = true;
                        Log.Internal("... done");
                    }
                    catch (Exception ex)
                    {
                        Log.Internal("... failed (" + ex.Message + ")");
                        continue; // try next entry
                    }
                    break;
                }
                else
                {
                    string logmsg = "Acqisition settings outside scope capabilities: ";
                    logmsg += string.Format("desired BW={0} GHz, detected BW={1} GHz; ", preferredSettings[i].Bandwidth / 1e9, maxBwSupported / 1e9);
                    logmsg += string.Format("desired SR={0} GSa/s, detected SR={1} GSa/s", preferredSettings[i].SampleRate / 1e9, maxSampleRateSupported / 1e9);
                    Log.Internal(logmsg);
                }
            }
            // Also reached when preferredSettings is empty, so calling with no entries while
            // connected always throws.
            if (!successfulSettings)
            {
                throw new NotSupportedException("SetPreferedScopeAcquireSettings failed! No combination of sampling rate, number of samples and bandwidth can be set with the current DSO.");
            }
        }

        /// <summary>
        /// Reads the live bandwidth, memory depth and sample rate into a new settings object.
        /// </summary>
        public AcquisitionSettings GetCurrentAcquisitionSettings()
        {
            return new AcquisitionSettings
            {
                Bandwidth = GetCurrentBandwidth(),
                NumberOfSamples = GetPoints(),
                SampleRate = GetSampleRate()
            };
        }

        private IInstrumentParameter<bool> UseUxrAdvancedPllMethod => new ScpiParameter<bool>(this, ":ANALyze:CLOCk:METHod:PLLadvanced");

        /// <summary>
        /// Advanced PLL is limited to UXR scopes with firmware 10.25 or later.
        /// </summary>
        private bool AdvancedPllModeSupported => IsUxr && Version >= new Version(10, 25);

        /// <summary>
        /// Does nothing on scopes where advanced PLL is not supported.
        /// </summary>
        public void EnableUxrAdvancedPllMethod(bool enable)
        {
            if (AdvancedPllModeSupported)
                UseUxrAdvancedPllMethod.Set(enable);
        }

        public bool IsUxrAdvancedPllMethodEnabled
        {
            get
            {
                // Short-circuits, so unsupported scopes report false without any query.
                return AdvancedPllModeSupported && UseUxrAdvancedPllMethod.Get();
            }
        }

        #endregion

        #region Display

        /// <summary>
        /// Each read returns a new action that sends :CDIS when invoked.
        /// </summary>
        public Action ClearDisplay
        {
            get
            {
                return ScpiCommand.Create(this, ":CDIS");
            }
        }

        #endregion

        #region Capture

        /// <summary>
        /// Reports true offline. A send failure is turned into false instead of an exception.
        /// </summary>
        public bool Run()
        {
            if (!Connected)
                return true;

            try
            {
                SendCommand(":RUN");
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Snaps the requested rate to the smallest available rate at or above it, or else to the
        /// largest rate below it. The point count is then scaled by the same ratio, so points
        /// divided by rate stays the same. Example: 1e6 points at 30 GSa/s on a non-UXR scope
        /// becomes 40 GSa/s and about 1.333e6 points, and SetSampling rounds that up to 1333334.
        /// </summary>
        public void SetSamplingAndCorrectForScope(double noOfPoints, double samplingRate)
        {
            if (!Connected) return;

            //check if sampling rate exists
            //Determine ScopeSeries
            List<double> availableSamplingRates = GetAvailableSamplingRates(DsoSeries);
            if (availableSamplingRates.IsNullOrEmpty())
                throw new Exception(string.Format("No available sampling rates defined for {0}", DsoSeries));
            double samplingRateFixed = samplingRate;
            double noOfPointsFixed = noOfPoints;
            if (availableSamplingRates.Where(sr => sr >= samplingRate).Count() > 0)
                samplingRateFixed = availableSamplingRates.Where(sr => sr >= samplingRate).Min();
            else
                samplingRateFixed = availableSamplingRates.Where(sr => sr <= samplingRate).Max();
            if (samplingRateFixed != samplingRate)
            {
                Log.DebugWarning(string.Format("Sampling rate {0} is not available with {1}. Changed it to sampling rate {2}.", new VFValue(samplingRate, UnitType.SamplesPerSecond).StringValue, DsoSeries, new VFValue(samplingRateFixed, UnitType.SamplesPerSecond).StringValue));
                noOfPointsFixed = noOfPoints * (samplingRateFixed / samplingRate);
                Log.DebugWarning("Changed number of sampling points from " + new VFValue(noOfPoints, UnitType.Samples).StringValue + " to " + new VFValue(noOfPointsFixed, UnitType.Samples).StringValue + " to keep sample interval constant.");
            }
            SetSampling(noOfPointsFixed, samplingRateFixed);
        }

        /// <summary>
        /// The min and max limits are queried inside the RemoveAll predicates, so they are read
        /// again for every list element. The lists are not sorted, so callers rely on Min and Max
        /// rather than on order.
        /// </summary>
        List<double> GetAvailableSamplingRates(SeriesE dsoSeries)
        {
            List<double> availableSamplingRates;
            if (IsUxr)
                availableSamplingRates = GetUxrAvailableSamplingRates();
            else
                availableSamplingRates = GetNonUxrSamplingRates();

            availableSamplingRates.RemoveAll(samplingRate => samplingRate < GetMinimumSampleRate());
            availableSamplingRates.RemoveAll(samplingRate => samplingRate > GetMaximumSampleRate());

            return availableSamplingRates;
        }

        /// <summary>
        /// Ten steps, from 1 to 500, in each of four decades (×1, ×1e3, ×1e6, ×1e9): 40 rates from
        /// 1 Sa/s to 500 GSa/s.
        /// </summary>
        private List<double> GetUxrAvailableSamplingRates()
        {
            List<double> values = new List<double> { 1, 2, 4, 8, 16, 32, 64, 128, 256, 500 };
            List<double> sampleRates = new List<double>();
            sampleRates.AddRange(values);
            sampleRates.AddRange(values.Select(i => i * 1e3));
            sampleRates.AddRange(values.Select(i => i * 1e6));
            sampleRates.AddRange(values.Select(i => i * 1e9));
            return sampleRates;
        }

        /// <summary>
        /// Fifteen steps for each of the Sa/s, kSa/s and MSa/s ranges, then 125, 312.5 and 625
        /// MSa/s, then eleven GSa/s steps from 1 to 160 GSa/s. That makes 59 entries in all.
        /// </summary>
        private List<double> GetNonUxrSamplingRates()
        {
            List<double> values = new List<double> { 1, 2, 2.5, 4, 5, 10, 20, 25, 40, 50, 100, 200, 250, 400, 500 };
            List<double> secondValues = new List<double> { 1, 1.25, 2, 2.5, 4, 5, 10, 20, 40, 80, 160 };
            List<double> sampleRates = new List<double>();
            sampleRates.AddRange(values);
            sampleRates.AddRange(values.Select(i => i * 1e3));
            sampleRates.AddRange(values.Select(i => i * 1e6));
            sampleRates.Add(1.25E+08);
            sampleRates.Add(3.125E+08);
            sampleRates.Add(6.25E+08);
            sampleRates.AddRange(secondValues.Select(i => i * 1e9));
            return sampleRates;
        }

        /// <summary>
        /// Does nothing offline. The point count is rounded up to a whole number. Both values go in
        /// one command line, points first, and are then read back and compared with
        /// VFMath.AlmostEqual. The exception message says whether the depth, the rate or both
        /// failed to take effect.
        /// </summary>
        public void SetSampling(double noOfPoints, double sampleRate)
        {
            if (!Connected) return;

            noOfPoints = Math.Ceiling(noOfPoints);
            SendCommand(":ACQ:POIN " + noOfPoints.ToScpiString() + ";:ACQ:SRAT " + sampleRate.ToScpiString());
            double nopActual = GetPoints();
            double srActual = GetSampleRate();

            bool errorNumberOfPoints = false;
            if (!VFMath.AlmostEqual(noOfPoints, nopActual))
            {
                errorNumberOfPoints = true;
            }

            bool errorSampleRate = false;
            if (!VFMath.AlmostEqual(sampleRate, srActual))
            {
                errorSampleRate = true;
            }

            if (errorNumberOfPoints && errorSampleRate)
                throw new Exception("Setting the memory depth and the sample rate on the scope did not work. Tried to set memory depth: " + noOfPoints.ToString() + "; currently active: " + nopActual.ToString() + "; tried to set sample rate: " + sampleRate.ToString() + "; currently active: " + srActual.ToString());
            else if (errorNumberOfPoints)
                throw new Exception("Setting the memory depth on the scope did not work. Tried to set: " + noOfPoints.ToString() + "; currently active: " + nopActual.ToString());
            else if (errorSampleRate)
                throw new Exception("Setting the sample rate on the scope did not work. Tried to set: " + sampleRate.ToString() + "; currently active: " + srActual.ToString());
        }

        /// <summary>
        /// Switches both memory depth and sample rate to automatic. Unlike SetSampling, it has no
        /// connection check and no readback.
        /// </summary>
        public void SetAutoSampling()
        {
            SendCommand("ACQ:POIN:AUTO ON");
            SendCommand("ACQ:SRAT:AUTO ON");
        }

        public double GetSampleRate()
        {
            return QueryDouble("Get Sample Rate", ":ACQ:SRAT?");
        }

        /// <summary>
        /// Each call queries the full limits reply and keeps only the upper bound.
        /// </summary>
        public double GetMaximumSampleRate()
        {
            GetMinMaxSampleRate(out var _, out var maxSampleRate);
            return maxSampleRate;
        }

        public double GetMinimumSampleRate()
        {
            GetMinMaxSampleRate(out var minSampleRate, out _);
            return minSampleRate;
        }

        /// <summary>
        /// The reply is trimmed of newlines and split at ':'. With the offline default this gives a
        /// minimum of 10 Sa/s and a maximum of 80e9. Scopes outside the 90k family pass each bound
        /// through Fix80kScientificFormatString before parsing.
        /// </summary>
        private void GetMinMaxSampleRate(out double minValue, out double maxValue)
        {
            var limits = GetMinMaxString(":ACQ:SRAT:TESTLIMITS", "1,<numeric>1.0E+01:8.00E+10").Trim('\n').Split(':');
            string minStr, maxStr;

            if (Is90kScope)
            {
                minStr = limits[0];
                maxStr = limits[1];
            }
            else
            {
                minStr = Fix80kScientificFormatString(limits[0]);
                maxStr = Fix80kScientificFormatString(limits[1]);
            }

            minValue = double.Parse(minStr, CultureInfo.InvariantCulture);
            maxValue = double.Parse(maxStr, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inserts the missing 'e' into a number written as a mantissa directly followed by a
        /// signed exponent, so "4.0+10" becomes "4.0e+10". A string that already has 'E', such as
        /// "1.0E+01", has no digit directly before its sign, does not match, and is returned
        /// unchanged.
        /// </summary>
        private static string Fix80kScientificFormatString(string str)
        {
            var m = Regex.Match(str, @"([+-]?[0-9.]+)([+-][0-9.]+)");
            if (m.Success)
            {
                var num = m.Groups[1].Value;
                var exp = m.Groups[2].Value;
                return num + "e" + exp;
            }
            return str;
        }

        /// <summary>
        /// Counts of 1 or less turn averaging off. Otherwise the count is set before averaging is
        /// switched on, in one line, for example ":ACQuire:AVERage:COUNt 16;:ACQuire:AVERage ON".
        /// </summary>
        public void SetAveraging(int averageCount)
        {
            if (!Connected)
            {
                return;
            }
            if (averageCount > 1)
            {
                SendCommand(":ACQuire:AVERage:COUNt " + averageCount.ToString() + ";:ACQuire:AVERage ON");
            }
            else
            {
                SendCommand(":ACQuire:AVERage OFF");
            }
        }

        /// <summary>
        /// Returns 0 offline without querying.
        /// </summary>
        public int GetPoints()
        {
            if (!Connected)
                return 0;

            return QueryInt("No of Sample Points", ":ACQ:POIN?");
        }

        /// <summary>
        /// Sends the depth unchecked, with no rounding or readback, unlike SetSampling.
        /// </summary>
        public void SetPoints(int numberOfPoints)
        {
            if (!Connected)
            {
                return;
            }

            SendCommand(":ACQ:POIN " + numberOfPoints.ToString());
        }

        #endregion

        #region Acquisition Settings
        /// <summary>
        /// Reports true offline. When connected, any ratio other than none counts as interpolation
        /// on.
        /// </summary>
        public bool GetInterpolate()
        {
            if (!Connected)
                return true;

            if (GetInterpolateEnum() == InterpolationRatiosE.none)
                return false;

            return true;
        }

        public InterpolationRatiosE GetInterpolateEnum()
        {
            return Interpolate.Get();
        }

        /// <summary>
        /// true maps to the sinx_x ratio and false to none. Both are accepted by every firmware
        /// version in the overload below.
        /// </summary>
        public void SetInterpolate(bool interpolate)
        {
            if (!Connected)
                return;

            if (interpolate)
            {
                SetInterpolate(InterpolationRatiosE.sinx_x);
            }
            else
            {
                SetInterpolate(InterpolationRatiosE.none);
            }
        }

        /// <summary>
        /// Firmware below 3.10 accepts only sinx_x and none. Unlike the bool overload, this one has
        /// no connection check.
        /// </summary>
        public void SetInterpolate(InterpolationRatiosE interpolationRatios)
        {
            Version interpolationFWVersion = new Version(3, 10);
            if (Version < interpolationFWVersion)
            {
                if (interpolationRatios != InterpolationRatiosE.sinx_x && interpolationRatios != InterpolationRatiosE.none)
                    throw new NotSupportedException(string.Format("Sinx/x interpolation ratio {0} is only supported starting with DSO FW reb {1} but Version {2} is installed.", interpolationRatios, interpolationFWVersion, Version));
            }

            Interpolate.Set(interpolationRatios);
        }

        private IInstrumentParameter<InterpolationRatiosE> Interpolate => new ScpiParameter<InterpolationRatiosE>(this, ":ACQ:INT");
        #endregion

        /// <summary>
        /// Plain substring tests on the option string: any one of the four codes makes this true.
        /// </summary>
        public bool IsInfiniisimOptionInstalled()
        {
            if (Options.Contains("DEA") || Options.Contains("DEB") || Options.Contains("D9010DMBA") || Options.Contains("D9020ASIA"))
                return true;
            else
                return false;
        }
    }
}
