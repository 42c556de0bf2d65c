/*
 * Checks that VFAgDso raises errors where the instrument reports one or a request is out of range,
 * and that numbers are sent and read with a decimal point under a culture that writes a comma.
 * Each test opens a StandIn with its own answer file and connects through VFAgDsoJobTests.Connect.
 * It then checks the thrown exception types and messages, or the command text StandIn recorded in
 * Received.
 */
using System;
using System.Globalization;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;
using Xunit;

namespace TelbeRen.ValiFrame.Tests
{
    /// <summary>
    /// The error paths the jobs rest on, with the stand-in reporting errors in turn.
    /// </summary>
    public class VFAgDsoRuleTests
    {
        [Fact]
        public void ErrorsAreRaisedWhereTheDriverCannotDoWhatWasAsked()
        {
            using (StandIn standIn = new StandIn("error-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                dso.ClearMeasurements();
                // The first ClearMeasurements passes and the second must throw with the
                // instrument's -113 code in its message, so the calls here follow the order of
                // answers in error-answers.txt.
                Assert.Contains("-113", Assert.Throws<VFInstrumentException>(() => dso.ClearMeasurements()).Message);

                // Assert.Throws matches the exact type, so this holds only while SetSampling
                // throws a plain Exception and not a subclass of it.
                Exception refused = Assert.Throws<Exception>(() => dso.SetSampling(1000, 4e9));
                Assert.StartsWith("Setting the sample rate on the scope did not work", refused.Message);
                // A bandwidth of 7e10 is refused with NotSupportedException.
                Assert.Throws<NotSupportedException>(() => dso.SetAcquisition(new AcquisitionSettings { Bandwidth = 7e10, NumberOfSamples = 1000, SampleRate = 1e10 }));

                // InitDirectory reports failure by returning false instead of throwing, and the
                // delete of the sub folder has already been sent by then.
                Assert.False(new VFAgDsoFilesystem(dso).InitDirectory(@"C:\Temp\vf"));
                Assert.Contains(@":DISK:DELete ""C:\Temp\vf\sub", standIn.Received);
            }
        }

        [Fact]
        public void UnderACommaCultureNumbersAreSentAndReadWithADecimalPoint()
        {
            using (StandIn standIn = new StandIn("sample-answers.txt"))
            {
                VFAgDso dso = VFAgDsoJobTests.Connect(standIn);
                // de-DE writes 0.25 as "0,25", so each set and read-back below fails if the driver
                // formats or parses numbers with the current culture.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                try
                {
                    dso.SetTriggerLevel(ScopeSourceE.Channel1, 0.25);
                    Assert.Equal(0.25, dso.GetTriggerLevel(ScopeSourceE.Channel1));
                    dso.SetLowThresHoldVoltage(2, 0.1);
                    Assert.Equal(0.1, dso.GetLowThresHoldVoltage(2));
                    dso.SetDfeTapValue(2, 0.05, EqualizerSourceE.Lane2);
                    Assert.Equal(0.05, dso.GetDfeTapValue(2, EqualizerSourceE.Lane2));
                    dso.SetTriggerAdvancedPatternMode(new VFTriggerAdvancedPatternSetup { PatternCondition = DsoTriggerPatternCondition.gtpcLT, Time = 1.5e-8, ChannelPatternLogic = 1, ChannelThreshold = 1 });
                    Assert.True(dso.GetTriggerAdvancedPatternMode(out VFTriggerAdvancedPatternSetup pattern, 1, 1));
                    Assert.Equal(1.5e-8, pattern.Time);
                    dso.MeasureVTime(ScopeSourceE.Channel1, null, 2.5e-9, 0);
                    // The time goes out as 2.5E-09, with a point, ahead of the source name.
                    Assert.Contains(":MEAS:VTIM? 2.5E-09,Channel1", standIn.Received);
                }
                finally
                {
                    // Restored in finally so a failing assert does not leave the comma culture on
                    // this thread; it resets to the invariant culture, not to whichever culture
                    // was in place before.
                    CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                }
            }
        }
    }
}
