/*
 * Constructs command objects through the MvvmCross IoC container, which supplies their constructor
 * dependencies.
 */
using MvvmCross;
using System.Diagnostics;
using System.Windows.Input;

namespace MisaNor.Core.Commands
{
    public static class Command
    {
        /// <summary>
        /// Creates an ICommand using DI
        /// </summary>
        [DebuggerNonUserCode]
        public static T Create<T>() where T : class, ICommand
        {
            return Mvx.IoCProvider.IoCConstruct<T>();
        }
    }
}
