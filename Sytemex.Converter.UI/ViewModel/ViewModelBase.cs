/*
 * Gives view models change notification and a per-instance store of commands. A command property
 * calls GetOrCreateCommand with a lambda that names the property itself. That property name
 * becomes the key, so the first read creates a DelegateCommand and every later read returns the
 * same object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Sytemex.Converter.UI.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        private readonly CommandHolder _commands = new CommandHolder ();

        public event PropertyChangedEventHandler PropertyChanged;

        protected CommandHolder Commands
        {
            get { return _commands; }
        }

        protected void OnPropertyChanged (string propertyName)
        {
            // The handler is copied to a local, so a handler removed on another thread between the
            // test and the call cannot leave a null.
            var handler = PropertyChanged;
            if (handler != null)
                handler (this, new PropertyChangedEventArgs (propertyName));
        }
    }

    /// <summary>Commands of a view model, created once per command property.</summary>
    public class CommandHolder
    {
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand> ();

        public T GetOrCreateCommand<T> (Expression<Func<T>> commandProperty, Action<object> execute) where T : class, ICommand
        {
            string name = SymbolHelpers.GetPropertyName (commandProperty);
            ICommand command;
            if (!_commands.TryGetValue (name, out command))
            {
                command = new DelegateCommand (execute);
                _commands.Add (name, command);
            }
            // The cast succeeds only when T is a type that DelegateCommand implements, such as
            // ICommand.
            return (T) command;
        }

        public ICommand GetOrCreateCommand (Expression<Func<ICommand>> commandProperty, Action execute)
        {
            // Wraps the parameterless action and ignores the command parameter.
            return GetOrCreateCommand (commandProperty, parameter => execute ());
        }

        private class DelegateCommand : ICommand
        {
            private readonly Action<object> _execute;

            public DelegateCommand (Action<object> execute)
            {
                _execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                // CanExecute always returns true, so there is never a change to report, and
                // handlers are not stored.
                add { }
                remove { }
            }

            public bool CanExecute (object parameter)
            {
                return true;
            }

            public void Execute (object parameter)
            {
                _execute (parameter);
            }
        }
    }
}
