// STAND-IN for the Prism library (not served by any registry here): the members the WPF parts call.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    /// <summary>
    /// A command that runs its action; it can always execute.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action m_ExecuteMethod;

        public DelegateCommand(Action executeMethod)
        {
            m_ExecuteMethod = executeMethod;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute()
        {
            m_ExecuteMethod();
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }

    /// <summary>
    /// A command that runs the commands registered with it; with none registered there is nothing
    /// to run, so it cannot execute.
    /// </summary>
    public class CompositeCommand : ICommand
    {
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return false;
        }

        public void Execute(object parameter)
        {
        }
    }
}
