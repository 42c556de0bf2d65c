using System;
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
                Assert.Contains("-113", Assert.Throws<VFInstrumentException>(() => dso.ClearMeasurements()).Message);

                Exception refused = Assert.Throws<Exception>(() => dso.SetSampling(1000, 4e9));
                Assert.StartsWith("Setting the sample rate on the scope did not work", refused.Message);
                Assert.Throws<NotSupportedException>(() => dso.SetAcquisition(new AcquisitionSettings { Bandwidth = 7e10, NumberOfSamples = 1000, SampleRate = 1e10 }));

                Assert.False(new VFAgDsoFilesystem(dso).InitDirectory(@"C:\Temp\vf"));
                Assert.Contains(@":DISK:DELete ""C:\Temp\vf\sub", standIn.Received);
            }
        }
    }
}
