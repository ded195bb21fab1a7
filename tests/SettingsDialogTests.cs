/*
 * Covers the tile-preview, image-grab and options dialogs and the settings they write. Preview
 * settings hold one XtAcquisitionParameters per beam; the Preview helper fetches it with Single,
 * so every test that picks a beam also asserts there is exactly one entry for it. Dialog edits
 * land directly in those shared objects, while out-of-range values throw ValidationException and
 * leave the stored value unchanged. The options tests cover the navigation-camera, degauss,
 * acquisition-time and settle-delay settings, and the stage alignment offset shown in degrees.
 */
using System;
using System.Globalization;
using System.Linq;
using Angle = Rendario.Applications.Perseus.Base.Types.Angle;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.Perseus.Plugin.XT.ViewModels;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;

namespace XtPluginTests
{
    public class SettingsDialogTests
    {
        [Fact]
        public void PreviewSettingsOfferEachBeamsResolutionsAndKeepOneEntryPerBeam()
        {
            var test = new TestHost();
            var settings = test.Plugin.AppSettings;
            var manager = test.Plugin.MicroscopeManager;
            // A fresh host starts with one preview entry per beam, both at 1024x884 and 500 ns.
            Assert.Equal(2, settings.PreviewSettings.Count);
            Assert.All(settings.PreviewSettings, preview =>
            {
                Assert.Equal(new ScanResolution(1024, 884), preview.ScanResolution);
                Assert.Equal(new Dwell("500 ns"), preview.DwellTime);
            });

            var dialog = new XtTilePreviewSettingsViewModel(manager, settings);

            Assert.True(dialog.IonBeamSettings.Enabled && dialog.ElectronBeamSettings.Enabled);
            // The ion list equals the manager's, while the electron list omits the 4096x4096 the
            // manager offers for that beam.
            Assert.Equal(manager.GetAvailableResolutions(BeamType.Ion), dialog.IonBeamSettings.AvailableResolutions);
            Assert.Contains(new ScanResolution(4096, 4096), manager.GetAvailableResolutions(BeamType.Electron));
            Assert.DoesNotContain(new ScanResolution(4096, 4096), dialog.ElectronBeamSettings.AvailableResolutions);
            dialog.ElectronBeamSettings.ScanResolution = new ScanResolution(2048, 1768);
            // Picking a resolution in the dialog writes it into the shared preview entry at once,
            // with no OK step.
            Assert.Equal(new ScanResolution(2048, 1768), Preview(settings, BeamType.Electron).ScanResolution);
        }

        [Fact]
        public void MissingPreviewSettingIsAddedOnlyForItsBeam()
        {
            var settings = new XtAppSettings();
            var ion = new XtAcquisitionParameters { BeamType = BeamType.Ion, ScanResolution = new ScanResolution(512, 442) };
            settings.PreviewSettings.Add(ion);

            // Calling twice shows the step is idempotent: the existing ion entry is kept as the
            // same object with its 512x442, and only an electron entry at the default 1024x884 is
            // added.
            XtTilePreviewSettingsViewModel.EnsurePreviewSettingsExist(settings);
            XtTilePreviewSettingsViewModel.EnsurePreviewSettingsExist(settings);

            Assert.Equal(2, settings.PreviewSettings.Count);
            Assert.Same(ion, Preview(settings, BeamType.Ion));
            Assert.Equal(new ScanResolution(512, 442), ion.ScanResolution);
            Assert.Equal(new ScanResolution(1024, 884), Preview(settings, BeamType.Electron).ScanResolution);
        }

        [Fact]
        public void ImageGrabSettingsStoreDwellFrom50NsTo1MsAndFramesFrom1To256()
        {
            var test = new TestHost();
            var electron = Preview(test.Plugin.AppSettings, BeamType.Electron);
            var grab = new XtTilePreviewSettingsViewModel(test.Plugin.MicroscopeManager, test.Plugin.AppSettings).ElectronBeamSettings;

            grab.DwellTime = new Dwell(2, TimeUnit.MicroSeconds);
            grab.NumberOfFrames = 4;
            Assert.Equal(new Dwell(2, TimeUnit.MicroSeconds), electron.DwellTime);
            Assert.Equal(4, electron.NumberOfFrames);

            // Both limits are inclusive: 49 ns and 1.001 ms are refused while 50 ns and 1 ms are
            // stored; frames 0 and 257 are refused while 256 and 1 are stored.
            Assert.Throws<ValidationException>(() => grab.DwellTime = new Dwell(49, TimeUnit.NanoSeconds));
            Assert.Throws<ValidationException>(() => grab.DwellTime = new Dwell(1.001, TimeUnit.MilliSeconds));
            Assert.Throws<ValidationException>(() => grab.NumberOfFrames = 0);
            Assert.Throws<ValidationException>(() => grab.NumberOfFrames = 257);
            // The refused edits leave the previously stored 2 µs and 4 frames in place.
            Assert.Equal(new Dwell(2, TimeUnit.MicroSeconds), electron.DwellTime);
            Assert.Equal(4, electron.NumberOfFrames);

            grab.DwellTime = new Dwell(50, TimeUnit.NanoSeconds);
            grab.NumberOfFrames = 256;
            Assert.Equal(new Dwell(50, TimeUnit.NanoSeconds), electron.DwellTime);
            grab.DwellTime = new Dwell(1, TimeUnit.MilliSeconds);
            grab.NumberOfFrames = 1;
            Assert.Equal(new Dwell(1, TimeUnit.MilliSeconds), electron.DwellTime);
            Assert.Equal(1, electron.NumberOfFrames);
        }

        [Fact]
        public void OptionsPageWritesNavCamDegaussAndAcquisitionTimeSettings()
        {
            var test = new TestHost();
            var settings = test.Plugin.AppSettings;
            // Marking the navigation image aligned gives the clear command something to clear;
            // afterwards the flag is false and the command is disabled.
            test.Host.ImageData.NavigationImageAligned = true;
            var options = new XtOptionsViewModel(test.Plugin.MicroscopeManager, settings, test.Host.Services);
            Assert.True(options.NavCamIsExternalEnabled);

            options.NavCamIsExternal = true;
            options.WorkingDistanceUseDegauss = true;
            options.CriticalTileAcquisitionTime = TimeSpan.FromHours(2);
            options.DisplayCriticalAcquisitionTimeWarning = false;
            options.StageSettleDelay = 5;
            options.ClearNavCamAlignmentCommand.Execute(null);

            Assert.True(settings.NavCamIsExternal.Value);
            Assert.True(settings.WorkingDistanceUseDegauss);
            Assert.Equal(TimeSpan.FromHours(2), settings.CriticalTileAcquisitionTime);
            Assert.False(settings.DisplayCriticalAcquisitionTimeWarning);
            Assert.Equal(5f, settings.StageSettleDelay);
            Assert.False(test.Host.ImageData.NavigationImageAligned);
            Assert.False(options.ClearNavCamAlignmentEnabled);
        }

        [Fact]
        public void SettleDelayOutside0To600IsRefusedAndDisablesOkUntilAValidValue()
        {
            var test = new TestHost();
            var options = new XtOptionsViewModel(test.Plugin.MicroscopeManager, test.Plugin.AppSettings, test.Host.Services);
            // Both 600 and 0 are accepted, so the range is inclusive at each end.
            options.StageSettleDelay = 600;
            options.StageSettleDelay = 0;

            // A refused value throws and also disables OK until a valid value is entered; the
            // stored delay stays at the last accepted 0.
            Assert.Throws<ValidationException>(() => options.StageSettleDelay = 700);
            Assert.False(options.OKEnabled);
            Assert.Throws<ValidationException>(() => options.StageSettleDelay = -1);
            Assert.Equal(0f, test.Plugin.AppSettings.StageSettleDelay);

            options.StageSettleDelay = 2;
            Assert.True(options.OKEnabled);
        }

        [Fact]
        public void StageAlignmentOffsetShowsInDegreesAndClears()
        {
            var test = new TestHost();
            var manager = test.Plugin.MicroscopeManager;
            // π/4 radians is stored, and the page must show 45, parsed with the invariant culture
            // and compared to 9 decimal places.
            manager.SetStageRotationCalibrationOffset(BeamType.Electron, Angle.FromRadians(Math.PI / 4));
            var options = new XtOptionsViewModel(manager, test.Plugin.AppSettings, test.Host.Services);

            Assert.Equal(45, double.Parse(options.StageAlignmentValue, CultureInfo.InvariantCulture), 9);
            Assert.True(options.ClearStageAlignmentValueCommand.CanExecute(null));

            // Clearing empties the shown value, disables the command and resets the manager's
            // offset to Angle.Empty.
            options.ClearStageAlignmentValueCommand.Execute(null);

            Assert.Equal(string.Empty, options.StageAlignmentValue);
            Assert.False(options.ClearStageAlignmentValueCommand.CanExecute(null));
            Assert.Equal(Angle.Empty, manager.GetStageRotationCalibrationOffset(BeamType.Electron));

            // Without a manager the page shows an empty value and the clear command cannot run,
            // and nothing throws.
            var withoutMicroscope = new XtOptionsViewModel(null, test.Plugin.AppSettings, test.Host.Services);
            Assert.Equal(string.Empty, withoutMicroscope.StageAlignmentValue);
            Assert.False(withoutMicroscope.ClearStageAlignmentValueCommand.CanExecute(null));
        }

        /// <summary>
        /// Single throws when a beam has no preview entry or more than one, so each caller also
        /// checks that there is exactly one.
        /// </summary>
        private static XtAcquisitionParameters Preview(XtAppSettings settings, BeamType beamType)
        {
            return settings.PreviewSettings.Single(preview => preview.BeamType == beamType);
        }
    }
}
