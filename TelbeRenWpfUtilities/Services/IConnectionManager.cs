using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Instruments;

namespace TelbeRen.WpfUtilities.Services
{
    /// <summary>
    /// Interface to allow 3rd party drivers to provide default connection managers for an application
    /// </summary>
    public interface IConnectionManager
    {
        /// <summary>
        /// Intializes the default connection manager using a base file as the source
        /// </summary>
        /// <param name="genericConnectionInfo">base connection info object</param>
        void Initialize(GenericSystemConnectionInfo genericConnectionInfo);

        /// <summary>
        /// Returns a success flag rather than throwing; callers are expected to check the result.
        /// </summary>
        bool Connect();
        /// <summary>
        /// Returns a success flag; callers are expected to check the result.
        /// </summary>
        bool Disconnect();

        /// <summary>
        /// Loads the connection info from an external file 
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>the generic connection info file</returns>
        GenericSystemConnectionInfo LoadConnectionInfo(string fileName);

        /// <summary>
        /// Saves the connection info to a file for storage
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns></returns>
        bool SaveConnectionInfo(string fileName);

        /// <summary>
        /// Applies the connection manager's instruments to use the setup parameters for
        /// things like timeout and other features not associated with the typical connection
        /// settings
        /// </summary>
        /// <returns>true if success</returns>
        bool ApplyCustomSettingsOnInstruments();

        /// <summary>
        /// This will take a generic connection info object and create a vf Connection Info struct where
        /// the drivers and functions will be associated with the instruments.
        /// </summary>
        /// <param name="genericSystemConnectionInfo">generic connection info</param>
        /// <returns>a vf connection manager object</returns>
        VFConnectionSetup GetConnectionSetup(GenericSystemConnectionInfo genericSystemConnectionInfo);
    }
}
