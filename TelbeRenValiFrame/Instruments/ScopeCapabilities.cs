namespace TelbeRen.ValiFrame.Instruments
{
    // What an instrument driver offers. A driver names in its base list each capability it has;
    // members are declared only where callers use a driver through the capability.

    public interface IVFInstrument
    {
    }

    public interface IVFOscilloscope
    {
    }

    public interface IVFRealTimeOscilloscope
    {
    }

    public interface IVFTimeBase
    {
    }

    public interface IVFTrigger
    {
    }

    public interface IVFScopeWaveform
    {
    }

    public interface IVFHistogram
    {
    }

    public interface IVFMaskTest
    {
    }

    public interface IVFMarker
    {
    }

    public interface IVFMeasurement
    {
    }

    public interface IVFEzjitPlus
    {
    }

    public interface IVFPatternSearch
    {
    }

    public interface IVFEqualizer
    {
    }

    public interface IInfSimEmbedding
    {
    }

    public interface IVFScopeFunction
    {
    }

    /// <summary>
    /// An oscilloscope input channel.
    /// </summary>
    public interface IVFScopeInputChannel
    {
        bool GetDifferential();
    }

    /// <summary>
    /// A channel or function of an Ag DSO oscilloscope, as its driver hands it out.
    /// </summary>
    public interface IVFAgDsoChannel : IVFScopeInputChannel
    {
        ScopeSourceE Source { get; }
        double MeasureVBase(VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds);
        double MeasureVBaseRepeated(double integrationTimeInSeconds);
        double MeasureVLower(VFScopeMeasurementSetup measurementSetup, double integrationTimeInSeconds);
        double MeasureVLowerRepeated(double integrationTimeInSeconds);
        void SetDifferential(bool differential);
        bool GetDisplay();
        void SetDisplay(bool display);
        VFDsoProbeAmplifierE GetProbeAmplifierType();
        double GetScale();
        void SetScale(double scale);
        double GetOffset();
        void SetOffset(double offset);
        double GetDisplayScale();
        void SetDisplayScale(double scale);
        double GetDisplayOffset();
        void SetDisplayOffset(double offset);
    }
}
