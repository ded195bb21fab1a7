// Stand-in for the Perseus common view-model library: the base classes plug-in view models use.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Rendario.Applications.Perseus.Common.ViewModels
{
    /// <summary>
    /// Base of every view model: change notification by property name.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A command that runs a delegate; whether it can run is set from outside.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private bool canExecute = true;

        public RelayCommand(Action<object> execute)
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return this.canExecute;
        }

        public void Execute(object parameter)
        {
            this.execute(parameter);
        }

        /// <summary>
        /// Raises CanExecuteChanged when the value changes.
        /// </summary>
        public void SetCanExecute(bool value)
        {
            if (this.canExecute != value)
            {
                this.canExecute = value;
                EventHandler handler = this.CanExecuteChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Thrown by a setter to reject a value; the binding shows the message.
    /// </summary>
    public class ValidationException : Exception
    {
        public ValidationException(string message)
            : base(message)
        {
        }
    }
}
