using System;
using System.Windows.Input;

namespace EmbeddedBrowser.Internal
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    internal class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action execute)
            : this(execute, null)
        { }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            // Rejecting a null action here makes the failure show at construction rather than on
            // first use.
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// Determines if this RelayCommand can execute in its current state.
        /// </summary>
        /// <param name="parameter">This parameter will be ignored.</param>
        /// <returns>True if this command can be executed; otherwise, false.</returns>
        public bool CanExecute(object parameter)
        {
            // A null predicate means the command is always enabled. The predicate may run on every
            // requery, so it should stay cheap.
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// Notifies clients that the ability to execute has changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute on its
            // own after input or focus changes, so this class never raises the event.
            // CommandManager holds these handlers only weakly, so a subscriber must keep its own
            // reference to its handler.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Executes the RelayCommand on the current command target.
        /// </summary>
        /// <param name="parameter">This parameter will be ignored.</param>
        public void Execute(object parameter)
        {
            // This runs whether or not CanExecute returns true; only the caller decides.
            _execute();
        }
    }


    /// <summary>
    /// A generic command that relays its functionality
    /// to other objects by invoking delegates with a
    /// typed parameter. The default return value for
    /// the CanExecute method is 'true'.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class RelayCommand<T> : ICommand
    {
        #region Fields

        readonly Action<T> _execute;
        readonly Predicate<T> _canExecute;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Creates a new command that can always execute.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        public RelayCommand(Action<T> execute)
            : this(execute, null)
        { }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            _execute = execute;
            _canExecute = canExecute;
        }

        #endregion // Constructors

        #region ICommand Members

        /// <summary>
        /// <inheritdoc/>    
        /// </summary>
        /// <param name="parameter">Data used by the command.  
        /// If the command does not require data to be passed, 
        /// this object can be set to null.</param>
        /// <returns><inheritdoc/>    /></returns>
        public bool CanExecute(object parameter)
        {
            // A null parameter with a value-type T throws here on unboxing, and an argument of
            // another type throws InvalidCastException. A null predicate means the command is
            // always enabled.
            return _canExecute == null || _canExecute((T)parameter);
        }

        /// <summary>
        /// Notifies clients that the ability to execute has changed.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Executes the RelayCommand on the current command target.
        /// </summary>
        /// <param name="parameter">Data used by the command.  If
        /// the command does not require data to be passed, this
        /// object can be set to null.</param>
        public void Execute(object parameter)
        {
            // The same cast rules as in CanExecute apply. The predicate is not consulted here, so
            // calling Execute directly runs the action even when CanExecute would return false.
            _execute((T)parameter);
        }
        #endregion // ICommand Members
    }
}
