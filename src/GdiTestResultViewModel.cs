/*
 * Holds the properties of a tested GDI assembly (company, name, version, type and interface
 * version) as bindable strings, plus a dismiss command assigned from outside. Every setter stores
 * the value and raises PropertyChanged with its own property name only when the new value differs
 * from the stored one, so repeated assignments of the same value notify nothing.
 */
using System.Windows.Input;
using Rendario.Applications.Perseus.Common.ViewModels;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public class GdiTestResultViewModel : ViewModelBase
    {
        private ICommand dismissCommand;
        private string company;
        private string name;
        private string version;
        private string type;
        private string gdiVersion;

        /// <summary>
        /// Unlike the commands in the other view models, this one is not built lazily; it stays
        /// null until a caller assigns it, so a bound button has no action before then.
        /// </summary>
        public ICommand DismissCommand
        {
            get { return dismissCommand; }
            set
            {
                if (dismissCommand != value)
                {
                    dismissCommand = value;
                    OnPropertyChanged("DismissCommand");
                }
            }
        }

        public string Company
        {
            get { return company; }
            set
            {
                if (company != value)
                {
                    company = value;
                    OnPropertyChanged("Company");
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Version
        {
            get { return version; }
            set
            {
                if (version != value)
                {
                    version = value;
                    OnPropertyChanged("Version");
                }
            }
        }

        public string Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// The notification name must match the property name exactly, as for every property here,
        /// or bound views won't refresh.
        /// </summary>
        public string GdiVersion
        {
            get { return gdiVersion; }
            set
            {
                if (gdiVersion != value)
                {
                    gdiVersion = value;
                    OnPropertyChanged("GdiVersion");
                }
            }
        }
    }
}
