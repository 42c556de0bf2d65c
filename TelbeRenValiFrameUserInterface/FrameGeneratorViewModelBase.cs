using Prism.Mvvm;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.FrameGeneratorWpfBase.ViewModels
{
    /// <summary>
    /// The base of the frame generator view models: change notification and the program's logger.
    /// </summary>
    public abstract class FrameGeneratorViewModelBase : BindableBase
    {
        protected ILogger Log => VFLogger.Instance;
    }
}
