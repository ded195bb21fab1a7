/*
 * Prepares the tile preview settings for the ion and electron beams. EnsurePreviewSettingsExist
 * adds a default entry for each beam to the shared settings when one is missing. The constructor
 * then wraps the first entry of each beam type in an editor view model. Only beams the microscope
 * reports as available get a resolution list and are enabled.
 */
using System.Collections.Generic;
using System.Linq;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;

namespace Rendario.Applications.Perseus.Plugin.XT.ViewModels
{
    public class XtTilePreviewSettingsViewModel : ViewModelBase
    {
        public static void EnsurePreviewSettingsExist(XtAppSettings xtAppSettings)
        {
            XtAcquisitionParameters ionPreview = null;
            foreach (var settings in xtAppSettings.PreviewSettings)
                if (settings.BeamType == BeamType.Ion)
                { ionPreview = settings; break; }
            if (ionPreview == null)
            {
                // Defaults for a missing beam are 1024 by 884 pixels at a 500 ns dwell; entries
                // that already exist are left untouched.
                ionPreview = new XtAcquisitionParameters { BeamType = BeamType.Ion, ScanResolution = new ScanResolution(1024, 884), DwellTime = new Dwell("500 ns") };
                xtAppSettings.PreviewSettings.Add(ionPreview);
            }

            XtAcquisitionParameters electronPreview = null;
            foreach (var settings in xtAppSettings.PreviewSettings)
                if (settings.BeamType == BeamType.Electron)
                { electronPreview = settings; break; }
            if (electronPreview == null)
            {
                electronPreview = new XtAcquisitionParameters { BeamType = BeamType.Electron, ScanResolution = new ScanResolution(1024, 884), DwellTime = new Dwell("500 ns") };
                xtAppSettings.PreviewSettings.Add(electronPreview);
            }
        }

        /// <summary>
        /// The lookups find the same entries EnsurePreviewSettingsExist creates, and the first
        /// entry of each beam type is the one the editors change in place.
        /// </summary>
        public XtTilePreviewSettingsViewModel(IXtMicroscopeManager xtMicroscopeManager, XtAppSettings xtAppSettings)
        {
            XtAcquisitionParameters ionPreview = null;

            foreach (var settings in xtAppSettings.PreviewSettings)
                if (settings.BeamType == BeamType.Ion)
                { ionPreview = settings; break; }
            IonBeamSettings = new XtImageGrabSettingsViewModel(ionPreview);

            XtAcquisitionParameters electronPreview = null;
            foreach (var settings in xtAppSettings.PreviewSettings)
                if (settings.BeamType == BeamType.Electron)
                { electronPreview = settings; break; }
            ElectronBeamSettings = new XtImageGrabSettingsViewModel(electronPreview);

            if (xtMicroscopeManager.AvailableBeams.Contains(BeamType.Ion))
            {
                IonBeamSettings.AvailableResolutions = xtMicroscopeManager.GetAvailableResolutions(BeamType.Ion);
                IonBeamSettings.Enabled = true;
            }
            if (xtMicroscopeManager.AvailableBeams.Contains(BeamType.Electron))
            {
                // Electron resolutions are filtered to non-square sizes, so 1024 by 884 is kept
                // and 1024 by 1024 is dropped; ion resolutions are passed through unfiltered.
                var resolutions = new List<ScanResolution>();
                foreach (var r in xtMicroscopeManager.GetAvailableResolutions(BeamType.Electron))
                    if (r.Width != r.Height)
                        resolutions.Add(r);

                ElectronBeamSettings.AvailableResolutions = resolutions;
                ElectronBeamSettings.Enabled = true;
            }
        }

        public XtImageGrabSettingsViewModel IonBeamSettings { get; private set; }

        public XtImageGrabSettingsViewModel ElectronBeamSettings { get; private set; }
    }
}
