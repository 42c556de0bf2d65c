using Prism.Commands;

namespace TelbeRen.WpfUtilities.Services
{
    /// <summary>
    /// Each command in IApplicationCommands pairs a CompositeCommand with one of these states.
    /// </summary>
    public enum CommandStateE
    {
        Enabled,
        /// <summary>
        /// Executing is kept separate from Disabled so the interface can show a running command
        /// apart from one that cannot start.
        /// </summary>
        Executing,
        Disabled
    }

    /// <summary>
    /// This interface deals with the system commands of an application in a composite state,
    /// Disabled, Enabled and Executing of the commands. 
    /// </summary>
    public interface IApplicationCommands
    {
        #region System Commands

        /// <summary>
        /// Apply Composite command of an application
        /// </summary>
        CompositeCommand ApplyCompositeCommand { get; }

        /// <summary>
        /// Apply command state, one of enabled, disabled, or executing
        /// </summary>
        CommandStateE ApplyCommandState { get; set; }

        /// <summary>
        /// Restart command composite state
        /// </summary>
        CompositeCommand RestartCompositeCommand { get; }

        /// <summary>
        /// Restart command state, on of enabled, disabled, or executing
        /// </summary>
        CommandStateE RestartCommandState { get; set; }

        /// <summary>
        /// Stop command composite state
        /// </summary>
        CompositeCommand StopCompositeCommand { get; }

        /// <summary>
        /// Stop command state, on of enabled, disabled, or executing
        /// </summary>
        CommandStateE StopCommandState { get; set; }

        /// <summary>
        /// Reset command composide state
        /// </summary>
        CompositeCommand ResetCompositeCommand { get; }

        /// <summary>
        /// Reset command state, one of enabled, disable, executing
        /// </summary>
        CommandStateE ResetCommandState { get; set; }

        /// <summary>
        /// Load command composite state
        /// </summary>
        CompositeCommand LoadCompositeCommand { get; }

        /// <summary>
        /// Load command state, one of enabled, disabled, executing
        /// </summary>
        CommandStateE LoadCommandState { get; set; }

        /// <summary>
        /// Save command composite state
        /// </summary>
        CompositeCommand SaveCompositeCommand { get; }

        /// <summary>
        /// Save command state, one of enabled, disabled executing
        /// </summary>
        CommandStateE SaveCommandState { get; set; }


        /// <summary>
        /// Abort command composite state
        /// </summary>
        CompositeCommand AbortCompositeCommand { get; }

        /// <summary>
        /// Abort command state, one of enabled, disabled executing
        /// </summary>
        CommandStateE AbortCommandState { get; set; }

        #endregion
    }

    /// <summary>
    /// Application control used for the control of the composite commands from slave pages
    /// </summary>
    public interface IApplicationControl
    {
        /// <summary>
        /// Load function
        /// </summary>
        void Load();

        /// <summary>
        /// Save function
        /// </summary>
        void Save();

        /// <summary>
        /// Reset function
        /// </summary>
        void Reset();

        /// <summary>
        /// Apply function
        /// </summary>
        void Apply();
    }

}
