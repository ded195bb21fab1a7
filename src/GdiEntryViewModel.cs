/*
 * Wraps one GdiEntry as a bindable row. Name and AssemblyPath read and write straight through to
 * the entry, and the Remove and Test commands hand the row or its entry back to the owning
 * GdiConfigurationViewModel, which does the work and reports errors.
 */
using System.Windows.Input;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.XT.Manager;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public class GdiEntryViewModel : ViewModelBase
    {
        private readonly GdiEntry entry;
        private readonly GdiConfigurationViewModel configVM;
        private ICommand removeCommand;
        private ICommand testCommand;

        public GdiEntryViewModel(GdiEntry entry, GdiConfigurationViewModel configVM)
        {
            this.entry = entry;
            this.configVM = configVM;
        }

        /// <summary>
        /// Internal so the owner can find the settings entry to remove, while the view sees only
        /// Name and AssemblyPath.
        /// </summary>
        internal GdiEntry GdiEntry
        {
            get
            {
                return entry;
            }
        }

        public string Name
        {
            get { return entry.Name; }
            // Writes to the wrapped entry and raises a change only when the text differs, so
            // assigning the same value is silent.
            set
            {
                if (entry.Name != value)
                {
                    entry.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string AssemblyPath
        {
            get { return entry.AssemblyPath; }
            set
            {
                if (entry.AssemblyPath != value)
                {
                    entry.AssemblyPath = value;
                    OnPropertyChanged("AssemblyPath");
                }
            }
        }

        public ICommand RemoveCommand
        {
            get
            {
                // Built once on first read; it passes this row so the owner can drop it from both
                // the settings and its list.
                return removeCommand = removeCommand ?? new RelayCommand(param => configVM.Remove(this));
            }
        }

        public ICommand TestCommand
        {
            get
            {
                return testCommand = testCommand ?? new RelayCommand(param => configVM.Test(entry));
            }
        }
    }
}
