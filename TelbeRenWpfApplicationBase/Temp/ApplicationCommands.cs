/*
 * Holds one shared set of application-wide commands: seven Prism CompositeCommands (apply, reset,
 * load, save, abort, restart, stop), each with a matching CommandStateE property. A composite
 * command runs every child command registered with it, so several views can answer one button. The
 * state properties start as Disabled and raise PropertyChanged through SetProperty so other view
 * models can read and observe them. LaunchWindowViewModel refuses to navigate while any of six of
 * these states is Enabled.
 */
using TelbeRen.ValiFrame.Logging;
using TelbeRen.WpfUtilities.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace TelbeRen.WpfApplicationBase.Temp
{
    public class ApplicationCommands : BindableBase, IApplicationCommands
    {
        /// <summary>
        /// All seven backing fields start as Disabled, so until something sets a state no command
        /// counts as active and LaunchWindowViewModel allows navigation.
        /// </summary>
        private CommandStateE m_ApplyCommandState = CommandStateE.Disabled;
        private CommandStateE m_ResetCommandState = CommandStateE.Disabled;
        private CommandStateE m_LoadCommandState = CommandStateE.Disabled;
        private CommandStateE m_SaveCommandState = CommandStateE.Disabled;
        private CommandStateE m_AbortCommandState = CommandStateE.Disabled;
        private CommandStateE m_RestartCommandState = CommandStateE.Disabled;
        private CommandStateE m_StopCommandState = CommandStateE.Disabled;

        #region Properties
        /// <summary>
        /// Each composite is created once with the instance and exposed get-only, so bindings and
        /// registrations always target the same object for the life of this class.
        /// </summary>
        public CompositeCommand ApplyCompositeCommand { get; } = new CompositeCommand();
        public CompositeCommand ResetCompositeCommand { get; } = new CompositeCommand();
        public CompositeCommand LoadCompositeCommand { get; } = new CompositeCommand();
        public CompositeCommand SaveCompositeCommand { get; } = new CompositeCommand();
        public CompositeCommand AbortCompositeCommand { get; } = new CompositeCommand();
        public CompositeCommand RestartCompositeCommand { get; } = new CompositeCommand();
        public CompositeCommand StopCompositeCommand { get; } = new CompositeCommand();
        #endregion

        #region PublicInterface
        /// <summary>
        /// SetProperty only assigns and raises PropertyChanged when the new state differs, so
        /// writing the current state again notifies no one.
        /// </summary>
        public CommandStateE ApplyCommandState
        {
            get { return m_ApplyCommandState; }
            set { SetProperty(ref m_ApplyCommandState, value); }
        }

        public CommandStateE ResetCommandState
        {
            get { return m_ResetCommandState; }
            set { SetProperty(ref m_ResetCommandState, value); }
        }

        public CommandStateE LoadCommandState
        {
            get { return m_LoadCommandState; }
            set { SetProperty(ref m_LoadCommandState, value); }
        }

        public CommandStateE SaveCommandState
        {
            get { return m_SaveCommandState; }
            set { SetProperty(ref m_SaveCommandState, value); }
        }

        public CommandStateE AbortCommandState
        {
            get { return m_AbortCommandState; }
            set { SetProperty(ref m_AbortCommandState, value); }
        }

        public CommandStateE RestartCommandState
        {
            get { return m_RestartCommandState; }
            set { SetProperty(ref m_RestartCommandState, value); }
        }

        public CommandStateE StopCommandState
        {
            get { return m_StopCommandState; }
            set { SetProperty(ref m_StopCommandState, value); }
        }
        #endregion
    }
}
