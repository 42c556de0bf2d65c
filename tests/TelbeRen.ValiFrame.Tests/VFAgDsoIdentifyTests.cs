using System;
using TelbeRen.ValiFrame.Instruments;
using Xunit;

namespace TelbeRen.ValiFrame.Tests
{
    public class VFAgDsoIdentifyTests
    {
        private static VFAgDso CreateOffline()
        {
            return (VFAgDso)new VFInstanceCreator().CreateInstance();
        }

        /// <summary>
        /// Each row pairs a model string with the series GetDsoSeries must return. The two UXR rows
        /// differ only in their digits (0334 versus 0704), yet expect different series. MSO1234
        /// matches no expected series and maps to unknown.
        /// </summary>
        [Theory]
        [InlineData("N8900A", VFAgDso.SeriesE.OfflineFirmware)]
        [InlineData("DSO5054A", VFAgDso.SeriesE._50000_Series)]
        [InlineData("DSO81204B", VFAgDso.SeriesE._80000_Series)]
        [InlineData("DSOX96204Q", VFAgDso.SeriesE._Q90000_Series)]
        [InlineData("DSOX93204A", VFAgDso.SeriesE._X90000_Series)]
        [InlineData("DSOV334A", VFAgDso.SeriesE._V_Series)]
        [InlineData("DSOZ634A", VFAgDso.SeriesE._Z_Series)]
        [InlineData("DSO91304A", VFAgDso.SeriesE._90000_Series)]
        [InlineData("DSO9404A", VFAgDso.SeriesE._9000_Series)]
        [InlineData("DSOS254A", VFAgDso.SeriesE._S_Series)]
        [InlineData("UXR0334A", VFAgDso.SeriesE._UXR_Junior_Series)]
        [InlineData("UXR0704A", VFAgDso.SeriesE._UXR_Senior_Series)]
        [InlineData("MSO1234", VFAgDso.SeriesE.unknown)]
        public void TheSeriesComesFromTheModelAndUxrSeniorityFromItsBandwidthDigits(string model, VFAgDso.SeriesE series)
        {
            Assert.Equal(series, CreateOffline().GetDsoSeries(model));
        }

        [Fact]
        public void RealEdgeNeedsAZOrQScopeAboveThirtyThreeGigahertz()
        {
            VFAgDso dso = CreateOffline();
            // The Z pair differs only in its digits, 634 true and 334 false. The Q model is true,
            // and the UXR model is false even though its series is recognised.
            Assert.True(dso.HasRealEdge("DSOZ634A"));
            Assert.False(dso.HasRealEdge("DSOZ334A"));
            Assert.True(dso.HasRealEdge("DSOX96204Q"));
            Assert.False(dso.HasRealEdge("UXR0704A"));
        }

        [Fact]
        public void OfflineTheScopeIsUnknownWithFirmwareFiveFifty()
        {
            VFAgDso dso = CreateOffline();
            Assert.False(dso.Connected);
            Assert.Equal(VFAgDso.SeriesE.unknown, dso.DsoSeries);
            Assert.False(dso.Is90kScope);
            // With no connection, the driver reports firmware 5.50 and four channels, and the
            // Infiniisim option check is false.
            Assert.Equal(new Version(5, 50), dso.Version);
            Assert.Equal(4, dso.NumberOfChannels);
            Assert.False(dso.IsInfiniisimOptionInstalled());
        }
    }
}
