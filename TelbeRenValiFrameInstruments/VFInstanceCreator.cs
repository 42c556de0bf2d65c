/*
 * Creates a VFAgDso for the component framework and calls OnCreate on it before returning it.
 */
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.ValiFrame.Instruments
{
    public class VFInstanceCreator : VFComponent
    {
        public override IVFComponentClass CreateInstance()
        {
            IVFComponentClass ret = new VFAgDso();
            ret.OnCreate();
            return ret;
        }
    }
}
