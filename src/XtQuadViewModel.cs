/*
 * Presents one quad of an acquisition to the view, reading and writing the enabled flag and the
 * stored detector directly on the QuadDefinition. It listens to the shared acquisition parameters
 * for beam type changes. On such a change it swaps the stored detector for the one the new beam
 * uses on this quad. Dispose removes that subscription, since the parameters object otherwise
 * keeps a reference to this view model through its event.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.SAL;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public class XtQuadViewModel : ViewModelBase, IDisposable
    {
        public XtQuadViewModel(IXtMicroscopeManager xtMicroscopeManager, QuadDefinition quadDef, XtAcquisitionParameters xtAcquisitionParameters)
        {
            this.xtMicroscopeManager = xtMicroscopeManager;
            this.quadDef = quadDef;
            this.xtAcquisitionParameters = xtAcquisitionParameters;
            xtAcquisitionParameters.PropertyChanged += xtAcquisitionParameters_PropertyChanged;
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; the event subscription is the only
        /// thing released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            disposed = true;
            if (xtAcquisitionParameters != null)
                xtAcquisitionParameters.PropertyChanged -= xtAcquisitionParameters_PropertyChanged;
        }

        #endregion

        private void xtAcquisitionParameters_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // When the beam type changes on an enabled quad with a stored detector, the detector
            // of the new beam is read and stored in its place.
            if (e.PropertyName == "BeamType" && Enabled && DetectorChecked)
            {
                // If the new beam yields no detector, for example a GDI type with no beam, the
                // stored detector becomes null and the check box reads unchecked.
                quadDef.Detector = ReadDetectorSettings();
                OnPropertyChanged("DetectorChecked");
                OnPropertyChanged("DetectorText");
            }
        }

        /// <summary>
        /// Returns null when there is no manager, it is not connected, or no beam is chosen (a GDI
        /// acquisition type has none).
        /// </summary>
        private Detector ReadDetectorSettings()
        {
            Detector detector = null;
            if ((xtMicroscopeManager != null) && (xtMicroscopeManager.IsConnected) && (xtAcquisitionParameters.BeamType.HasValue))
            {
                // The lookup uses both the beam and this quad's index, so each quad stores its own
                // detector.
                detector = xtMicroscopeManager.GetDetectorSettings(xtAcquisitionParameters.BeamType.Value, quadDef.QuadIndex);
            }
            return detector;
        }

        private const string detectorTextDefault = "Store Detector";

        public string DetectorText 
        { 
            // Shows the stored detector's display name, or the default prompt when none is stored.
            get { return (quadDef != null && quadDef.Detector != null) ? quadDef.Detector.DisplayName() : detectorTextDefault; } 
        }

        public bool DetectorChecked
        {
            get { return (quadDef != null && quadDef.Detector != null); }
            set
            { 
                if ((quadDef != null) && (DetectorChecked != value)) 
                { 
                    if (value) 
                    {
                        // Reading can return null when disconnected or when no beam is chosen. In
                        // that case DetectorChecked stays false even though true was requested,
                        // and raising the notifications anyway lets the view reset the check box.
                        quadDef.Detector = ReadDetectorSettings();
                    } 
                    else 
                    { 
                        quadDef.Detector = null; 
                    } 
                    OnPropertyChanged("DetectorChecked"); 
                    OnPropertyChanged("DetectorText");
                }
            }
        }

        public bool Enabled
        {
            get { return (quadDef != null && quadDef.Enabled); }
            set
            {
                if (quadDef != null && quadDef.Enabled != value)
                {
                    quadDef.Enabled = value;
                    // Disabling a quad also drops its stored detector, and this happens before
                    // Enabled is announced.
                    if (! value)
                    {
                        DetectorChecked = false; 
                    }
                    OnPropertyChanged("Enabled");
                }
            }
        }

        private QuadDefinition quadDef;
        private XtAcquisitionParameters xtAcquisitionParameters;
        private IXtMicroscopeManager xtMicroscopeManager;
        private bool disposed;
    }
}
