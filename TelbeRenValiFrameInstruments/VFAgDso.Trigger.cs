/*
 * Sets up and reads back an oscilloscope's trigger by sending text commands and parsing text
 * replies. Each Set method for a trigger kind (edge, glitch or one of the advanced kinds) first
 * calls SetTriggerMode, and the advanced ones then send an advanced submode before any settings.
 * Settings are then usually joined with ";:" into a single SendCommand message. Each Get method
 * fills its out struct with defaults, queries the settings one by one and maps each reply's
 * leading characters onto enum values. When a checked string reply comes back empty, the method
 * returns false at once and the fields not yet read keep their defaults. Two private helpers,
 * GetChannelByNumber and GetPatternLogicByFirstLetter, turn parsed replies into enum values.
 */
using System;
using System.Globalization;
using System.Text;
using TelbeRen.ValiFrame;


namespace TelbeRen.ValiFrame.Instruments
{
    public partial class VFAgDso : VFVisaInstrument, IVFRealTimeOscilloscope
    {
        #region Trigger Methods

        /// <summary>
        /// Set trigger level for specific signal
        /// </summary>
        /// <param name="source"></param>
        /// <param name="level"></param>
        public void SetTriggerLevel(ScopeSourceE source, double level)
        {
            // The level goes out with a decimal point whatever the culture: the comma separates
            // the source from the level in this command.
            SendCommand(":TRIGger:LEVel " + source.ToString() + ", " + level.ToScpiString());
        }

        /// <summary>
        /// Get trigger level for specific signal
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public double GetTriggerLevel(ScopeSourceE source)
        {
            // The query names the source the same way SetTriggerLevel does, so a level set for a
            // source is read back by passing that same source; the value is whatever QueryDouble
            // produces for the reply.
            return QueryDouble("Trigger Level", ":TRIGger:LEVel? " + source.ToString());
        }

        /// <summary>
        /// Set the low threshold value
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        public void SetLowThresHoldVoltage(int channel, double value)
        {
            // The channel and the value are joined by a comma with no space.
            SendCommand(":TRIGger:LTHReshold CHANnel" + channel.ToString() + "," + value.ToScpiString());
        }

        /// <summary>
        /// Get the low threshold value for specific channel
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public double GetLowThresHoldVoltage(int channel)
        {
            // The channel number goes into the query as given, with no range check here, matching
            // the CHANnel prefix the setter uses.
            return QueryDouble("LowThreshold Voltage", ":TRIGger:LTHReshold? CHANnel" + channel.ToString());
        }

        /// <summary>
        /// Set the trigger sweep mode
        /// </summary>
        /// <param name="triggerSweep"></param>
        public void SetTriggerSweep(DsoTriggerSweepE triggerSweep)
        {
            // The sweep mode is converted with ToScpiString rather than ToString, so the command
            // carries that conversion's text and not the C# member name such as dtsAUTO.
            SendCommand(":TRIGger:SWEep " + triggerSweep.ToScpiString());
        }

        /// <summary>
        /// Get the trigger sweep mode
        /// </summary>
        /// <returns></returns>
        public DsoTriggerSweepE GetTriggerSweep()
        {
            // A reply that matches none of the cases, including an empty one, leaves the AUTO
            // default in place. The trimmed reply must equal the short form exactly; the long form
            // will not match.
            DsoTriggerSweepE mode = DsoTriggerSweepE.dtsAUTO;
            string response = this.QueryString(":TRIGger:SWEep?");
            // Trim removes surrounding whitespace, including a trailing line end, so a reply such
            // as "SING" followed by a newline still matches the SING case.
            switch (response.Trim())
            {
                case "AUTO":
                    mode = DsoTriggerSweepE.dtsAUTO;
                    break;
                case "TRIG":
                    mode = DsoTriggerSweepE.dtsTRIG;
                    break;
                case "SING":
                    mode = DsoTriggerSweepE.dtsSING;
                    break;
            }

            return mode;
        }

        /// <summary>
        /// Set edge trigger mode up 
        /// </summary>
        /// <param name="triggerSetup"></param>
        public void SetTriggerEdgeMode(VFTriggerEdgeSetup triggerSetup)
        {
            // The edge mode is selected first, in its own call; source and slope follow in a
            // separate message.
            SetTriggerMode(DsoTriggerModeE.dtmEDGE);
            // Source and slope go out as one message, joined by ";:" so that each part restarts at
            // the command root. The source's name is sent as it is; the slope goes out as its
            // command keyword.
            SendCommand(":TRIGger:EDGE:SOURce " + triggerSetup.Source.ToString() + ";:TRIGger:EDGE:SLOPe " + triggerSetup.Slope.ToScpiString());
        }

        /// <summary>
        /// Get edge trigger mode settings
        /// </summary>
        /// <param name="triggerSetup"></param>
        /// <returns></returns>
        public bool GetTriggerEdgeMode(out VFTriggerEdgeSetup triggerSetup)
        {
            // The setup is a struct passed out, so every field has to be assigned before any
            // return. These defaults are written first so that an early false return is possible;
            // such a return hands back the defaults plus any fields already read.
            triggerSetup.Source = DsoTriggerSourceE.dtsCHAN1;
            triggerSetup.Slope = DsoTriggerSlopeE.dtlfPOS;
            string response;
            
            response = this.QueryString(":TRIGger:EDGE:SOURce?");
            // An empty source reply ends the method with false before the slope is queried, so
            // Slope stays at the positive default.
            if (response.Equals("")) return false;
            // The channel number is read from the last two characters of a CHAN reply.
            if (response.StartsWith("CHAN"))
            {
                // For example, a reply whose last two characters parse to 2 gives channel 2
                // through GetChannelByNumber.
                int channelNumber = int.Parse(response.Substring(response.Length - 2));
                triggerSetup.Source = GetChannelByNumber(channelNumber);
            }
            else if (response.StartsWith("AUX"))
            {
                triggerSetup.Source = DsoTriggerSourceE.dtsAUX;
            }
            else
            {
                // A reply that starts with neither CHAN nor AUX is reported as channel 1, the same
                // value as the default.
                triggerSetup.Source = DsoTriggerSourceE.dtsCHAN1;
            }

            response = this.QueryString(":TRIGger:EDGE:SLOPe?");
            if (response.Equals("")) return false;
            // Only a reply that begins with POS counts as positive; every other non-empty reply is
            // reported as negative.
            if (response.StartsWith("POS"))
            {
                triggerSetup.Slope = DsoTriggerSlopeE.dtlfPOS;
            }
            else
            {
                triggerSetup.Slope = DsoTriggerSlopeE.dtlfNEG;
            }
            return true;
        }

        /// <summary>
        /// Maps 1, 2 and 3 to their channels; every other number, including 0, negatives and values
        /// above 4, gives channel 4, and AUX is never returned.
        /// </summary>
        private DsoTriggerSourceE GetChannelByNumber(int number)
        {
            DsoTriggerSourceE channel;
            switch (number)
            {
                case 1:
                    channel = DsoTriggerSourceE.dtsCHAN1;
                    break;
                case 2:
                    channel = DsoTriggerSourceE.dtsCHAN2;
                    break;
                case 3:
                    channel = DsoTriggerSourceE.dtsCHAN3;
                    break;
                default:
                    channel = DsoTriggerSourceE.dtsCHAN4;
                    break;
            }
            return channel;
        }
        
        /// <summary>
        /// Set glitch trigger mode 
        /// </summary>
        /// <param name="glitchSetup"></param>
        public void SetTriggerGlitchMode(VFTriggerGlitchSetup glitchSetup)
        {
            // After the glitch mode is selected, source, polarity and width go out as one message;
            // polarity uses the same slope enum as the edge trigger.
            SetTriggerMode(DsoTriggerModeE.dtmGLITch);
            SendCommand(":TRIGger:GLITch:SOURce " + glitchSetup.Source.ToString() 
                + ";:TRIGger:GLITch:POLarity " + glitchSetup.Polarity.ToScpiString()
                + ";:TRIGger:GLITch:WIDTh " + glitchSetup.Width.ToScpiString());
        }

        /// <summary>
        /// Get  glitch  trigger settings
        /// </summary>
        /// <param name="glitchSetup"></param>
        public bool GetTriggerGlitchMode(out VFTriggerGlitchSetup glitchSetup)
        {
            // The 1.5e-9 width default is only handed back if the method returns false before the
            // width query at the end.
            glitchSetup.Source = DsoTriggerSourceE.dtsCHAN1;
            glitchSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            glitchSetup.Width = 1.5e-9;
            string response;

            response = this.QueryString(":TRIGger:GLITch:SOURce?");
            if (response.Equals("")) return false;
            if (response.StartsWith("CHAN"))
            {
                int channelNumber = int.Parse(response.Substring(response.Length - 2));
                glitchSetup.Source = GetChannelByNumber(channelNumber);
            }
            else if (response.StartsWith("AUX"))
            {
                glitchSetup.Source = DsoTriggerSourceE.dtsAUX;
            }
            else
            {
                glitchSetup.Source = DsoTriggerSourceE.dtsCHAN1;
            }

            response = this.QueryString(":TRIGger:GLITch:POLarity?");
            if (response.Equals("")) return false;
            if (response.StartsWith("POS"))
            {
                glitchSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            }
            else
            {
                glitchSetup.Polarity = DsoTriggerSlopeE.dtlfNEG;
            }
            // The width is read last and is not checked for an empty reply, so it holds whatever
            // QueryDouble returns.
            glitchSetup.Width = QueryDouble("Glitch Width", ":TRIGger:GLITch:WIDTh?");
            return true;
        }

        /// <summary>
        /// Set Advanced Communication Trigger settings
        /// </summary>
        /// <param name="commSetup"></param>
        public void SetTriggerAdvancedCommMode(VFTriggerAdvancedCommSetup commSetup)
        {
            // The order is: top-level advanced mode, then the COMM submode, then all six COMM
            // settings in a single message. The level part names the channel by ChannelNumber and
            // joins it to the level with a comma. The pattern string is inserted as it is, with no
            // quoting or conversion.
            SetTriggerMode(DsoTriggerModeE.dtmADVanced);
            SendCommand(":TRIGger:ADVanced:MODE COMM");
            SendCommand(":TRIGger:ADVanced:COMM:BWIDth " + commSetup.BitWidth.ToScpiString()
                + ";:TRIGger:ADVanced:COMM:ENCode " + commSetup.Encoding.ToScpiString()
                + ";:TRIGger:ADVanced:COMM:LEVel CHANnel" + commSetup.ChannelNumber.ToString() + "," + commSetup.Level.ToScpiString()
                + ";:TRIGger:ADVanced:COMM:PATTern " + commSetup.Pattern
                + ";:TRIGger:ADVanced:COMM:POLarity " + commSetup.Polarity.ToScpiString()
                + ";:TRIGger:ADVanced:COMM:SOURce " + commSetup.Source.ToString());
        }
        /// <summary>
        /// Get Advanced Communication Trigger settings
        /// </summary>
        /// <param name="commSetup"></param>
        public bool GetTriggerAdvancedCommMode(out VFTriggerAdvancedCommSetup commSetup, int channel)
        {
            // ChannelNumber is filled from the parameter, not from the instrument. The same
            // parameter picks which channel's level is queried at the end.
            commSetup.Source = DsoTriggerSourceE.dtsCHAN1;
            commSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            commSetup.Pattern = "";
            commSetup.Level = 0;
            commSetup.ChannelNumber = channel;
            commSetup.Encoding = DsoTriggerCommWaveFormEncodingE.dtcweENRZ;
            commSetup.BitWidth = 0;
            string response;
            // The bit width is queried before any emptiness check, so even if a later reply is
            // empty and false is returned, BitWidth holds the value read from the instrument.
            commSetup.BitWidth = this.QueryDouble("Comm bit Width",":TRIGger:ADVanced:COMM:BWIDth?");

            response = this.QueryString(":TRIGger:ADVanced:COMM:ENCode?");
            if (response.Equals("")) return false;
            // Only a reply that begins with RZ selects the return-to-zero encoding. A reply such
            // as "NRZ" does not start with RZ and falls to the non-return-to-zero value.
            if (response.StartsWith("RZ"))
            {
                commSetup.Encoding = DsoTriggerCommWaveFormEncodingE.dtcweERZ;
            }
            else
            {
                commSetup.Encoding = DsoTriggerCommWaveFormEncodingE.dtcweENRZ;
            }

            response = this.QueryString(":TRIGger:ADVanced:COMM:PATTern?");
            // The emptiness check comes before the Substring below, so the length passed to
            // Substring is never negative. A one-character reply leaves Pattern as an empty
            // string.
            if (response.Equals("")) return false;
            // Drops the last character of the reply.
            commSetup.Pattern = response.Substring(0, response.Length - 1);

            response = this.QueryString(":TRIGger:ADVanced:COMM:POLarity?");
            if (response.Equals("")) return false;
            if (response.StartsWith("POS"))
            {
                commSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            }
            else
            {
                commSetup.Polarity = DsoTriggerSlopeE.dtlfNEG;
            }

            response = this.QueryString(":TRIGger:ADVanced:COMM:SOURce?");
            if (response.Equals("")) return false;

            if (response.StartsWith("CHAN"))
            {
                int channelNumber = int.Parse(response.Substring(response.Length - 2));
                commSetup.Source = GetChannelByNumber(channelNumber);
            }
            else if (response.StartsWith("AUX"))
            {
                commSetup.Source = DsoTriggerSourceE.dtsAUX;
            }
            else
            {
                commSetup.Source = DsoTriggerSourceE.dtsCHAN1;
            }

            // The level is read last, for the channel passed in, without an emptiness check.
            commSetup.Level = this.QueryDouble("Comm voltage level", ":TRIGger:ADVanced:COMM:LEVel? CHANnel" + channel.ToString());

            return true;
        }

        /// <summary>
        /// Set Advanced Pattern Trigger settings
        /// </summary>
        /// <param name="patternSetup"></param>
        public void SetTriggerAdvancedPatternMode(VFTriggerAdvancedPatternSetup patternSetup)
        {
            SetTriggerMode(DsoTriggerModeE.dtmADVanced);
            SendCommand(":TRIGger:ADVanced:MODE PATTern");
            StringBuilder cmd = new StringBuilder();

            // The condition keyword is built once; each case below appends the parameters that
            // condition needs, separated by commas.
            string conditionCmd = ":TRIGger:ADVanced:PATTern:CONDition " + patternSetup.PatternCondition.ToScpiString();
            switch (patternSetup.PatternCondition)
            {
                // The enter and exit conditions take no time parameters, so only the keyword is
                // appended.
                case DsoTriggerPatternCondition.gtpcENTERs:
                    cmd.Append(conditionCmd);
                    break;
                case DsoTriggerPatternCondition.gtpcEXIT:
                    cmd.Append(conditionCmd);
                    break;
                case DsoTriggerPatternCondition.gtpcGT:
                    // GT adds a time and the GT mode, LT adds only a time, and Range adds GtTime
                    // then LtTime. For example, Range with GtTime 20e-9 and LtTime 50e-9 appends
                    // the condition keyword, then ",", the 20e-9 text, ",", the 50e-9 text.
                    cmd.Append(conditionCmd + "," + patternSetup.Time.ToScpiString() + "," + patternSetup.GtMode.ToScpiString());
                    break;
                case DsoTriggerPatternCondition.gtpcLT:
                    cmd.Append(conditionCmd + "," + patternSetup.Time.ToScpiString());
                    break;
                case DsoTriggerPatternCondition.gtpcRange:
                    cmd.Append(conditionCmd + "," + patternSetup.GtTime.ToScpiString() + "," + patternSetup.LtTime.ToScpiString());
                    break;
                default:
                    break;
            }
            // Logic and threshold are appended with ";:" so the whole pattern setup goes out in
            // one SendCommand. Each part names its own channel, and the two channels may differ.
            cmd.Append(";:TRIGger:ADVanced:PATTern:LOGic CHANnel" + patternSetup.ChannelPatternLogic.ToString() + "," + patternSetup.PatternLogic.ToScpiString());
            cmd.Append(";:TRIGger:ADVanced:PATTern:THReshold:LEVel CHANnel" + patternSetup.ChannelThreshold.ToString() + "," + patternSetup.ThresholdLevel.ToScpiString());
            SendCommand(cmd.ToString());
        }

        /// <summary>
        /// Get Advanced Pattern Trigger settings
        /// </summary>
        /// <param name="patternSetup"></param>
        /// <param name="channelLogic"></param>
        /// <param name="channelThreshold"></param>
        public bool GetTriggerAdvancedPatternMode(out VFTriggerAdvancedPatternSetup patternSetup, int channelLogic, int channelThreshold)
        {
            // The two channel numbers come from the parameters and choose which channels' logic
            // and threshold are queried; the other fields start at defaults that are only returned
            // on an early false.
            patternSetup.Time = 0;
            patternSetup.ThresholdLevel = 0;
            patternSetup.LtTime = 50e-9;
            patternSetup.GtTime = 20e-9;
            patternSetup.PatternLogic = DsoPatternE.dplDC;
            patternSetup.PatternCondition = DsoTriggerPatternCondition.gtpcENTERs;
            patternSetup.GtMode = DsoPatternGTModeE.gtmPATTernSTIMe;
            patternSetup.ChannelPatternLogic = channelLogic;
            patternSetup.ChannelThreshold = channelThreshold;

            string response;

            response = QueryString(":TRIGger:ADVanced:PATTern:CONDition?");
            if (response.Equals("")) return false;
            // The number of comma-separated fields chooses the condition family. One field means
            // enter or exit, two means LT or GT with one time, and more than two means GT with a
            // mode or a range.
            string[] strList = response.Split(',');
            if (strList.Length == 1)
            {
                // A single field that begins with EN gives the enter condition; any other single
                // field is reported as exit.
                if (strList[0].StartsWith("EN"))
                {
                    patternSetup.PatternCondition = DsoTriggerPatternCondition.gtpcENTERs;
                }
                else
                {
                    patternSetup.PatternCondition = DsoTriggerPatternCondition.gtpcEXIT;
                }
            }
            else if (strList.Length == 2)
            {
                // With two fields, a first field starting with L gives LT and anything else gives
                // GT; the second field is the time in both cases.
                if (strList[0].StartsWith("L"))
                {
                    patternSetup.PatternCondition = DsoTriggerPatternCondition.gtpcLT;
                }
                else
                {
                    patternSetup.PatternCondition = DsoTriggerPatternCondition.gtpcGT;
                }
                // InvariantCulture parses the number with a decimal point whatever the thread's
                // culture, so a field such as "5E-09" gives 5e-9.
                patternSetup.Time = double.Parse(strList[1], CultureInfo.InvariantCulture);
            }
            else if (strList[0].StartsWith("G"))
            {
                // With three or more fields and a first field starting with G, the condition is GT
                // with a time and a GT mode; any fields after the third are ignored.
                patternSetup.PatternCondition = DsoTriggerPatternCondition.gtpcGT;
                patternSetup.Time = double.Parse(strList[1], CultureInfo.InvariantCulture);
                // A third field that begins with P gives the pattern-time GT mode; anything else
                // gives the TRUE mode.
                if (strList[2].StartsWith("P"))
                {
                    patternSetup.GtMode = DsoPatternGTModeE.gtmPATTernSTIMe;
                }
                else
                {
                    patternSetup.GtMode = DsoPatternGTModeE.gtmTRUE;
                }
            }
            else
            {
                // Any other reply with three or more fields is treated as a range. Field 1 is
                // GtTime and field 2 is LtTime, the same order SetTriggerAdvancedPatternMode sends
                // them in; for example, fields "RANG", "2E-08", "5E-08" give GtTime 20e-9 and
                // LtTime 50e-9.
                patternSetup.PatternCondition = DsoTriggerPatternCondition.gtpcRange;
                patternSetup.GtTime = double.Parse(strList[1], CultureInfo.InvariantCulture);
                patternSetup.LtTime = double.Parse(strList[2], CultureInfo.InvariantCulture);
            }
            response = QueryString(":TRIGger:ADVanced:PATTern:LOGic? CHANnel" + patternSetup.ChannelPatternLogic.ToString());
            if (response.Equals("")) return false;
            // Only the first character of the logic reply is used; indexing it is valid because
            // the reply was checked for emptiness just above.
            patternSetup.PatternLogic = GetPatternLogicByFirstLetter(response[0]);
            patternSetup.ThresholdLevel = QueryDouble("Pattern threshold level", ":TRIGger:ADVanced:PATTern:THReshold:LEVel? CHANnel" + patternSetup.ChannelThreshold.ToString());
            return true;
        }

        /// <summary>
        /// The match is case-sensitive: 'H', 'L', 'D' and 'R' map to their values, and every other
        /// character, lower-case letters included, gives the falling value.
        /// </summary>
        private DsoPatternE GetPatternLogicByFirstLetter(char firstLetter)
        {
            DsoPatternE patternLogic;
            switch (firstLetter)
            {
                case 'H':
                    patternLogic = DsoPatternE.dplHIGH;
                    break;
                case 'L':
                    patternLogic = DsoPatternE.dplLOW;
                    break;
                case 'D':
                    patternLogic = DsoPatternE.dplDC;
                    break;
                case 'R':
                    patternLogic = DsoPatternE.dplRISing;
                    break;
                default:
                    patternLogic = DsoPatternE.dplFALLng;
                    break;
            }
            return patternLogic;
        }

        /// <summary>
        /// Set Advanced State Trigger settings
        /// </summary>
        /// <param name="stateSetup"></param>
        public void SetTriggerAdvancedStateMode(VFTriggerAdvancedStateSetup stateSetup)
        {
            // As with the other advanced kinds, the advanced mode and then the STATe submode are
            // selected before the state settings are sent.
            SetTriggerMode(DsoTriggerModeE.dtmADVanced);
            SendCommand(":TRIGger:ADVanced:MODE STATe");
            string clockCmd = "";
            // When DontCare is set, the clock goes out as DONTcare and ClockSource is not sent at
            // all.
            if(stateSetup.DontCare)
            {
                clockCmd = ":TRIGger:ADVanced:STATe:CLOCk DONTcare";
            }  
            else
            {
                clockCmd = ":TRIGger:ADVanced:STATe:CLOCk " + stateSetup.ClockSource.ToString();
            }
            // The clock, logic, logic type, slope and threshold parts go out as one message. Logic
            // and threshold each name their own channel from the setup.
            SendCommand(clockCmd 
                + ";:TRIGger:ADVanced:STATe:LOGic CHANnel" + stateSetup.ChannelPatternLogic.ToString() + "," + stateSetup.PatternLogic.ToScpiString()
                + ";:TRIGger:ADVanced:STATe:LTYPe " + stateSetup.LogicType.ToScpiString()
                + ";:TRIGger:ADVanced:STATe:SLOPe " + stateSetup.Slope.ToScpiString()
                + ";:TRIGger:ADVanced:STATe:THReshold:LEVel CHANnel" + stateSetup.ChannelThreshold.ToString() + "," + stateSetup.ThresholdLevel.ToScpiString());
        }

        /// <summary>
        /// Get Advanced State Trigger settings
        /// </summary>
        /// <param name="stateSetup"></param>
        /// <param name="channelLogic"></param>
        /// <param name="channelThreshold"></param>
        public bool GetTriggerAdvancedStateMode(out VFTriggerAdvancedStateSetup stateSetup, int channelLogic, int channelThreshold)
        {
            // Both channel numbers are taken from the parameters, and those channels are the ones
            // whose logic and threshold are queried below.
            stateSetup.ThresholdLevel = 0;
            stateSetup.DontCare = false;
            stateSetup.ClockSource = DsoTriggerSourceE.dtsCHAN1;
            stateSetup.ChannelThreshold = channelThreshold;
            stateSetup.ChannelPatternLogic = channelLogic;
            stateSetup.LogicType = DsoTriggerStateLTypeE.dtslAND;
            stateSetup.PatternLogic = DsoPatternE.dplDC;
            stateSetup.Slope = DsoTriggerSlopeE.dtlfPOS;
            string response;
            
            response = QueryString(":TRIGger:ADVanced:STATe:CLOCk?");
            if (response.Equals("")) return false;
            // A CHAN reply sets ClockSource, and a DONT reply sets DontCare while ClockSource
            // stays channel 1. Any other reply leaves both defaults, channel 1 and not don't-care.
            if (response.StartsWith("CHAN"))
            {
                int channelNumber = int.Parse(response.Substring(response.Length - 2));
                stateSetup.ClockSource = GetChannelByNumber(channelNumber);
            }
            else if (response.StartsWith("DONT"))
            {
                stateSetup.DontCare = true;
            }
            response = QueryString(":TRIGger:ADVanced:STATe:LOGic? CHANnel" + stateSetup.ChannelPatternLogic.ToString());
            if (response.Equals("")) return false;
            stateSetup.PatternLogic = GetPatternLogicByFirstLetter(response[0]);
            response = QueryString(":TRIGger:ADVanced:STATe:LTYPe?");
            if (response.Equals("")) return false;
            // A reply that begins with A gives AND; every other non-empty reply gives OR.
            if (response.StartsWith("A"))
            {
                stateSetup.LogicType = DsoTriggerStateLTypeE.dtslAND;
            }
            else
            {
                stateSetup.LogicType = DsoTriggerStateLTypeE.dtslOR;
            }
            response = QueryString(":TRIGger:ADVanced:STATe:SLOPe?");
            if (response.Equals("")) return false;
            if (response.StartsWith("POS"))
            {
                stateSetup.Slope = DsoTriggerSlopeE.dtlfPOS;
            }
            else
            {
                stateSetup.Slope = DsoTriggerSlopeE.dtlfNEG;
            }
            // The threshold is read last, for the channel passed in, without an emptiness check.
            stateSetup.ThresholdLevel = QueryDouble("Trigger State Threshold", ":TRIGger:ADVanced:STATe:THReshold:LEVel? CHANnel" + stateSetup.ChannelThreshold.ToString());
            return true;
        }

        /// <summary>
        /// Set Advanced Delay Trigger settings
        /// </summary>
        /// <param name="delaySetup"></param>
        /// <param name="delayByTime"></param>
        public void SetTriggerAdvancedDelayMode(VFTriggerAdvancedDelaySetup delaySetup, bool delayByTime)
        {
            SetTriggerMode(DsoTriggerModeE.dtmADVanced);
            SendCommand(":TRIGger:ADVanced:MODE DELay");

            // delayByTime chooses between the time-delay (TDLY) and event-delay (EDLY) branches.
            // The time branch uses TimeDelay and ignores the event fields; the event branch uses
            // EventNoOfEdges, EventSource and EventSlope and ignores TimeDelay.
            if (delayByTime)
            {
                // The delay submode is sent on its own before the settings message that goes with
                // it.
                SendCommand(":TRIGger:ADVanced:DELay:MODE TDLY");
                SendCommand(":TRIGger:ADVanced:DELay:TDLY:ARM:SOURce " + delaySetup.ArmSource.ToString()
                    + ";:TRIGger:ADVanced:DELay:TDLY:ARM:SLOPe " + delaySetup.ArmSlope.ToScpiString()
                    + ";:TRIGger:ADVanced:DELay:TDLY:DELay " + delaySetup.TimeDelay.ToScpiString()
                    + ";:TRIGger:ADVanced:DELay:TDLY:TRIGger:SOURce " + delaySetup.TriggerSource.ToString()
                    + ";:TRIGger:ADVanced:DELay:TDLY:TRIGger:SLOPe " + delaySetup.TriggerSlope.ToScpiString());


            }
            else
            {
                SendCommand(":TRIGger:ADVanced:DELay:MODE EDLY");
                // The edge count goes out with ToString as a plain integer, while the slopes use
                // their ToScpiString form.
                SendCommand(":TRIGger:ADVanced:DELay:EDLY:ARM:SOURce " + delaySetup.ArmSource.ToString()
                    + ";:TRIGger:ADVanced:DELay:EDLY:ARM:SLOPe " + delaySetup.ArmSlope.ToScpiString()
                    + ";:TRIGger:ADVanced:DELay:EDLY:EVENt:DELay " + delaySetup.EventNoOfEdges.ToString()
                    + ";:TRIGger:ADVanced:DELay:EDLY:EVENt:SOURce " + delaySetup.EventSource.ToString()
                    + ";:TRIGger:ADVanced:DELay:EDLY:EVENt:SLOPe " + delaySetup.EventSlope.ToScpiString()
                    + ";:TRIGger:ADVanced:DELay:EDLY:TRIGger:SOURce " + delaySetup.TriggerSource.ToString()
                    + ";:TRIGger:ADVanced:DELay:EDLY:TRIGger:SLOPe " + delaySetup.TriggerSlope.ToScpiString());
            }
        }

        /// <summary>
        /// Get Advanced Delay Trigger settings
        /// </summary>
        /// <param name="delaySetup"></param>
        /// <param name="delayByTime"></param>
        public bool GetTriggerAdvancedDelayMode(out VFTriggerAdvancedDelaySetup delaySetup, out bool delayByTime)
        {

            // The mode reply is not checked for emptiness. Any reply that does not begin with T,
            // an empty one included, is treated as event delay.
            string response = QueryString(":TRIGger:ADVanced:DELay:MODE?");
            if (response.StartsWith("T"))
            {
                delayByTime = true;
            }
            else
            {
                delayByTime = false;
            }
            // Both out parameters must be assigned before any return, so delayByTime is settled
            // first and all setup fields get defaults here. Fields of the branch not taken keep
            // these defaults even when true is returned.
            delaySetup.TriggerSource = DsoTriggerSourceE.dtsCHAN1;
            delaySetup.TriggerSlope = DsoTriggerSlopeE.dtlfPOS;
            delaySetup.TimeDelay = 0;
            delaySetup.EventSource = DsoTriggerSourceE.dtsCHAN1;
            delaySetup.EventSlope = DsoTriggerSlopeE.dtlfPOS;
            delaySetup.EventNoOfEdges = 0;
            delaySetup.ArmSource = DsoTriggerSourceE.dtsCHAN1;
            delaySetup.ArmSlope = DsoTriggerSlopeE.dtlfPOS;

            if (delayByTime)
            {
                response = this.QueryString(":TRIGger:ADVanced:DELay:TDLY:ARM:SOURce?");
                if (response.Equals("")) return false;
                // Unlike the edge and glitch readers, there is no CHAN or AUX test here: every
                // reply's last two characters go through int.Parse and GetChannelByNumber, so
                // these sources are only ever reported as channels 1 to 4.
                int channelNumber = int.Parse(response.Substring(response.Length - 2));
                delaySetup.ArmSource = GetChannelByNumber(channelNumber);

                response = this.QueryString(":TRIGger:ADVanced:DELay:TDLY:ARM:SLOPe?");
                if (response.Equals("")) return false;
                if (response.StartsWith("P"))
                {
                    delaySetup.ArmSlope = DsoTriggerSlopeE.dtlfPOS;
                }
                else
                {
                    delaySetup.ArmSlope = DsoTriggerSlopeE.dtlfNEG;
                }

                // The time delay is read without an emptiness check and is the only numeric value
                // the time branch fills.
                delaySetup.TimeDelay = QueryDouble("Delay for Delay by Time Trigger", ":TRIGger:ADVanced:DELay:TDLY:DELay?");

                response = this.QueryString(":TRIGger:ADVanced:DELay:TDLY:TRIGger:SOURce?");
                if (response.Equals("")) return false;
                channelNumber = int.Parse(response.Substring(response.Length - 2));
                delaySetup.TriggerSource = GetChannelByNumber(channelNumber);

                response = this.QueryString(":TRIGger:ADVanced:DELay:TDLY:TRIGger:SLOPe?");
                if (response.Equals("")) return false;
                if (response.StartsWith("P"))
                {
                    delaySetup.TriggerSlope = DsoTriggerSlopeE.dtlfPOS;
                }
                else
                {
                    delaySetup.TriggerSlope = DsoTriggerSlopeE.dtlfNEG;
                }
            }
            else
            {
                response = this.QueryString(":TRIGger:ADVanced:DELay:EDLY:ARM:SOURce?");
                if (response.Equals("")) return false;
                int channelNumber = int.Parse(response.Substring(response.Length - 2));
                delaySetup.ArmSource = GetChannelByNumber(channelNumber);


                response = this.QueryString(":TRIGger:ADVanced:DELay:EDLY:ARM:SLOPe?");
                if (response.Equals("")) return false;
                if (response.StartsWith("P"))
                {
                    delaySetup.ArmSlope = DsoTriggerSlopeE.dtlfPOS;
                }
                else
                {
                    delaySetup.ArmSlope = DsoTriggerSlopeE.dtlfNEG;
                }


                // The edge count is read as an integer with QueryInt and is not checked for an
                // empty reply.
                delaySetup.EventNoOfEdges = QueryInt("Event Delay for Delay by Event Trigger", ":TRIGger:ADVanced:DELay:EDLY:EVENt:DELay?");

                response = this.QueryString(":TRIGger:ADVanced:DELay:EDLY:EVENt:SOURce?");
                if (response.Equals("")) return false;
                channelNumber = int.Parse(response.Substring(response.Length - 2));
                delaySetup.EventSource = GetChannelByNumber(channelNumber);

                response = this.QueryString(":TRIGger:ADVanced:DELay:EDLY:EVENt:SLOPe?");
                if (response.Equals("")) return false;
                if (response.StartsWith("P"))
                {
                    delaySetup.EventSlope = DsoTriggerSlopeE.dtlfPOS;
                }
                else
                {
                    delaySetup.EventSlope = DsoTriggerSlopeE.dtlfNEG;
                }
                response = this.QueryString(":TRIGger:ADVanced:DELay:EDLY:TRIGger:SOURce?");
                if (response.Equals("")) return false;
                channelNumber = int.Parse(response.Substring(response.Length - 2));
                delaySetup.TriggerSource = GetChannelByNumber(channelNumber);

                response = this.QueryString(":TRIGger:ADVanced:DELay:EDLY:TRIGger:SLOPe?");
                if (response.Equals("")) return false;
                if (response.StartsWith("P"))
                {
                    delaySetup.TriggerSlope = DsoTriggerSlopeE.dtlfPOS;
                }
                else
                {
                    delaySetup.TriggerSlope = DsoTriggerSlopeE.dtlfNEG;
                }
            }

            return true;

        }

        /// <summary>
        /// Set Advanced Standard TV Trigger settings
        /// </summary>
        /// <param name="stvSetup"></param>
        public void SetTriggerAdvancedStandardTVMode(VFTriggerAdvancedStandardTVSetup stvSetup)
        {
            SetTriggerMode(DsoTriggerModeE.dtmADVanced);
            SendCommand(":TRIGger:ADVanced:MODE TV");
            // Any mode other than 525 lines is sent as L625.
            if(stvSetup.Mode == DsoTriggerSTVModedE.dtstv525Lines)
            {
                SendCommand(":TRIGger:ADVanced:TV:MODE L525");
            }    
            else
            {
                SendCommand(":TRIGger:ADVanced:TV:MODE L625");
            }
            string fieldCmd;
            // Any field value other than Field1 is sent as field 2.
            if(stvSetup.Field == DsoTriggerSTVFieldE.dtstvField1)
            {
                fieldCmd = ":TRIGger:ADVanced:TV:STV:FIELd 1";
            }
            else
            {
                fieldCmd = ":TRIGger:ADVanced:TV:STV:FIELd 2";
            }
            
            // Field, line number, source and sync polarity go out as one message once the TV mode
            // has been chosen.
            SendCommand(fieldCmd 
                + ";:TRIGger:ADVanced:TV:STV:LINE " + stvSetup.LineNumber.ToString()
                + ";:TRIGger:ADVanced:TV:STV:SOURce " + stvSetup.Source.ToString()
                + ";:TRIGger:ADVanced:TV:STV:SPOLarity " + stvSetup.Polarity.ToScpiString());

        }

        /// <summary>
        /// Get Advanced Standard TV Trigger settings
        /// </summary>
        /// <param name="stvSetup"></param>
        public bool GetTriggerAdvancedStandardTVMode(out VFTriggerAdvancedStandardTVSetup stvSetup)
        {
            // The reply is compared with the L525 string that the Set method sends. Anything else,
            // including an empty reply, is reported as 625 lines.
            string response = QueryString(":TRIGger:ADVanced:TV:MODE?");

            if (response.StartsWith("L525"))
            {
                stvSetup.Mode = DsoTriggerSTVModedE.dtstv525Lines;
            }
            else
            {
                stvSetup.Mode = DsoTriggerSTVModedE.dtstv625Lines;
            }
            // Mode is set from the reply before these defaults, so it reflects the instrument even
            // when a later empty reply makes the method return false.
            stvSetup.Source = DsoTriggerSourceE.dtsCHAN1;
            stvSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            stvSetup.Field = DsoTriggerSTVFieldE.dtstvField1;
            stvSetup.LineNumber = 0;
            

            response = this.QueryString(":TRIGger:ADVanced:TV:STV:FIELd?");
            if (response.Equals("")) return false;
            // A reply that begins with "1" gives field 1; any other non-empty reply gives field 2.
            if (response.StartsWith("1"))
            {
                stvSetup.Field = DsoTriggerSTVFieldE.dtstvField1;
            }
            else 
            {
                stvSetup.Field = DsoTriggerSTVFieldE.dtstvField2;
            }

            // The line number is read with QueryInt and is not checked for an empty reply.
            stvSetup.LineNumber = this.QueryInt("Trigger TV standard line number", ":TRIGger:ADVanced:TV:STV:LINE?");

            response = this.QueryString(":TRIGger:ADVanced:TV:STV:SOURce?");
            if (response.Equals("")) return false;
            // The source reply is parsed by its last two characters alone, so only channels 1 to 4
            // can be reported.
            int channelNumber = int.Parse(response.Substring(response.Length - 2));
            stvSetup.Source = GetChannelByNumber(channelNumber);

            response = this.QueryString(":TRIGger:ADVanced:TV:STV:SPOLarity?");
            if (response.Equals("")) return false;
            if (response.StartsWith("P"))
            {
                stvSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            }
            else
            {
                stvSetup.Polarity = DsoTriggerSlopeE.dtlfNEG;
            }
            return true;
        }

        /// <summary>
        /// Set Advanced UserDefined Standard TV Trigger settings
        /// </summary>
        /// <param name="udtvSetup"></param>
        public void SetTriggerAdvancedUserDefinedTVMode(VFTriggerAdvancedUserDefinedTVSetup udtvSetup)
        {
            SetTriggerMode(DsoTriggerModeE.dtmADVanced);
            SendCommand(":TRIGger:ADVanced:MODE TV");
            // The TV mode is switched to UDTV before the user-defined settings, which then go out
            // as one message.
            SendCommand(":TRIGger:ADVanced:TV:MODE UDTV");
            SendCommand(":TRIGger:ADVanced:TV:UDTV:ENUMber " + udtvSetup.NumberOfEvents.ToString()
                + ";:TRIGger:ADVanced:TV:UDTV:PGTHan " + udtvSetup.MinPulseWidth.ToScpiString()
                + ";:TRIGger:ADVanced:TV:UDTV:POLarity " + udtvSetup.Polarity.ToScpiString()
                + ";:TRIGger:ADVanced:TV:UDTV:SOURce " + udtvSetup.Source.ToString());
        }

        /// <summary>
        /// Get Advanced UserDefined Standard TV Trigger settings
        /// </summary>
        /// <param name="udtvSetup"></param>
        public bool GetTriggerAdvancedUserDefinedTVMode(out VFTriggerAdvancedUserDefinedTVSetup udtvSetup)
        {
            udtvSetup.MinPulseWidth = 0;
            udtvSetup.NumberOfEvents = 0;
            udtvSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            udtvSetup.Source = DsoTriggerSourceE.dtsCHAN1;
            string response;

            // Event count and minimum pulse width are read before any emptiness check, so they
            // hold the instrument's values even if the method later returns false.
            udtvSetup.NumberOfEvents = this.QueryInt("TV User Trigger Event Number", ":TRIGger:ADVanced:TV:UDTV:ENUMber?");
            udtvSetup.MinPulseWidth = this.QueryDouble("Trigger TV User Min Pulse Width", ":TRIGger:ADVanced:TV:UDTV:PGTHan?");

            response = this.QueryString(":TRIGger:ADVanced:TV:UDTV:POLarity?");
            if (response.Equals("")) return false;
            if (response.StartsWith("P"))
            {
                udtvSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            }
            else
            {
                udtvSetup.Polarity = DsoTriggerSlopeE.dtlfNEG;
            }

            response = this.QueryString(":TRIGger:ADVanced:TV:UDTV:SOURce?");
            if (response.Equals("")) return false;
            // No CHAN or AUX test comes first; the last two characters always go through
            // GetChannelByNumber.
            int channelNumber = int.Parse(response.Substring(response.Length - 2));
            udtvSetup.Source = GetChannelByNumber(channelNumber);
            return true;
        }

        /// <summary>
        /// Set Advanced Violation PWidth Trigger settings
        /// </summary>
        /// <param name="pwSetup"></param>
        public void SetTriggerAdvancedViolationPWidthMode(VFTriggerAdvancedViolationPWidthSetup pwSetup)
        {
            SetTriggerMode(DsoTriggerModeE.dtmADVanced);
            SendCommand(":TRIGger:ADVanced:MODE VIOLation");
            SendCommand(":TRIGger:ADVanced:VIOLation:MODE PWIDth");
            // Direction, polarity, source and width go out as one message under the violation
            // pulse-width branch.
            SendCommand(":TRIGger:ADVanced:VIOLation:PWIDth:DIRection " + pwSetup.Direction.ToScpiString()
                + ";:TRIGger:ADVanced:VIOLation:PWIDth:POLarity " + pwSetup.Polarity.ToScpiString()
                + ";:TRIGger:ADVanced:VIOLation:PWIDth:SOURce " + pwSetup.Source.ToString()
                + ";:TRIGger:ADVanced:VIOLation:PWIDth:WIDTh " + pwSetup.Width.ToScpiString());

            // The trigger point belongs to the :TRIGger:PWIDth branch, outside the advanced tree,
            // and is sent as a separate message after the violation settings.
            SendCommand(":TRIGger:PWIDth:TPOint " + pwSetup.TriggerPoint.ToScpiString());
        }

        /// <summary>
        /// Get Advanced Violation PWidth Trigger settings
        /// </summary>
        /// <param name="pwSetup"></param>
        public bool GetTriggerAdvancedViolationPWidthMode(out VFTriggerAdvancedViolationPWidthSetup pwSetup)
        {
            // The width default of 1.5e-9 and the other defaults are only returned if a reply
            // comes back empty before they are read.
            pwSetup.Width = 1.5e-9;
            pwSetup.Source = DsoTriggerSourceE.dtsCHAN1;
            pwSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            pwSetup.Direction = DsoTriggerPWViolationDirE.dtpwlt;
            pwSetup.TriggerPoint = DsoTriggerPointE.t_pattern_end_point;

            string response;

            response = this.QueryString(":TRIGger:ADVanced:VIOLation:PWIDth:DIRection?");
            if (response.Equals("")) return false;
            // A reply that begins with G gives the greater-than direction; every other non-empty
            // reply gives less-than.
            if (response.StartsWith("G"))
            {
                pwSetup.Direction = DsoTriggerPWViolationDirE.dtpwgt;
            }
            else
            {
                pwSetup.Direction = DsoTriggerPWViolationDirE.dtpwlt;
            }

            response = this.QueryString(":TRIGger:ADVanced:VIOLation:PWIDth:POLarity?");
            if (response.Equals("")) return false;
            if (response.StartsWith("P"))
            {
                pwSetup.Polarity = DsoTriggerSlopeE.dtlfPOS;
            }
            else
            {
                pwSetup.Polarity = DsoTriggerSlopeE.dtlfNEG;
            }

            response = this.QueryString(":TRIGger:ADVanced:VIOLation:PWIDth:SOURce?");
            if (response.Equals("")) return false;
            // The source is parsed from the last two characters alone, so it is always reported as
            // one of channels 1 to 4.
            int channelNumber = int.Parse(response.Substring(response.Length - 2));
            pwSetup.Source = GetChannelByNumber(channelNumber);

            pwSetup.Width = QueryDouble("Trigger Violation PW width", ":TRIGger:ADVanced:VIOLation:PWIDth:WIDTh?");

            response = this.QueryString(":TRIGger:PWIDth:TPOint?");
            if (response.Equals("")) return false;
            // A reply that begins with E gives the end point; every other non-empty reply is
            // reported as the center point.
            if (response.StartsWith("E"))
            {
                pwSetup.TriggerPoint = DsoTriggerPointE.t_pattern_end_point;
            }
            else
            {
                pwSetup.TriggerPoint = DsoTriggerPointE.t_center;
            }
            return true;
        }

        #endregion
    }
}
