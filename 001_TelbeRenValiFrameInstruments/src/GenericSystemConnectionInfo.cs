namespace TelbeRen.ValiFrame.Instruments
{
}
