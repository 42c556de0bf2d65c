namespace TelbeRen.ValiFrame.Instruments
{
    /// <summary>
    /// The BERT system a generic setup is built around; each has its own field in
    /// GenericSystemConnectionInfo.
    /// </summary>
    public enum GenericSystemConfigE
    {
        ParBert,
        JBert,
        M8000,
        Bit3000
    }

    /// <summary>
    /// Whether the AWG channels of a setup run on their own or coupled.
    /// </summary>
    public enum AwgChannelModeE
    {
        Independent,
        Coupled
    }
}
