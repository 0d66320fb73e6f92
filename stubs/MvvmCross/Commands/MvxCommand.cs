// Stand-in for MvvmCross 6 commands (MvvmCross.Commands: IMvxCommand, IMvxAsyncCommand, MvxCommandBase, MvxCommand,
// MvxCommand<T>, MvxAsyncCommand, MvxAsyncCommand<T>).
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        /// <summary>
        /// Runs the command when it can execute and completes when the work has completed.
        /// </summary>
        Task ExecuteAsync(object parameter = null);
    }

    public abstract class MvxCommandBase
    {
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raises the event on the calling thread, whereas MvvmCross can marshal it to the UI
        /// thread.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A null parameter reads as default(T); any other must be a T.
        /// </summary>
        protected static T ParameterAs<T>(object parameter)
        {
            return parameter == null ? default : (T) parameter;
        }
    }

    /// <summary>
    /// Execute does nothing when the can-execute check (if given) returns false.
    /// </summary>
    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void Execute() => Execute(null);
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(ParameterAs<T>(parameter));

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(ParameterAs<T>(parameter));
            }
        }

        public void Execute() => Execute(null);
    }

    /// <summary>
    /// Execute starts the work without waiting for it; ExecuteAsync returns it to await.
    /// </summary>
    public class MvxAsyncCommand : MvxCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// This stub keeps no running state, so CanExecute ignores earlier runs that are still in
        /// progress and overlapping executions all start. MvvmCross async commands instead report
        /// false and skip Execute while a run is in progress, unless concurrent execution is
        /// allowed.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public bool CanExecute() => CanExecute(null);

        public Task ExecuteAsync(object parameter = null) => CanExecute(parameter) ? _execute() : Task.CompletedTask;

        public void Execute(object parameter) => ExecuteAsync(parameter);

        public void Execute() => Execute(null);
    }

    public class MvxAsyncCommand<T> : MvxCommandBase, IMvxAsyncCommand
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// The same holds here: overlapping runs are not blocked by this stub.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(ParameterAs<T>(parameter));

        public bool CanExecute() => CanExecute(null);

        public Task ExecuteAsync(object parameter = null)
        {
            return CanExecute(parameter) ? _execute(ParameterAs<T>(parameter)) : Task.CompletedTask;
        }

        public void Execute(object parameter) => ExecuteAsync(parameter);

        public void Execute() => Execute(null);
    }
}
