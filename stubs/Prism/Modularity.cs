// STAND-IN for the Prism library (not served by any registry here): the members the WPF parts call.
namespace Prism.Modularity
{
    /// <summary>
    /// The modules an application loads; the applications here load none.
    /// </summary>
    public interface IModuleCatalog
    {
    }

    public class ModuleCatalog : IModuleCatalog
    {
    }
}
