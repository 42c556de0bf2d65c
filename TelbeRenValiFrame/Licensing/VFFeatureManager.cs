using System.Collections.Generic;

namespace TelbeRen.ValiFrame.Licensing
{
    /// <summary>
    /// Knows which features the installed licences grant. This framework installs no licence and
    /// has no way to add one, so no feature is granted.
    /// </summary>
    public class VFFeatureManager
    {
        private static readonly VFFeatureManager s_Instance = new VFFeatureManager();

        private VFFeatureManager()
        {
        }

        public static VFFeatureManager Instance => s_Instance;

        /// <summary>
        /// One line per licensed feature, or one line saying that there is none.
        /// </summary>
        public IEnumerable<string> GetSummary()
        {
            return new[] { "No licensed features." };
        }
    }
}
