/*
 * Base commands for MvvmCross binding: Command has subclasses supply Execute(object), and
 * Command<T> accepts only parameters of type T, checking CanExecute before its typed Execute runs.
 * The static Dispatch helpers run a command only when it is non-null and its CanExecute returns
 * true.
 */
using System.Windows.Input;
using MvvmCross.Commands;

namespace Prinonor.Common.MvvmCross
{
    public abstract class Command<T> : Command
    {
        public static void Dispatch(ICommand command, T parameter)
        {
            if (command?.CanExecute(parameter) ?? false)
            {
                command.Execute(parameter);
            }
        }
        
        public override bool CanExecute(object parameter)
        {
            // Null fails the is check, so on Command<T> the parameterless Execute() does nothing
            // and CanExecute() returns false.
            return parameter is T;
        }

        public abstract void Execute(T parameter);

        public override void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                Execute((T) parameter);
            }
        }
    }

    public abstract class Command : MvxCommandBase, IMvxCommand
    {
        public static void Dispatch(ICommand command, object parameter)
        {
            if (command?.CanExecute(parameter) ?? false)
            {
                command.Execute(parameter);
            }
        }

        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute()
        {
            Execute(null);
        }

        public bool CanExecute()
        {
            return CanExecute(null);
        }
        public abstract void Execute(object parameter);
    }
}
