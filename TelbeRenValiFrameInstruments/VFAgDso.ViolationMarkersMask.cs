/*
 * Drives an oscilloscope with SCPI-style text commands for violation and sequence triggers, the
 * two markers and the mask test, as one part of a partial instrument class. Setters build command
 * strings, often several commands joined with semicolons into one SendCommand call. Getters send a
 * query and map the reply onto an enum or struct field by its first characters. Most marker and
 * mask methods check Connected first and, when it is false, return a fixed default without talking
 * to the instrument. The eye-folding position and scale methods pick fold-specific commands or the
 * general time base by firmware Version and Is90kScope, and the folding and mask-load paths also
 * lower the value from GetNumberOfGraticule by one.
 */
using System;
using System.Linq;
using System.Threading;

namespace TelbeRen.ValiFrame.Instruments {
    public partial class VFAgDso : VFVisaInstrument, IVFRealTimeOscilloscope, IVFHistogram, IVFMaskTest, IVFMarker,
        IVFMeasurement, IVFEzjitPlus, IVFPatternSearch, IVFEqualizer {
        /// <summary>
        /// Sets the advanced triggering mode
        /// </summary>
        public void SetTriggerAdvancedViolationSetupMode(VFTriggerAdvancedViolationSetupSetup setupModeSetup) {
            // The steps run from the general trigger mode, through the advanced mode and the
            // violation submode, down to the setup submode, each as its own command, before any
            // subsystem parameters are sent.
            SetTriggerMode(DsoTriggerModeE.Violation);
            SendCommand(":TRIGger:ADVanced:MODE VIOLation");
            SendCommand(":TRIGger:ADVanced:VIOLation:MODE SETup");
            // Mode is appended as its enum name text. The switch below then sends parameters only
            // for the subsystem node that matches that same value.
            SendCommand(":TRIGger:ADVanced:VIOLation:SETup:MODE " + setupModeSetup.Mode);
            // Each case sends one semicolon-chained command under the SETup, HOLD or SHOLd node. A
            // Mode outside these three cases sends nothing after the MODE command.
            switch (setupModeSetup.Mode) {
                case DsoTriggerSetupViolationModeE.Setup:
                    // Setup case: clock source, edge, clock level, data source, both data
                    // thresholds and SetupTime only. Level and threshold parts take the form
                    // CHANnel<n>,<value>; for example, ChannelHighThreshold 3 gives "HTHReshold
                    // CHANnel3," followed by HighThreshold passed through ToScpiString.
                    SendCommand(":TRIGger:ADVanced:VIOLation:SETup:SETup:CSOurce " + setupModeSetup.ClockSource +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SETup:CSOurce:EDGE " + setupModeSetup.ClockEdge +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SETup:CSOurce:LEVel CHANnel" +
                                setupModeSetup.ChannelClockSourceLevel +
                                "," + setupModeSetup.ClockSourceLevel.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SETup:DSOurce " + setupModeSetup.DataSource +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SETup:DSOurce:HTHReshold CHANnel" +
                                setupModeSetup.ChannelHighThreshold + "," +
                                setupModeSetup.HighThreshold.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SETup:DSOurce:LTHReshold CHANnel" +
                                setupModeSetup.ChannelLowThreshold + "," +
                                setupModeSetup.LowThreshold.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SETup:TIME " + setupModeSetup.SetupTime.ToScpiString());
                    break;
                case DsoTriggerSetupViolationModeE.Hold:
                    // Hold case mirrors the setup case under the HOLD node but carries HoldTime in
                    // place of SetupTime.
                    SendCommand(":TRIGger:ADVanced:VIOLation:SETup:HOLD:CSOurce " + setupModeSetup.ClockSource +
                                ";:TRIGger:ADVanced:VIOLation:SETup:HOLD:CSOurce:EDGE " + setupModeSetup.ClockEdge +
                                ";:TRIGger:ADVanced:VIOLation:SETup:HOLD:CSOurce:LEVel CHANnel" +
                                setupModeSetup.ChannelClockSourceLevel +
                                "," + setupModeSetup.ClockSourceLevel.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:HOLD:DSOurce " + setupModeSetup.DataSource +
                                ";:TRIGger:ADVanced:VIOLation:SETup:HOLD:DSOurce:HTHReshold CHANnel" +
                                setupModeSetup.ChannelHighThreshold + "," +
                                setupModeSetup.HighThreshold.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:HOLD:DSOurce:LTHReshold CHANnel" +
                                setupModeSetup.ChannelLowThreshold + "," +
                                setupModeSetup.LowThreshold.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:HOLD:TIME " + setupModeSetup.HoldTime.ToScpiString());
                    break;
                case DsoTriggerSetupViolationModeE.SetupHold:
                    // Setup-and-hold case is the only one that sends both times, as HoldTIMe and
                    // then SetupTIMe under SHOLd.
                    SendCommand(":TRIGger:ADVanced:VIOLation:SETup:SHOLd:CSOurce " + setupModeSetup.ClockSource +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SHOLd:CSOurce:EDGE " + setupModeSetup.ClockEdge +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SHOLd:CSOurce:LEVel CHANnel" +
                                setupModeSetup.ChannelClockSourceLevel +
                                "," + setupModeSetup.ClockSourceLevel.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SHOLd:DSOurce " + setupModeSetup.DataSource +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SHOLd:DSOurce:HTHReshold CHANnel" +
                                setupModeSetup.ChannelHighThreshold + "," +
                                setupModeSetup.HighThreshold.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SHOLd:DSOurce:LTHReshold CHANnel" +
                                setupModeSetup.ChannelLowThreshold + "," +
                                setupModeSetup.LowThreshold.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SHOLd:HoldTIMe " + setupModeSetup.HoldTime.ToScpiString() +
                                ";:TRIGger:ADVanced:VIOLation:SETup:SHOLd:SetupTIMe " + setupModeSetup.SetupTime.ToScpiString());
                    break;
            }
        }

        /// <summary>
        /// Gets the advanced violationtriggering mode
        /// </summary>
        public bool GetTriggerAdvancedViolationSetupMode(out VFTriggerAdvancedViolationSetupSetup setupModeSetup,
            int channelHighThreshold, int channelLowThreshold, int channelClock) {
            // The out struct is filled field by field before any query, so it is definitely
            // assigned on the early false returns. The caller's channel numbers are kept as given,
            // and the remaining values serve as defaults for anything not read back.
            setupModeSetup.ChannelClockSourceLevel = channelClock;
            setupModeSetup.ChannelHighThreshold = channelHighThreshold;
            setupModeSetup.ChannelLowThreshold = channelLowThreshold;
            setupModeSetup.ClockEdge = DsoTriggerViolationEdgeE.Rising;
            setupModeSetup.ClockSource = DsoTriggerSourceE.Channel2;
            setupModeSetup.ClockSourceLevel = 0.0;
            setupModeSetup.DataSource = DsoTriggerSourceE.Channel1;
            setupModeSetup.HighThreshold = 0.0;
            setupModeSetup.HoldTime = 1.5E-9;
            setupModeSetup.LowThreshold = -0.2;
            setupModeSetup.SetupTime = 1.5E-9;
            // The setup submode is read first because it decides which node, SETup, HOLD or SHOLd,
            // every later query in this method addresses.
            var result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:MODE?");
            // Only the leading letters are tested. A reply starting with H becomes Hold, one
            // starting with SH becomes SetupHold, and anything else, including an empty reply,
            // becomes Setup.
            if (result.StartsWith("H")) {
                setupModeSetup.Mode = DsoTriggerSetupViolationModeE.Hold;
            }
            else if (result.StartsWith("SH")) {
                setupModeSetup.Mode = DsoTriggerSetupViolationModeE.SetupHold;
            }
            else {
                setupModeSetup.Mode = DsoTriggerSetupViolationModeE.Setup;
            }
            // Each branch reads clock source, edge, clock level, data source, both thresholds and
            // its time or times under its own node. The level and threshold queries name the
            // caller's channel numbers, not the sources just read back.
            if (setupModeSetup.Mode == DsoTriggerSetupViolationModeE.Hold) {
                // Clock source
                result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:HOLD:CSOurce?");
                // An empty reply ends the method with false. The struct then holds the defaults
                // above plus whatever was already read.
                if (result.Equals(""))
                    return false;
                // The last two characters of the reply are parsed as the channel number and mapped
                // to a trigger source by GetChannelByNumber. int.Parse throws if those characters
                // are not a number.
                var channelNumber = int.Parse(result.Substring(result.Length - 2));
                setupModeSetup.ClockSource = GetChannelByNumber(channelNumber);
                // Clock Source Edge
                result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:HOLD:CSOurce:EDGE?");
                if (result.Equals(""))
                    return false;
                // Only the first letter is checked: R means Rising, and any other non-empty reply
                // is taken as Falling.
                if (result.StartsWith("R"))
                    setupModeSetup.ClockEdge = DsoTriggerViolationEdgeE.Rising;
                else
                    setupModeSetup.ClockEdge = DsoTriggerViolationEdgeE.Falling;
                // Clock source threshold
                setupModeSetup.ClockSourceLevel =
                    QueryDouble("Trigger violation Setup Clock Source level",
                        ":TRIGger:ADVanced:VIOLation:SETup:HOLD:CSOurce:LEVel? CHANnel" +
                        setupModeSetup.ChannelClockSourceLevel);
                // Data source
                result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:HOLD:DSOurce?");
                if (result.Equals(""))
                    return false;
                // The data source is decoded the same way as the clock source, from the reply's
                // last two characters.
                channelNumber = int.Parse(result.Substring(result.Length - 2));
                setupModeSetup.DataSource = GetChannelByNumber(channelNumber);
                // Data source high threshold
                setupModeSetup.HighThreshold = QueryDouble("Trigger Violation Setup data source high threshold",
                    ":TRIGger:ADVanced:VIOLation:SETup:HOLD:DSOurce:HTHReshold? CHANnel" +
                    setupModeSetup.ChannelHighThreshold);
                // Data source low threshold
                setupModeSetup.LowThreshold = QueryDouble("Trigger Violation Setup data source low threshold",
                    ":TRIGger:ADVanced:VIOLation:SETup:HOLD:DSOurce:LTHReshold? CHANnel" +
                    setupModeSetup.ChannelLowThreshold);
                // Hold time
                setupModeSetup.HoldTime = QueryDouble("Trigger Setup Violation Hold Time",
                    ":TRIGger:ADVanced:VIOLation:SETup:HOLD:TIME?");
            }
            else if (setupModeSetup.Mode == DsoTriggerSetupViolationModeE.Setup) {
                // Clock source
                result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:SETup:CSOurce?");
                // This branch does the same under the SETup node and ends with SetupTime, so
                // HoldTime keeps its 1.5E-9 default here.
                if (result.Equals(""))
                    return false;
                var channelNumber = int.Parse(result.Substring(result.Length - 2));
                setupModeSetup.ClockSource = GetChannelByNumber(channelNumber);
                // Clock Source Edge
                result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:SETup:CSOurce:EDGE?");
                if (result.Equals(""))
                    return false;
                if (result.StartsWith("R"))
                    setupModeSetup.ClockEdge = DsoTriggerViolationEdgeE.Rising;
                else
                    setupModeSetup.ClockEdge = DsoTriggerViolationEdgeE.Falling;
                // Clock source threshold
                setupModeSetup.ClockSourceLevel =
                    QueryDouble("Trigger violation Setup Clock Source level",
                        ":TRIGger:ADVanced:VIOLation:SETup:SETup:CSOurce:LEVel? CHANnel" +
                        setupModeSetup.ChannelClockSourceLevel);
                // Data source
                result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:SETup:DSOurce?");
                if (result.Equals(""))
                    return false;
                channelNumber = int.Parse(result.Substring(result.Length - 2));
                setupModeSetup.DataSource = GetChannelByNumber(channelNumber);
                // Data source high threshold
                setupModeSetup.HighThreshold = QueryDouble("Trigger Violation Setup data source high threshold",
                    ":TRIGger:ADVanced:VIOLation:SETup:SETup:DSOurce:HTHReshold? CHANnel" +
                    setupModeSetup.ChannelHighThreshold);
                // Data source low threshold
                setupModeSetup.LowThreshold = QueryDouble("Trigger Violation Setup data source low threshold",
                    ":TRIGger:ADVanced:VIOLation:SETup:SETup:DSOurce:LTHReshold? CHANnel" +
                    setupModeSetup.ChannelLowThreshold);
                // Setup time
                setupModeSetup.SetupTime = QueryDouble("Trigger Setup Violation Setup Time",
                    ":TRIGger:ADVanced:VIOLation:SETup:SETup:TIME?");
            }
            else if (setupModeSetup.Mode == DsoTriggerSetupViolationModeE.SetupHold) {
                // Clock source
                result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:SHOLd:CSOurce?");
                // This branch is the only one that reads both HoldTime and SetupTime from the
                // scope; in the other two, one of them stays at 1.5E-9.
                if (result.Equals(""))
                    return false;
                var channelNumber = int.Parse(result.Substring(result.Length - 2));
                setupModeSetup.ClockSource = GetChannelByNumber(channelNumber);
                // Clock Source Edge
                result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:SHOLd:CSOurce:EDGE?");
                if (result.Equals(""))
                    return false;
                if (result.StartsWith("R"))
                    setupModeSetup.ClockEdge = DsoTriggerViolationEdgeE.Rising;
                else
                    setupModeSetup.ClockEdge = DsoTriggerViolationEdgeE.Falling;
                // Clock source theshold
                setupModeSetup.ClockSourceLevel =
                    QueryDouble("Trigger violation Setup Clock Source level",
                        ":TRIGger:ADVanced:VIOLation:SETup:SHOLd:CSOurce:LEVel? CHANnel" +
                        setupModeSetup.ChannelClockSourceLevel);
                // Data source
                result = QueryString(":TRIGger:ADVanced:VIOLation:SETup:SHOLd:DSOurce?");
                if (result.Equals(""))
                    return false;
                channelNumber = int.Parse(result.Substring(result.Length - 2));
                setupModeSetup.DataSource = GetChannelByNumber(channelNumber);
                // Data source threshold high
                setupModeSetup.HighThreshold = QueryDouble("Trigger Violation Setup data source high threshold",
                    ":TRIGger:ADVanced:VIOLation:SETup:SHOLd:DSOurce:HTHReshold? CHANnel" +
                    setupModeSetup.ChannelHighThreshold);
                // Data source threshold low
                setupModeSetup.LowThreshold = QueryDouble("Trigger Violation Setup data source low threshold",
                    ":TRIGger:ADVanced:VIOLation:SETup:SHOLd:DSOurce:LTHReshold? CHANnel" +
                    setupModeSetup.ChannelLowThreshold);
                // Setup hold time
                setupModeSetup.HoldTime = QueryDouble("Trigger Setup Violation Hold Time",
                    ":TRIGger:ADVanced:VIOLation:SETup:SHOLD:HoldTIMe?");
                // Setup setup time
                setupModeSetup.SetupTime = QueryDouble("Trigger Setup Violation Setup Time",
                    ":TRIGger:ADVanced:VIOLation:SETup:SHOLd:SetupTIMe?");
            }
            else {
                return false;
            }
            // True is reached only after every query of the chosen branch has run without an empty
            // string reply.
            return true;
        }

        /// <summary>
        /// Sets the advanced triggering mode
        /// </summary>
        public void SetTriggerAdvancedViolationTransitionMode(
            VFTriggerAdvancedViolationTransitionSetup transitionSetup) {
            // As in the setup variant, the trigger mode, advanced mode and violation submode are
            // set in order before the transition parameters.
            SetTriggerMode(DsoTriggerModeE.Violation);
            SendCommand(":TRIGger:ADVanced:MODE VIOLation");
            SendCommand(":TRIGger:ADVanced:VIOLation:MODE TRANsition");
            var timeLimitCommand = "";
            // Exactly one time-limit command is built: LTHan when LessThan is true, GTHan
            // otherwise, both carrying Time.
            if (transitionSetup.LessThan)
                timeLimitCommand = ":TRIGger:ADVanced:VIOLation:TRANsition:LTHan " +
                       transitionSetup.Time.ToScpiString();
            else
                timeLimitCommand = ":TRIGger:ADVanced:VIOLation:TRANsition:GTHan " +
                       transitionSetup.Time.ToScpiString();
            // One chained command sends the high threshold, low threshold, time limit, source and
            // type. The literal ";" before timeLimitCommand is the only separator it needs,
            // because that string starts with a colon.
            SendCommand(":TRIGger:ADVanced:VIOLation:TRANsition:SOURce:HTHReshold CHANnel" +
                        transitionSetup.ChannelHighThreshold + "," +
                        transitionSetup.HighThreshold.ToScpiString() +
                        ";:TRIGger:ADVanced:VIOLation:TRANsition:SOURce:LTHReshold CHANnel" +
                        transitionSetup.ChannelLowThreshold + "," +
                        transitionSetup.LowThreshold.ToScpiString() + ";" +
                        timeLimitCommand +
                        ";:TRIGger:ADVanced:VIOLation:TRANsition:SOURce " +
                        transitionSetup.Source +
                        ";:TRIGger:ADVanced:VIOLation:TRANsition:TYPE " +
                        transitionSetup.Type);
        }

        /// <summary>
        /// Sets the sequence trigger mode
        /// </summary>
        public void SetTriggerSequenceABMode(VFTriggerSetup triggerA, VFTriggerSetup triggerB) {
            // Sequence mode is set before either term is configured.
            SetTriggerMode(DsoTriggerModeE.Sequence);
            // The term kind is chosen by the ending of the runtime type name. A setup whose type
            // name ends in neither string is skipped, with no command and no error.
            if (triggerA.GetType().ToString().EndsWith("VFTriggerEdgeSetupClass")) {
                SetTriggerSequenceTermEdge(triggerA);
            }
            else if (triggerA.GetType().ToString().EndsWith("VFTriggerGlitchSetupClass")) {
                SetTriggerSequenceTermGlitch(triggerA);
            }
            // Trigger B is handled the same way. The term each one writes is numbered from its own
            // trigger source, not from whether it was passed as A or B.
            if (triggerB.GetType().ToString().EndsWith("VFTriggerEdgeSetupClass")) {
                SetTriggerSequenceTermEdge(triggerB);
            }
            else if (triggerB.GetType().ToString().EndsWith("VFTriggerGlitchSetupClass")) {
                SetTriggerSequenceTermGlitch(triggerB);
            }
        }

        /// <summary>
        /// Sets an edge sequence trigger term
        /// </summary>
        public void SetTriggerSequenceTermEdge(VFTriggerSetup trigger) {
            // The trigger source text is used as the term, edge and channel number alike. For a
            // source that renders as 2, the commands become ":TRIGger:SEQuence:TERM2 EDGE2",
            // ":TRIGger:EDGE2:SOURce CHANnel2;:TRIGger:EDGE2:SLOPe …" and ":TRIGger:LEVel
            // CHANnel2, <level>".
            var channel = trigger.GetTriggerSource();
            SendCommand(":TRIGger:SEQuence:TERM" + channel + " EDGE" + channel);
            SendCommand(":TRIGger:EDGE" + channel + ":SOURce CHANnel" + channel +
                        ";:TRIGger:EDGE" + channel + ":SLOPe " + trigger.GetSlope().ToScpiString());
            SendCommand(":TRIGger:LEVel CHANnel" + channel + ", " +
                        trigger.GetTriggerLevel().ToScpiString());
        }

        /// <summary>
        /// Sets a glitch sequence trigger term
        /// </summary>
        public void SetTriggerSequenceTermGlitch(VFTriggerSetup trigger) {
            // Glitch terms use the same numbering as edge terms. Source, polarity, width and level
            // are each sent as a separate command, not chained.
            var channel = trigger.GetTriggerSource();
            SendCommand(":TRIGger:SEQuence:TERM" + channel + " GLITch" + channel);
            SendCommand(":TRIGger:GLITch" + channel + ":SOURce CHANnel" + channel);
            SendCommand(":TRIGger:GLITch" + channel + ":POLarity " + trigger.GetGlitchPolarity().ToScpiString());
            SendCommand(":TRIGger:GLITch" + channel + ":WIDTh " + trigger.GetGlitchWidth().ToScpiString());
            SendCommand(":TRIGger:LEVel CHANnel" + channel + ", " +
                        trigger.GetTriggerLevel().ToScpiString());
        }

        /// <summary>
        /// Gets the advanced violationtriggering mode
        /// </summary>
        public bool GetTriggerAdvancedViolationTransitionMode(out VFTriggerAdvancedViolationTransitionSetup
                transitionSetup, bool lessThan,
            int channelHighThreshold, int channelLowThreshold) {
            // Fields are filled first so the out struct is assigned on the false paths. LessThan
            // and the channel numbers come from the caller and are never read from the scope.
            transitionSetup.LessThan = lessThan;
            transitionSetup.ChannelLowThreshold = channelLowThreshold;
            transitionSetup.ChannelHighThreshold = channelHighThreshold;
            transitionSetup.Source = DsoTriggerSourceE.Channel1;
            transitionSetup.HighThreshold = 0.0;
            transitionSetup.LowThreshold = -0.2;
            transitionSetup.Type = DsoTriggerTransitionviolationTypeE.Rising;
            transitionSetup.Time = 1.5E-9;
            // The caller's lessThan decides whether LTHAN or GTHAN is queried, so the returned
            // Time is the limit for that direction only.
            if (transitionSetup.LessThan) {
                // Time
                transitionSetup.Time = QueryDouble("Trigger Transition Violation time",
                    ":TRIGger:ADVanced:VIOLation:TRANsition:LTHAN?");
            }
            else {
                // Time
                transitionSetup.Time = QueryDouble("Trigger Transition Violation time",
                    ":TRIGger:ADVanced:VIOLation:TRANsition:GTHAN?");
            }
            // An empty source reply returns false. The struct then holds the defaults plus the
            // Time already queried.
            var result = QueryString(":TRIGger:ADVanced:VIOLation:TRANsition:SOURce?");
            if (result.Equals(""))
                return false;
            // The source channel is taken from the reply's last two characters, as in the
            // setup-violation getter.
            var channelNumber = int.Parse(result.Substring(result.Length - 2));
            transitionSetup.Source = GetChannelByNumber(channelNumber);
            // Source threshold high
            transitionSetup.HighThreshold = QueryDouble("Trigger Violation Transition high threshold",
                ":TRIGger:ADVanced:VIOLation:TRANsition:SOURce:HTHReshold? CHANnel" +
                transitionSetup.ChannelHighThreshold);
            // Source threshold low
            transitionSetup.LowThreshold = QueryDouble("Trigger Violation Transition low threshold",
                ":TRIGger:ADVanced:VIOLation:TRANsition:SOURce:LTHReshold? CHANnel" +
                transitionSetup.ChannelLowThreshold);
            // Type
            result = QueryString(":TRIGger:ADVanced:VIOLation:TRANsition:TYPE?");
            if (result.Equals(""))
                return false;
            // R gives Rising; any other non-empty reply is taken as Falling.
            if (result.StartsWith("R"))
                transitionSetup.Type = DsoTriggerTransitionviolationTypeE.Rising;
            else
                transitionSetup.Type = DsoTriggerTransitionviolationTypeE.Falling;
            return true;
        }

        /// <summary>
        /// Gets the x-axis position of marker A
        /// </summary>
        public double GetMarkerAx() {
            // Marker A maps to the X1/Y1 commands and marker B to X2/Y2 throughout the marker
            // methods.
            return QueryDouble("Marker Ax", ":MARKer:X1Position?");
        }

        /// <summary>
        /// Sets the x-axis position of marker A
        /// </summary>
        public void SetMarkerAx(double markerAx) {
            SendCommand(":MARKer:X1Position " + markerAx.ToScpiString());
        }

        /// <summary>
        /// Gets the x-axis position of marker B
        /// </summary>
        public double GetMarkerBx() {
            // When not connected, marker B's position reads as 0 without a query.
            if (!Connected)
                return 0;
            return QueryDouble("Marker Bx", ":MARKer:X2Position?");
        }

        /// <summary>
        /// Sets the x-axis position of marker B
        /// </summary>
        public void SetMarkerBx(double markerBx) {
            // When not connected, nothing is sent.
            if (!Connected)
                return;
            SendCommand(":MARKer:X2Position " + markerBx.ToScpiString());
        }

        /// <summary>
        /// Sets the marker Mode
        /// </summary>
        public void SetMarkerMode(MarkerModeE markerMode) {
            if (!Connected)
                return;
            // The mode is sent as its enum name text.
            SendCommand(":MARKer:MODE " + markerMode);
        }

        /// <summary>
        /// Gets the marker Mode
        /// </summary>
        public bool GetMarkerMode(out MarkerModeE mode) {
            // Offline, the mode comes back as Off with false, so callers can tell it was not read.
            if (!Connected) {
                mode = MarkerModeE.Off;
                return false;
            }
            var result = QueryString(":MARKer:MODE?");
            // Replies are matched by prefix: O is Off, MA is Manual, W is Waveform, and anything
            // else, including an empty reply, is Track.
            if (result.StartsWith("O"))
                mode = MarkerModeE.Off;
            else if (result.StartsWith("MA"))
                mode = MarkerModeE.Manual;
            else if (result.StartsWith("W"))
                mode = MarkerModeE.Waveform;
            else
                mode = MarkerModeE.Track;
            return true;
        }

        /// <summary>
        /// Sets the marker A source
        /// </summary>
        public void SetMarkerASource(MarkerSourceE markerSource) {
            if (!Connected)
                return;
            // The source is sent as its enum name text, while GetMarkerASource decodes the reply
            // by prefix and trailing number.
            SendCommand(":MARKer:X1Y1source " + markerSource);
        }

        /// <summary>
        /// Gets the marker A source
        /// </summary>
        public bool GetMarkerASource(out MarkerSourceE source) {
            // Offline, the source defaults to Channel1 and the result is false.
            if (!Connected) {
                source = MarkerSourceE.Channel1;
                return false;
            }
            var result = QueryString(":MARKer:X1Y1source?");
            // The last two characters give the number, and the full reply gives the prefix; both
            // go to GetMarkerSourceByNumber.
            var channelNumber = int.Parse(result.Substring(result.Length - 2));
            source = GetMarkerSourceByNumber(result, channelNumber);
            return true;
        }

        /// <summary>
        /// Maps a reply prefix and number to a marker source. The CHAN prefix picks the channel
        /// sources, FUNC picks the function sources, and any other prefix picks the waveform
        /// memories. A reply starting with FUNC and number 2, for example, yields Function2.
        /// </summary>
        private MarkerSourceE GetMarkerSourceByNumber(string result, int number) {
            MarkerSourceE source;
            if (result.StartsWith("CHAN")) {
                switch (number) {
                    case 1:
                        source = MarkerSourceE.Channel1;
                        break;
                    case 2:
                        source = MarkerSourceE.Channel2;
                        break;
                    case 3:
                        source = MarkerSourceE.Channel3;
                        break;
                    // Any number other than 1 to 3, such as 0 or 8, maps to the fourth member of
                    // the group.
                    default:
                        source = MarkerSourceE.Channel4;
                        break;
                }
            }
            else if (result.StartsWith("FUNC")) {
                switch (number) {
                    case 1:
                        source = MarkerSourceE.Function1;
                        break;
                    case 2:
                        source = MarkerSourceE.Function2;
                        break;
                    case 3:
                        source = MarkerSourceE.Function3;
                        break;
                    default:
                        source = MarkerSourceE.Function4;
                        break;
                }
            }
            else {
                // Any reply not starting with CHAN or FUNC, including an empty one, is treated as
                // a waveform memory.
                switch (number) {
                    case 1:
                        source = MarkerSourceE.WMemory1;
                        break;
                    case 2:
                        source = MarkerSourceE.WMemory2;
                        break;
                    case 3:
                        source = MarkerSourceE.WMemory3;
                        break;
                    default:
                        source = MarkerSourceE.WMemory4;
                        break;
                }
            }
            return source;
        }

        /// <summary>
        /// Sets the marker B source
        /// </summary>
        public void SetMarkerBSource(MarkerSourceE markerSource) {
            if (!Connected)
                return;
            // Marker B's source uses the X2Y2 node, sent as the enum name text like marker A's.
            SendCommand(":MARKer:X2Y2source " + markerSource);
        }

        /// <summary>
        /// Gets the marker B source
        /// </summary>
        public bool GetMarkerBSource(out MarkerSourceE source) {
            if (!Connected) {
                source = MarkerSourceE.Channel1;
                return false;
            }
            var result = QueryString(":MARKer:X2Y2source?");
            // Marker B's reply is decoded exactly as marker A's, through the same helper.
            var channelNumber = int.Parse(result.Substring(result.Length - 2));
            source = GetMarkerSourceByNumber(result, channelNumber);
            return true;
        }

        /// <summary>
        /// Get the time delta between the two markers
        /// </summary>
        public double GetTimeDelta() {
            // The delta is read from the scope as one value, not computed from GetMarkerAx and
            // GetMarkerBx.
            if (!Connected)
                return 0;
            return QueryDouble("Markers Time Delta", ":MARKer:XDELta?");
        }

        /// <summary>
        /// Get the value delta between the two markers
        /// </summary>
        public double GetValueDelta() {
            // When not connected, the value delta reads as 0.
            if (!Connected)
                return 0;
            return QueryDouble("Markers Value Delta", ":MARKer:YDELta?");
        }

        /// <summary>
        /// Sets the value position of Marker A
        /// </summary>
        /// <param name="markerAy">yposition</param>
        public void SetMarkerAy(double markerAy) {
            // When not connected, marker A's vertical position is not sent.
            if (!Connected)
                return;
            SendCommand(":MARKer:Y1Position " + markerAy.ToScpiString());
        }

        /// <summary>
        /// Gets the value position of Marker A
        /// </summary>
        /// <returns>The y position</returns>
        public double GetMarkerAy() {
            // When not connected, marker A's vertical position reads as 0.
            if (!Connected)
                return 0;
            return QueryDouble("Marker A y position", ":MARKer:Y1Position?");
        }

        /// <summary>
        /// Sets the value position of Marker B
        /// </summary>
        /// <param name="markerBy">yposition</param>
        public void SetMarkerBy(double markerBy) {
            if (!Connected)
                return;
            SendCommand(":MARKer:Y2Position " + markerBy.ToScpiString());
        }

        /// <summary>
        /// Gets the value position of Marker B
        /// </summary>
        /// <returns>The y position</returns>
        public double GetMarkerBy() {
            if (!Connected)
                return 0;
            return QueryDouble("Marker B y position", ":MARKer:Y2Position?");
        }

        /// <summary>
        /// Triggers a alignment of the mask
        /// </summary>
        public void MaskAlign() {
            if (!Connected)
                return;
            // Alignment is only started here; nothing waits for it to finish.
            SendCommand(":MTES:ALIG");
        }

        /// <summary>
        /// Gets the timeout value for mask alignment
        /// </summary>
        public int GetMaskAlignTimeout() {
            if (!Connected)
                return 0;
            // The alignment timeout is read as an integer from the STIM node.
            return QueryInt("Mask Align Timeout", ":MTES:STIM?");
        }

        /// <summary>
        /// Sets the timeout value for mask alignment
        /// </summary>
        public void SetMaskAlignTimeout(int timeout) {
            if (!Connected)
                return;
            // The timeout is sent as a plain integer with no unit text.
            SendCommand(":MTES:STIM " + timeout);
        }

        /// <summary>
        /// Saves the contents of the mask file
        /// </summary>
        /// <param name="filename">name of file with full path</param>
        public void MaskSave(string filename) {
            if (!Connected)
                return;
            // A null name becomes an empty string, and each embedded double quote is doubled
            // inside the quoted argument; for example, a"b is sent as "a""b".
            SendCommand(":MTES:AMAS:SAVE \"" + (filename ?? "").Replace("\"", "\"\"") + "\"");
        }

        /// <summary>
        /// Loads a mask file into the scope
        /// </summary>
        public void MaskLoad(string filename) {
            if (!Connected)
                return;
            // The file name is placed between quotes exactly as passed in.
            SendCommand(":MTES:LOAD \"" + filename + "\"");
            // Only on major version 5 or higher of a 90k scope, the main display is turned off and
            // the graticule count lowered after the load.
            if (Version.Major >= 5 && Is90kScope) {
                SendCommand(":DISP:MAIN OFF");
                try {
                    // GetNumberOfGraticule returning 3 leads to SetNumberOfGraticule(2). A result
                    // of 1 gives 0, which is not sent. Any exception from either call is swallowed
                    // so the load itself still counts as done.
                    var graticules = GetNumberOfGraticule() - 1;
                    if (graticules > 0)
                        SetNumberOfGraticule(graticules);
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Gets the unit of the mask file
        /// </summary>
        /// <returns></returns>
        public MaskUnitE GetMaskUnit() {
            // When not connected, the unit reads as Current.
            if (!Connected)
                return MaskUnitE.Current;
            var result = QueryString(":MTES:AMAS:UNIT?");
            // A reply starting with CURR is Current; every other reply, including an empty one, is
            // Division.
            if (result.StartsWith("CURR"))
                return MaskUnitE.Current;
            return MaskUnitE.Division;
        }

        /// <summary>
        /// Sets the unit of the mask file
        /// </summary>
        public void SetMaskUnit(MaskUnitE unit) {
            if (!Connected)
                return;
            string unitKeyword;
            // Current is sent as CURR and every other enum value as DIV, matching the prefix
            // GetMaskUnit checks.
            if (unit == MaskUnitE.Current)
                unitKeyword = "CURR";
            else
                unitKeyword = "DIV";
            SendCommand(":MTES:AMAS:UNIT " + unitKeyword);
        }

        /// <summary>
        /// Sets the tolerance
        /// </summary>
        /// <param name="deltaX">X axis tolerance</param>
        /// <param name="deltaY">Y axis tolerance</param>
        public void SetMaskTolerance(double deltaX, double deltaY) {
            if (!Connected)
                return;
            // Both tolerances go in one chained command, X first and then Y.
            SendCommand(":MTES:AMAS:XDEL " + deltaX.ToScpiString() + ";:MTES:AMAS:YDEL " + deltaY.ToScpiString());
        }

        /// <summary>
        /// Sets the number of waveforms used to accumulate when using the mask averaging feature
        /// </summary>
        public void SetMaskAverage(bool enable, int count) {
            if (!Connected)
                return;
            // Enabling sends ON and the count in one command. Disabling sends only OFF, and count
            // is ignored.
            if (enable)
                SendCommand(":MTES:AVER ON;:MTES:AVER:COUN " + count);
            else
                SendCommand(":MTES:AVER OFF");
        }

        /// <summary>
        /// Gets the failures observed in the mask region
        /// </summary>
        public double GetMaskFailureCount(int region) {
            if (!Connected)
                return 0;
            double result = 0;
            // A positive region is queried by number, so region 3 sends ":MTES:COUN:FAIL? REG3".
            // Zero or a negative region falls back to REG1.
            if (region > 0)
                result = QueryDouble("Mask Failure Count",
                    ":MTES:COUN:FAIL? REG" + region.ToString());
            else
                result = QueryDouble("Mask Failure Count", ":MTES:COUN:FAIL? REG1");
            return result;
        }

        /// <summary>
        /// Gets the number of waveforms that failed the mask test
        /// </summary>
        /// <returns></returns>
        public int GetMaskFailureWaveformCount() {
            if (!Connected)
                return 0;
            // The reply is read as a double and cast to int, which drops any fractional part
            // toward zero.
            return (int) QueryDouble("Mask Failure Waveform Count", ":MTES:COUN:FWAV?");
        }

        /// <summary>
        /// Gets the number of waveforms tested against the mask
        /// </summary>
        public int GetMaskWaveformCount() {
            // When not connected, the count reads as 16, not 0.
            if (!Connected)
                return 16;
            var result = 0;
            // An ApplicationException from the first query leads to one retry after a 500 ms
            // pause. An exception from the retry, or of any other type, is not caught here.
            try {
                result = (int) QueryDouble("Mask Waveform Count", ":MTES:COUN:WAV?");
            }
            catch (ApplicationException) {
                Thread.Sleep(500);
                result = (int) QueryDouble("Mask Waveform Count", ":MTES:COUN:WAV?");
            }
            return result;
        }

        /// <summary>
        /// Deletes the current mask segments or the mask function
        /// </summary>
        public void MaskDelete() {
            if (!Connected)
                return;
            SendCommand(":MTES:DEL");
        }

        /// <summary>
        /// Gets whether the mask is enabled
        /// </summary>
        public bool GetMaskEnable() {
            // When not connected, the mask reads as enabled.
            if (!Connected)
                return true;
            return QueryBool("Mask Enable", ":MTES:ENAB?");
        }

        /// <summary>
        /// sets whether the mask is enabled
        /// </summary>
        public void SetMaskEnable(bool enable) {
            if (!Connected)
                return;
            if (enable)
                SendCommand(":MTES:ENAB ON");
            else
                SendCommand(":MTES:ENAB OFF");
        }

        /// <summary>
        /// Gets whether Eye Folding is enabled
        /// </summary>
        [InstrumentOptionAttribute(OptionName = "E2688A High-Speed Serial Data Analysis")]
        public bool GetMaskEyeFolding() {
            if (!Connected)
                return false;
            // The folding state is read back as a boolean from the FOLD node.
            return QueryBool("Mask Eye Folding", ":MTES:FOLD?");
        }

        /// <summary>
        /// Enables or disables eye folding. Can also define display settings
        /// </summary>
        [InstrumentOptionAttribute(OptionName = "E2688A High-Speed Serial Data Analysis")]
        public void SetMaskEyeFolding(bool enable, ScopeSourceE channel = ScopeSourceE.All) {
            if (!Connected)
                return;
            var argument = "";
            // A per-channel argument is used only when a specific channel is asked for and the
            // scope is a 90k at major version 5 or higher.
            if (channel != ScopeSourceE.All) {
                if (Version.Major >= 5 && Is90kScope) {
                    argument = " ," + channel;
                }
                else {
                    // On other versions, the warning is logged and the FOLD command below is still
                    // sent, without the channel argument.
                    Log.Warning("Can't enable Eye Folding for selected channels in this Infiniium version");
                }
            }
            // The argument, when present, starts with " ," and is appended after ON or OFF.
            if (enable)
                SendCommand(":MTES:FOLD ON" + argument);
            else
                SendCommand(":MTES:FOLD OFF" + argument);

            // On a 90k scope at major version 5 or higher, the main display is switched opposite
            // to folding. The graticule count is then lowered by one, as in MaskLoad, with any
            // exception swallowed.
            if (Version.Major >= 5 && Is90kScope) {
                if (enable)
                    SendCommand(":DISP:MAIN OFF");
                else
                    SendCommand(":DISP:MAIN ON");
                try {
                    var graticules = GetNumberOfGraticule() - 1;
                    if (graticules > 0)
                        SetNumberOfGraticule(graticules);
                }
                catch {
                }
            }
        }

        /// <summary>
        /// Gets the mask eye diagram horizontal position in seconds
        /// </summary>
        public double GetMaskEyeHorizontalPosition() {
            if (!Connected)
                return 0;
            // System.Version compares components numerically, so 5.9 counts as older than 5.10 and
            // reads the time-base position, while 5.10 or later on a 90k scope reads the fold
            // position.
            if (Version >= new Version(5, 10) && Is90kScope) {
                return GetMaskEyeHorizontalPositionInternal();
            }
            // Older firmware, and any non-90k scope, use the general time-base position as the eye
            // position.
            return GetTimeBasePosition();
        }

        /// <summary>
        /// Internal function to libary the future version of this function
        /// </summary>
        private double GetMaskEyeHorizontalPositionInternal() {
            return QueryDouble("Eye Diagram Position", ":MTES:FOLD:TPOS?");
        }

        /// <summary>
        /// Gets the mask eye diagram horizontal scale in seconds
        /// </summary>
        public double GetMaskEyeHorizontalScale() {
            // When not connected, the eye scale reads as 0; otherwise the same version test as the
            // position getter picks the source.
            if (!Connected)
                return 0;
            if (Version >= new Version(5, 10) && Is90kScope) {
                return GetMaskEyeHorizontalScaleInternal();
            }
            return GetTimeBaseScale();
        }

        /// <summary>
        /// Internal function to libary the future version of this function
        /// </summary>
        private double GetMaskEyeHorizontalScaleInternal() {
            return QueryDouble("Eye Diagram Position", ":MTES:FOLD:TSC?");
        }

        /// <summary>
        /// Uses the same version and 90k test as the getter, so a value set here is read back from
        /// the same place.
        /// </summary>
        public void SetMaskEyeHorizontalPosition(double position) {
            if (Version >= new Version(5, 10) && Is90kScope) {
                SetMaskEyeHorizontalPositionInternal(position);
            }
            else {
                SetTimeBasePosition(position);
            }
        }

        /// <summary>
        /// Internal function to libary the future version of this function
        /// </summary>
        private void SetMaskEyeHorizontalPositionInternal(double position) {
            SendCommand(":MTES:FOLD:TPOS " + position.ToScpiString());
        }

        /// <summary>
        /// The count of waveforms folded into the real-time eye, read from the fold counter node.
        /// </summary>
        public int GetMaskEyeNumberOfWaveforms() {
            return QueryInt("Real Time Eye Waveforms", ":MTES:FOLD:COUN:WAV?");
        }

        /// <summary>
        /// The number of unit intervals in the real-time eye, read as a double.
        /// </summary>
        public double GetMaskEyeNumberOfUI() {
            return QueryDouble("Real Time Eye UI", ":MTES:FOLD:COUN:UI?");
        }

        /// <summary>
        /// Like the position setter: the fold scale on a 90k scope at version 5.10 or higher and
        /// the time base otherwise.
        /// </summary>
        public void SetMaskEyeHorizontalScale(double scale) {
            if (Version >= new Version(5, 10) && Is90kScope) {
                SetMaskEyeHorizontalScaleInternal(scale);
            }
            else {
                SetTimeBaseScale(scale);
            }
        }

        /// <summary>
        /// Internal function to libary the future version of this function
        /// </summary>
        /// <param name="scale"></param>
        private void SetMaskEyeHorizontalScaleInternal(double scale) {
            SendCommand(":MTES:FOLD:TSC " + scale.ToScpiString());
        }

        /// <summary>
        /// Gets the mask maximum amplitude
        /// </summary>
        public double GetMaskMaxAmplitude() {
            // When not connected, the maximum amplitude reads as 1.
            if (!Connected)
                return 1;
            return QueryDouble("Mask Max Amplitude", ":MTES:HAMP?");
        }

        /// <summary>
        /// Sets the mask maximum amplitude
        /// </summary>
        public void SetMaskMaxAmplitude(double maxAmplitude) {
            if (!Connected)
                return;
            SendCommand(":MTES:HAMP " + maxAmplitude.ToScpiString());
        }

        /// <summary>
        /// Gets the mask minimum amplitude
        /// </summary>
        public double GetMaskMinAmplitude() {
            // When not connected, the minimum amplitude reads as 0.
            if (!Connected)
                return 0;
            return QueryDouble("Mask Min Amplitude", ":MTES:LAMP?");
        }

        /// <summary>
        /// Sets the mask minimum amplitude
        /// </summary>
        public void SetMaskMinAmplitude(double minAmplitude) {
            if (!Connected)
                return;
            SendCommand(":MTES:LAMP " + minAmplitude.ToScpiString());
        }

        /// <summary>
        /// Gets the invert mask property
        /// </summary>
        public bool GetMaskInvert() {
            if (!Connected)
                return false;
            // When not connected, the invert flag reads as false.
            return QueryBool("Mask Invert", ":MTES:INV?");
        }

        /// <summary>
        /// Sets the invert mask property
        /// </summary>
        public void SetMaskInvert(bool invert) {
            if (!Connected)
                return;
            // The boolean is sent as ON or OFF.
            if (invert)
                SendCommand(":MTES:INV ON");
            else
                SendCommand(":MTES:INV OFF");
        }

        /// <summary>
        /// Gets the number of mask regions
        /// </summary>
        public int GetMaskRegions() {
            // When not connected, the region count reads as 0.
            if (!Connected)
                return 0;
            return QueryInt("Mask Regions", ":MTES:NREG?");
        }
    }
}
