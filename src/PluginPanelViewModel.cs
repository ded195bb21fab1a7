/*
 * Gives a plugin panel a close command; executing it only raises the Closed event and leaves the
 * actual closing to subscribers.
 */
using System;
using System.Windows.Input;
using Rendario.Applications.Perseus.Base;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.Interfaces.Services;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public class PluginPanelViewModel : ViewModelBase
    {
        private RelayCommand closeCommand;

        public PluginPanelViewModel(IServiceFactory serviceFactory)
        {
        }
        #region CloseCommand

        public ICommand CloseCommand
        {
            get { return closeCommand ?? (closeCommand = new RelayCommand(param => Close())); }
        }
        private void Close()
        {
            OnClosed();
        }

        public event EventHandler Closed;
        private void OnClosed()
        {
            // Copying the delegate to a local before the null check means a subscriber removed in
            // between cannot cause a call on null.
            EventHandler handler = Closed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion
    }
}
