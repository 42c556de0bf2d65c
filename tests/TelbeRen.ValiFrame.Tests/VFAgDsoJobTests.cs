using System;
using System.Threading.Tasks;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using Xunit;

namespace TelbeRen.ValiFrame.Tests
{
    /// <summary>
    /// The driver's jobs, as the host runs them: created through VFInstanceCreator, connected to
    /// the stand-in, whose sample answers describe a Z-series scope.
    /// </summary>
    public class VFAgDsoJobTests
    {
        internal static VFAgDso Connect(StandIn standIn)
        {
            // Runs first, on the calling thread, so the culture it sets is in place before the
            // driver formats or parses a number. The command strings asserted in these tests use
            // '.' as the decimal separator.
            VFCulture.SetCultureInvariantOnCurrentThread();
            VFAgDso dso = (VFAgDso)new VFInstanceCreator().CreateInstance();
            dso.Connect(standIn.Address, TimeSpan.FromSeconds(5));
            return dso;
        }

        [Fact]
        public void ConnectIdentifiesSeriesFirmwareAndOptions()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                // These values come only from the replies in sample-answers.txt. HasRealEdge is
                // called without an argument, so it works from the model the driver read while
                // connecting.
                Assert.Equal(VFAgDso.SeriesE._Z_Series, dso.DsoSeries);
                Assert.Equal(new Version(6, 40, 1101), dso.Version);
                Assert.True(dso.HasRealEdge());
                Assert.True(dso.IsEqualizationOptionInstalled());
                Assert.True(dso.IsInfiniisimOptionInstalled());
            }
        }

        [Fact]
        public void ATwoChannelUxrPairsAdjacentChannels()
        {
            using (StandIn standIn = new StandIn("uxr-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                Assert.True(dso.IsUxrJunior);
                Assert.Equal(2, dso.NumberOfChannels);
                // The pairing command is asserted as sent during Connect itself, since no other
                // call comes before this check.
                Assert.Contains(":ACQuire:DIFFerential:PARTner ADJacent", standIn.Received);
                // Only two channels are reported, so asking for channel 3 throws
                // ApplicationException rather than returning a channel.
                Assert.Throws<ApplicationException>(() => dso.GetChannel(3));
            }
        }

        [Fact]
        public void StatusAndCalibrationRepliesAreParsed()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                // Every status query here is answered from the file. The checks confirm that the
                // replies parse to true, to ADONE, to calibration dates and to -2.
                Assert.True(dso.GetProcessingComplete());
                Assert.True(dso.GetAcquisitionComplete());
                Assert.True(dso.WaitOperationComplete());
                Assert.Equal(AcquisitionStateE.ADONE, dso.GetAcquisitionState());
                Assert.Equal(new DateTime(2023, 12, 13, 20, 9, 0), dso.GetUserCalibrationDate());
                Assert.Equal(new DateTime(2023, 1, 1, 10, 0, 0), dso.GetTimeScaleCalibrationDate());
                Assert.Equal(-2, dso.GetUserCalibrationTempDifference());
                // The aux output is set and then read back, so the test passes only if the query
                // reply parses to the same mode.
                dso.SetAuxOutput(AuxOutputModeE.AC, 0);
                Assert.Equal(AuxOutputModeE.AC, dso.GetAuxOutput());
            }
        }

        [Fact]
        public void ChannelsAndFunctionsSendToTheirOwnNodes()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                dso.GetChannel(2).SetScale(0.1);
                Assert.Equal(0.1, dso.GetChannel(2).GetScale());
                dso.GetFunction(ScopeSourceE.Function2).SetScale(0.05);
                // The expected range 0.4 is eight times the 0.05 scale passed in, so SetScale on a
                // function sends a range, not a scale.
                Assert.Contains(":FUNC2:RANG 0.4", standIn.Received);
                Assert.Equal(VFDsoProbeAmplifierE.NOPRobe, dso.GetChannel(1).GetProbeAmplifierType());
                ((VFAgDsoChannel)dso.GetChannel(1)).InfSimSetState(InfSimEmbeddingStateE.Port4_1);
                Assert.Contains(":CHAN1:ISIM:STATe PORT41", standIn.Received);
            }
        }

        [Fact]
        public void SamplingIsCorrectedToTheNextRateTheScopeHasAndAcquisitionFallsBack()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                dso.SetSamplingAndCorrectForScope(1e6, 3e9);
                // The requested 3e9 rate goes out as 4000000000. The expected point count equals
                // 1e6 × 4e9 / 3e9 = 1,333,333.3 rounded up to 1333334. Both settings are sent
                // together in one message, separated by ';'.
                Assert.Contains(":ACQ:POIN 1333334;:ACQ:SRAT 4000000000", standIn.Received);

                // Two candidate settings are passed in. The read-back shows the second one (25 GHz
                // bandwidth, 80 GSa/s) applied, not the first.
                dso.SetAcquisition(
                    new AcquisitionSettings { Bandwidth = 7e10, NumberOfSamples = 1000, SampleRate = 1e11 },
                    new AcquisitionSettings { Bandwidth = 2.5e10, NumberOfSamples = 2000, SampleRate = 8e10 });
                AcquisitionSettings applied = dso.GetCurrentAcquisitionSettings();
                Assert.Equal(2.5e10, applied.Bandwidth);
                Assert.Equal(8e10, applied.SampleRate);

                dso.SetInterpolate(false);
                Assert.False(dso.GetInterpolate());
            }
        }

        [Fact]
        public void TimebaseRepliesAreReadByTheirFirstLetters()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                dso.SetTimeBaseScale(2e-9);
                Assert.Equal(2e-9, dso.GetTimeBaseScale());
                dso.SetDelayReference(DelayReferenceE.Left);
                // The Get methods return a bool for success and the parsed value through an out
                // parameter. The test checks both.
                Assert.True(dso.GetDelayReference(out DelayReferenceE reference));
                Assert.Equal(DelayReferenceE.Left, reference);
                dso.SetView(TimeViewE.Window);
                Assert.True(dso.GetView(out TimeViewE view));
                Assert.Equal(TimeViewE.Window, view);
            }
        }

        [Fact]
        public void EdgeTriggerSweepAndLevelsReadBack()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                // DsoTriggerSourceE.dtsCHAN3 goes out as Channel3 and dtlfNEG as NEGative. Source
                // and slope are sent in one ';'-joined message.
                dso.SetTriggerEdgeMode(new VFTriggerEdgeSetup { Source = DsoTriggerSourceE.dtsCHAN3, Slope = DsoTriggerSlopeE.dtlfNEG });
                Assert.True(dso.GetTriggerEdgeMode(out VFTriggerEdgeSetup edge));
                Assert.Equal(DsoTriggerSourceE.dtsCHAN3, edge.Source);
                Assert.Equal(DsoTriggerSlopeE.dtlfNEG, edge.Slope);
                Assert.Contains(":TRIGger:EDGE:SOURce Channel3;:TRIGger:EDGE:SLOPe NEGative", standIn.Received);
                // Setting an edge trigger also leaves the trigger mode reported as Edge.
                Assert.Equal(DsoTriggerModeE.Edge, dso.GetTriggerMode());

                dso.SetTriggerSweep(DsoTriggerSweepE.dtsSING);
                Assert.Equal(DsoTriggerSweepE.dtsSING, dso.GetTriggerSweep());
                // Two levels are set, but only channel 1's is read back. Each source keeps its own
                // level.
                dso.SetTriggerLevel(ScopeSourceE.Channel1, 0.25);
                dso.SetTriggerLevel(ScopeSourceE.Channel2, -0.1);
                Assert.Equal(0.25, dso.GetTriggerLevel(ScopeSourceE.Channel1));
            }
        }

        [Fact]
        public void AdvancedPatternTriggerReadsBackAndAGlitchTermUsesItsOwnChannel()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                dso.SetTriggerAdvancedPatternMode(new VFTriggerAdvancedPatternSetup
                {
                    Time = 1e-8, ThresholdLevel = 0.2, PatternLogic = DsoPatternE.dplHIGH, PatternCondition = DsoTriggerPatternCondition.gtpcGT,
                    GtMode = DsoPatternGTModeE.gtmTRUE, ChannelPatternLogic = 1, ChannelThreshold = 1
                });
                // The two trailing arguments, 1 and 1, match the ChannelPatternLogic and
                // ChannelThreshold given to the setter, so the read-back queries the same channel
                // entries.
                Assert.True(dso.GetTriggerAdvancedPatternMode(out VFTriggerAdvancedPatternSetup pattern, 1, 1));
                Assert.Equal(DsoTriggerPatternCondition.gtpcGT, pattern.PatternCondition);
                Assert.Equal(DsoPatternGTModeE.gtmTRUE, pattern.GtMode);
                Assert.Equal(1e-8, pattern.Time);
                Assert.Equal(DsoPatternE.dplHIGH, pattern.PatternLogic);
                // Setting the pattern trigger also switches the trigger mode to ADVanced.
                Assert.Contains(":TRIGger:MODE ADVanced", standIn.Received);

                // The glitch term uses source Channel3, so its commands go to the GLITch3 node.
                // The edge term is numbered separately, as EDGE1.
                dso.SetTriggerSequenceABMode(
                    new VFTriggerEdgeSetupClass { Source = DsoTriggerSourceE.Channel1, Slope = DsoTriggerSlopeE.Positive, Level = 0.1 },
                    new VFTriggerGlitchSetupClass { Source = DsoTriggerSourceE.Channel3, Slope = DsoTriggerSlopeE.dtlfNEG, Level = 0.2, Width = 2e-9 });
                Assert.Contains(":TRIGger:SEQuence:TERM1 EDGE1", standIn.Received);
                // The 2e-9 width is sent in E notation, as 2E-09.
                Assert.Contains(":TRIGger:GLITch3:WIDTh 2E-09", standIn.Received);
            }
        }

        [Fact]
        public void TvModeDontCareAndAuxSourcesReadBack()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                dso.SetTriggerAdvancedStandardTVMode(new VFTriggerAdvancedStandardTVSetup { Mode = DsoTriggerSTVModedE.dtstv525Lines, Field = DsoTriggerSTVFieldE.dtstvField2, LineNumber = 17 });
                Assert.True(dso.GetTriggerAdvancedStandardTVMode(out VFTriggerAdvancedStandardTVSetup tv));
                Assert.Equal(DsoTriggerSTVModedE.dtstv525Lines, tv.Mode);
                dso.SetTriggerAdvancedStateMode(new VFTriggerAdvancedStateSetup { DontCare = true, ChannelPatternLogic = 2, ChannelThreshold = 2, PatternLogic = DsoPatternE.dplHIGH });
                Assert.True(dso.GetTriggerAdvancedStateMode(out VFTriggerAdvancedStateSetup state, 2, 2));
                Assert.True(state.DontCare);
                Assert.Equal(DsoTriggerSlopeE.Positive, state.Slope);
                // An AUX source must read back as dtsAUX for both edge and glitch triggers, and is
                // not confused with a channel number.
                dso.SetTriggerEdgeMode(new VFTriggerEdgeSetup { Source = DsoTriggerSourceE.dtsAUX, Slope = DsoTriggerSlopeE.Positive });
                Assert.True(dso.GetTriggerEdgeMode(out VFTriggerEdgeSetup edge));
                Assert.Equal(DsoTriggerSourceE.dtsAUX, edge.Source);
                dso.SetTriggerGlitchMode(new VFTriggerGlitchSetup { Source = DsoTriggerSourceE.dtsAUX, Polarity = DsoTriggerSlopeE.dtlfNEG, Width = 4e-10 });
                Assert.True(dso.GetTriggerGlitchMode(out VFTriggerGlitchSetup glitch));
                Assert.Equal(DsoTriggerSourceE.dtsAUX, glitch.Source);
            }
        }

        [Fact]
        public void DisplaySourceOnOlderFirmwareUsesTheSingleEqualizer()
        {
            using (StandIn standIn = new StandIn("old-firmware-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                // On old-firmware-answers.txt, showing the EQUALIZER source goes to the single
                // SPRocessing CTLequalizer node, not to a per-lane one.
                dso.DisplaySource(ScopeSourceE.Channel2, false);
                dso.DisplaySource(ScopeSourceE.EQUALIZER, true);
                Assert.Contains(":SPRocessing:CTLequalizer:DISPlay ON", standIn.Received);
                // DsoMathFunctionE.SUB goes out as SUBTract, with both sources joined by a comma
                // after the function node.
                dso.SetMathFunction(DsoMathFunctionE.SUB, DSOFunctionE.FUNC1, ScopeSourceE.Channel1, ScopeSourceE.Channel3);
                Assert.Contains(":FUNC1:SUBTract Channel1,Channel3", standIn.Received);
            }
        }

        [Fact]
        public void ResultStatisticsAreFoundByTheirLabel()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                // GetResult finds the amplitude statistics in the scope's result reply by their
                // label. Mean, standard deviation, count and state come back parsed, with state
                // -1.
                ScopeMeasResult amplitude = dso.GetResult(DsoMeasE.Amplitude, ScopeSourceE.Channel1);
                Assert.Equal(0.401, amplitude.Mean);
                Assert.Equal(0.0012, amplitude.StdDev);
                Assert.Equal(128, amplitude.NoOfMeas);
                Assert.Equal(-1, amplitude.ResultState);
                // A result can be fetched by a plain label string. A mean of 9.99999e37 is
                // returned exactly as read, with no conversion.
                Assert.Equal(9.99999e37, dso.GetResult("Jitter", ScopeSourceE.Channel1).Mean);
                // Skew and frequency are checked against exact values taken from the file's
                // replies.
                Assert.Equal(1.5e-11, dso.MeasureSkew(ScopeSourceE.Channel1, ScopeSourceE.Channel2, null, 0, 1e-12));
                Assert.Equal(5e9, dso.MeasureFrequency(ScopeSourceE.Channel1, null, EdgeDirectionE.Rising, 0));
            }
            using (StandIn standIn = new StandIn("legacy-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                // StartEdgeNumber 1 and StopEdgeNumber 2 appear as the edge numbers in the DELT
                // definition. Both edges are RISing at MIDD.
                dso.SetMeasurementParameter(new VFScopeMeasurementSetup("period", new[] { DsoMeasParTypeE.DataDevicePeriodWithin }) { StartEdgeNumber = 1, StopEdgeNumber = 2 });
                Assert.Contains(":MEAS:DEF DELT, RISing, 1, MIDD, RISing, 2, MIDD", standIn.Received);
            }
        }

        [Fact]
        public void VoltagePollsEndOnceTheScopeHasAResult()
        {
            using (StandIn standIn = new StandIn("poll-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                Assert.Equal(0.42, dso.MeasureVPP(ScopeSourceE.Channel1, null, 0));
                Assert.Equal(0.14, dso.MeasureVRMS(ScopeSourceE.Channel1, null, AvergaeMeasE.DISPlay, VRMSOptionE.AC, 0));
                // A source that never has a result ends the polling with an error, not a hang.
                Assert.Throws<AggregateException>(() => Task.Run(() => dso.MeasureVPP(ScopeSourceE.Channel2, null, 0)).Wait(TimeSpan.FromSeconds(15)));
                // Wait(TimeSpan) throws AggregateException only if the task has already faulted.
                // If it were still polling after 15 seconds, Wait would return false and the
                // assertion would fail, so the poll must give up by itself within that time.
                Assert.Throws<AggregateException>(() => Task.Run(() => dso.MeasureVRMS(ScopeSourceE.Channel2, null, AvergaeMeasE.DISPlay, VRMSOptionE.AC, 0)).Wait(TimeSpan.FromSeconds(15)));
            }
        }

        [Fact]
        public void TimeIntervalErrorIsTheSpreadOfTheDataTieResult()
        {
            using (StandIn standIn = new StandIn("tie-answers.txt"))
            {
                VFAgDso dso = Connect(standIn);
                // Result sending is turned on before the TIE measurement. The measurement reply is
                // then read from the result data.
                dso.SetResultSendState(true);
                double tie = dso.MeasureDataTimeIntError(ScopeSourceE.CH1, null, DsoClockMethodE.Fixed, new VFScopeClockMethodSetup { FixedMode = FixedModeE.Auto }, 0);
                // Compared to 15 decimal places, because the value is on the order of 1e-11.
                Assert.Equal(1.1e-11, tie, 15);
                // Fixed clock recovery with FixedModeE.Auto goes out as FIXed, AUTO. The TIE
                // command names Channel1 as its source.
                Assert.Contains(":ANAL:CLOC:METH FIXed, AUTO", standIn.Received);
                Assert.Contains(":MEAS:TIEData Channel1, SECond, CLOCk", standIn.Received);
            }
        }
    }
}
