using System;
using System.IO;
using System.Linq;
using TelbeRen.ValiFrame.Instruments;
using Xunit;

namespace TelbeRen.ValiFrame.Tests
{
    /// <summary>
    /// The rest of the driver's jobs, run as the host runs them against the stand-in.
    /// </summary>
    public class VFAgDsoMoreJobTests
    {
        /// <summary>
        /// Counts the lines that equal the message exactly. Splitting on '\n' leaves any '\r' at
        /// line ends, so that is trimmed before comparing. A line that only starts with the message
        /// does not count.
        /// </summary>
        private static int Count(string received, string message)
        {
            return received.Split('\n').Count(line => line.TrimEnd('\r') == message);
        }

        private static string Last(string received, string start)
        {
            // Returns the last line starting with the prefix, so a check sees the final value
            // sent. Enumerable.Last throws InvalidOperationException if no line matches.
            return received.Split('\n').Last(line => line.StartsWith(start)).TrimEnd('\r');
        }

        [Fact]
        public void SeparatedJitterIsReadFromItsLabels()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                Assert.True(dso.MeasureSeparatedJitter(2));
                Assert.True(dso.GetSeparatedJitterData(out VFSeparatedJitterData jitter));
                Assert.True(jitter.ContainsMeasuredValues);
                Assert.Equal(1e-12, jitter.TotalJitterBitErrorRate);
                Assert.Equal(1.1e-11, jitter.DeterministicJitterDualDiracDelta);
                Assert.Equal(1e-12, jitter.RandomJitterRootMeanSquare);
                Assert.Equal(2e-13, jitter.ScopeRJrms);
                Assert.Equal(1200000, jitter.Transitions);

                // With removal on and 2e-13 given, the read-back returns true and the same value.
                // Turning it off makes the getter return false.
                dso.SetRemoveScopeRandomJitter(EzRemoveScopeRjStateE.On, 2e-13);
                Assert.True(dso.GetRemoveScopeRandomJitter(out double rj));
                Assert.Equal(2e-13, rj);
                dso.SetRemoveScopeRandomJitter(EzRemoveScopeRjStateE.Off);
                Assert.False(dso.GetRemoveScopeRandomJitter(out rj));
                dso.SetRandomJitterSpecified(false);
                // After SetRandomJitterSpecified(false), the getter returns -1, not a bool-like 0.
                Assert.Equal(-1, dso.GetRandomJitterSpecified());
            }
        }

        [Fact]
        public void ATransitionCountThatStopsGrowingEndsTheJitterLoopSoonerOnE43()
        {
            using (StandIn standIn = new StandIn("jitter-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                Assert.True(dso.MeasureSeparatedJitterT(2000000, 10));
                Assert.Equal(4, Count(standIn.Received, ":DIG"));
                dso.GetSeparatedJitterData(out VFSeparatedJitterData jitter);
                Assert.Equal(VFSeparatedJitterErrorCodeE.E43, jitter.ErrorCode);
            }
        }

        [Fact]
        public void HistogramSourceAxisAndStatistics()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // The Function kind with index 2 is read back as FUNCtion2. The kind and number
                // are combined into a single source.
                dso.SetHistogramSource(HistogramSourceE.Function, 2);
                Assert.Equal(ScopeSourceE.FUNCtion2, dso.GetHistogramSource());
                dso.SetHistogramAxis(HistogramAxisE.VerticalMode);
                Assert.Contains(":HISTOGRAM:AXIS VERT", standIn.Received);
                // Hits, peak hits and the mean are each parsed from their own reply.
                Assert.Equal(12000, dso.GetHistogramHits());
                Assert.Equal(350, dso.GetHistogramPeakHits());
                Assert.Equal(0.001, dso.GetHistogramResult(HistogramResultTypeE.Mean));
                // MEAS:SEND OFF appears in the traffic after the histogram queries.
                Assert.Contains(":MEAS:SEND OFF", standIn.Received);
            }
        }

        [Fact]
        public void MarkerModeSourcesAndDeltas()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                dso.SetMarkerMode(MarkerModeE.Manual);
                Assert.True(dso.GetMarkerMode(out MarkerModeE mode));
                Assert.Equal(MarkerModeE.Manual, mode);
                // Sources A and B are set to different kinds, a function and a waveform memory.
                // This checks that each marker keeps its own source.
                dso.SetMarkerASource(MarkerSourceE.Function2);
                dso.SetMarkerBSource(MarkerSourceE.WMemory3);
                Assert.True(dso.GetMarkerASource(out MarkerSourceE a));
                Assert.True(dso.GetMarkerBSource(out MarkerSourceE b));
                Assert.Equal(MarkerSourceE.Function2, a);
                Assert.Equal(MarkerSourceE.WMemory3, b);
                dso.SetMarkerBx(3e-9);
                Assert.Equal(3e-9, dso.GetMarkerBx());
                Assert.Equal(2e-9, dso.GetTimeDelta());
            }
        }

        [Fact]
        public void MaskSettingsReadBackAndFileNamesAreQuoted()
        {
            using (StandIn standIn = new StandIn("mask-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                dso.SetMaskRunMode(MaskRunModeE.Waveforms, 1000);
                // The run mode and its unit count come back through two out parameters. The bool
                // return reports whether both were read.
                Assert.True(dso.GetMaskRunMode(out MaskRunModeE runMode, out double units));
                Assert.Equal(MaskRunModeE.Waveforms, runMode);
                Assert.Equal(1000, units);
                dso.SetMaskStopOnFailure(true);
                Assert.True(dso.GetMaskStopOnFailure());
                // Each double quote inside the file name is doubled, and the whole name is wrapped
                // in quotes in the SAVE command.
                dso.MaskSave(@"C:\masks\my ""eye"".msk");
                Assert.Contains(@":MTES:AMAS:SAVE ""C:\masks\my """"eye"""".msk""", standIn.Received);
                Assert.True(dso.GetMaskImpedance(out MaskImpedanceE impedance));
                Assert.Equal(MaskImpedanceE.SeventyFiveOhms, impedance);
            }
            using (StandIn standIn = new StandIn("old-firmware-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // On the old-firmware answers, the eye horizontal scale still reads back the value
                // set.
                dso.SetMaskEyeHorizontalScale(2e-10);
                Assert.Equal(2e-10, dso.GetMaskEyeHorizontalScale());
            }
        }

        [Fact]
        public void MaskMarginIsTheWidthOverWhichBothRegionsPass()
        {
            using (StandIn standIn = new StandIn("mask-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // The expected margin is 5e-12, with a tolerance far below it. The Last check
                // confirms that the final X1 scale sent was -1.995E-10.
                Assert.Equal(5e-12, dso.MeasureVerticalMaskMargin(true, 1, 2), 1e-20);
                Assert.Equal(":MTES:SCAL:X1 -1.995E-10", Last(standIn.Received, ":MTES:SCAL:X1 "));
            }
        }

        [Fact]
        public void WaveformsAreScaledFromWordsAndSignedBytes()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // The two reads differ in the bool and in the extra arguments 0 and 8. The first
                // returns four values and the second returns eight, each scaled to volts.
                Assert.Equal(new[] { 0.1, -0.1, 0.2, -0.2 }, dso.GetWaveformYData(ScopeSourceE.Channel1, true));
                Assert.Equal(new[] { 0, 0.1, -0.001, -0.1, 0, -0.056, -0.001, 0.056 }, dso.GetWaveformYData(ScopeSourceE.Channel1, false, 0, 8));
                // The second of four X values for channel 1 is -9.75e-10.
                Assert.Equal(-9.75e-10, dso.GetWaveformXData(ScopeSourceE.Channel1, 4)[1], 1e-20);
                dso.SetWaveformSource(ScopeSourceE.Channel2);
                Assert.Equal(ScopeSourceE.Channel2, dso.GetWaveformSource());
            }
        }

        [Fact]
        public void APatternIsDigitizedAndFound()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // 80 samples at 4e10 span 20 bit periods at the 1e10 data rate. The asserted
                // result is the 17-character bit string. Digitizing also sets a Positive edge
                // trigger on Channel1.
                Assert.Equal("11010110001110100", dso.GetDigitizedPattern(new VFScopeDigitizeSetup
                {
                    TriggerSweep = DsoTriggerSweepE.dtsTRIG, TriggerSource = ScopeSourceE.Channel1, NrOfSamples = 80, SampleRate = 4e10,
                    Source = ScopeSourceE.Channel1, DataRate = 1e10
                }));
                Assert.Contains(":TRIGger:EDGE:SOURce Channel1;:TRIGger:EDGE:SLOPe Positive", standIn.Received);
                // The searched pattern "0001110" occurs in the digitized string above, starting at
                // its eighth bit. The start time comes back through the out parameter.
                Assert.True(dso.SearchPattern(new VFScopePatternSearchSetup
                {
                    TriggerSource = ScopeSourceE.Channel1, NrOfSamples = 80, SampleRate = 4e10, Source = ScopeSourceE.Channel1, DataRate = 1e10, Pattern = "0001110"
                }, out double start));
                Assert.Equal(-1e-10, start, 1e-20);
            }
        }

        [Fact]
        public void EqualizerUsesLanesOnNewFirmwareAndTheSingleEqualizerOnOld()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // On current firmware, DFE taps are addressed per lane and read back per lane.
                // Setting CTLE state goes to the LANE1 node.
                dso.SetDfeTapValue(2, 0.05, EqualizerSourceE.Lane2);
                Assert.Equal(0.05, dso.GetDfeTapValue(2, EqualizerSourceE.Lane2));
                dso.SetCtleState(true);
                Assert.Contains(":LANE1:EQUalizer:CTLE:STAT ON", standIn.Received);
            }
            using (StandIn standIn = new StandIn("old-firmware-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // On old firmware the Lane2 argument is not used: the pole count goes to the
                // single SPR:CTL node as POLE3.
                dso.SetEqualCtleNumberOfPoles(3, EqualizerSourceE.Lane2);
                Assert.Contains(":SPR:CTL:NUMP POLE3", standIn.Received);
                dso.SetDfeNTaps(3);
                Assert.Equal(3, dso.GetDfeNTaps());
            }
        }

        [Fact]
        public void AutoScaleSetsTheScaleThatFitsTheMeasuredAmplitude()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // After auto scale, the channel 1 scale must equal 0.4 / 8 / 0.9, about 0.0556, to
                // 12 decimal places.
                dso.AutoScale(ScopeSourceE.Channel1, 0.8, false);
                Assert.Equal(0.4 / 8 / 0.9, dso.GetChannel(1).GetScale(), 12);
                Assert.Contains(":CHAN1:DISP 1", standIn.Received);
                // The channel is switched on during auto scale, and the last display command for
                // it is 0, so it ends up hidden.
                Assert.Equal(":CHAN1:DISP 0", Last(standIn.Received, ":CHAN1:DISP "));
            }
        }

        [Fact]
        public void AScreenshotIsWrittenAsServedAndSetupsGetTheirExtension()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // A unique temp file name keeps runs from reading an earlier screenshot. The saved
                // bytes must match the served PNG exactly.
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
                Assert.True(dso.GetScreenshot(file));
                Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "sample-screen.png")), File.ReadAllBytes(file));
                // LoadSetting adds the .set extension to the path. SaveSetting sends the path
                // unchanged.
                dso.LoadSetting(@"C:\setups\s1");
                Assert.Contains(@":DISK:LOAD ""C:\setups\s1.set""", standIn.Received);
                dso.SaveSetting(@"C:\setups\s1");
                Assert.Contains(@":DISK:SAVE:SET ""C:\setups\s1""", standIn.Received);
            }
        }

        [Fact]
        public void InitDirectoryEmptiesAnExistingFolderAndCreatesAMissingOne()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                Assert.True(new VFAgDsoFilesystem(dso).InitDirectory(@"C:\Temp\vf"));
                Assert.Equal(3, standIn.Received.Split('\n').Count(line => line.StartsWith(":DISK:DELete")));
                // The nested file path is built with Path.DirectorySeparatorChar, so the separator
                // after "sub" depends on the host running the test.
                Assert.Contains(@":DISK:DELete ""C:\Temp\vf\sub" + Path.DirectorySeparatorChar + @"mask.msk""", standIn.Received);
                Assert.DoesNotContain(":DISK:MDIRectory", standIn.Received);

                Assert.True(new VFAgDsoFilesystem(dso).InitDirectory(@"C:\Temp\new"));
                Assert.Contains(@":DISK:MDIRectory ""C:\Temp\new""", standIn.Received);
            }
        }
    }
}
