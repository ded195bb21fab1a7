/*
 * Drives the plugin's live microscope controls, quad view models and image copy against the
 * microscope object that TestHost exposes. Edits made on the controls reach the beam later, so
 * those checks poll with TestHost.WaitUntil, while changes made on the beam are expected in the
 * controls at once. The quad tests cover when a detector can be stored for a quad and how its text
 * follows the beam type. The last test copies a quad image and reads its size back from the saved
 * TIFF.
 */
using System.Collections.Generic;
using System.IO;
using BitMiracle.LibTiff.Classic;
using Rendario.Applications.Perseus.Common.ViewModels;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.Perseus.Plugin.XT.ViewModels;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Imaging.IO;
using Rendario.Types;
using Xunit;

namespace XtPluginTests
{
    public class MicroscopeTests
    {
        [Fact]
        public void LiveControlsShowTheCurrentBeamSendEditsAndFollowTheMicroscope()
        {
            var test = new TestHost();
            var controls = test.Plugin.MicroscopeControls;
            var beam = test.Microscope.GetBeam(BeamType.Electron);
            Assert.Equal(BeamType.Electron, controls.CurrentBeamType);
            Assert.Equal(beam.ScanResolution, controls.ScanResolution);
            Assert.Equal(beam.DwellTime, controls.Dwell);
            Assert.True(controls.IsEditable);

            controls.ScanResolution = new ScanResolution(2048, 1768);
            controls.Dwell = new Dwell(3, TimeUnit.MicroSeconds);
            controls.NumberOfFrames = 4;
            controls.ScanInterlacing = 2;
            controls.LineIntegration = 3;
            // Control edits are polled, not checked at once, because they reach the beam
            // asynchronously.
            Assert.True(TestHost.WaitUntil(() =>
                beam.ScanResolution.Equals(new ScanResolution(2048, 1768)) &&
                beam.DwellTime == new Dwell(3, TimeUnit.MicroSeconds) &&
                beam.NumberOfFrames == 4 && beam.ScanInterlacing == 2 && beam.LineIntegration == 3));

            // A change on the current beam shows in the controls immediately, while a frame count
            // set on the ion beam, which is not current, leaves the controls at 4.
            beam.DwellTime = new Dwell(10, TimeUnit.MicroSeconds);
            test.Microscope.GetBeam(BeamType.Ion).NumberOfFrames = 8;
            Assert.Equal(new Dwell(10, TimeUnit.MicroSeconds), controls.Dwell);
            Assert.Equal(4u, controls.NumberOfFrames);
        }

        [Fact]
        public void LiveControlsRefuseValuesOutsideTheBeamsLimits()
        {
            var test = new TestHost();
            var controls = test.Plugin.MicroscopeControls;

            // The electron dwell range starts at 25 ns, accepted below, and ends under 26 ms; line
            // integration refuses 0 and 256, and interlacing refuses 9.
            Assert.Throws<ValidationException>(() => controls.Dwell = new Dwell(24, TimeUnit.NanoSeconds));
            Assert.Throws<ValidationException>(() => controls.Dwell = new Dwell(26, TimeUnit.MilliSeconds));
            Assert.Throws<ValidationException>(() => controls.ScanInterlacing = 9);
            Assert.Throws<ValidationException>(() => controls.LineIntegration = 0);
            Assert.Throws<ValidationException>(() => controls.LineIntegration = 256);
            // Refused values throw ValidationException and leave the controls at their previous
            // value of 1.
            Assert.Equal(1, controls.ScanInterlacing);
            Assert.Equal(1, controls.LineIntegration);

            controls.Dwell = new Dwell(25, TimeUnit.NanoSeconds);
            Assert.True(TestHost.WaitUntil(() => test.Microscope.GetBeam(BeamType.Electron).DwellTime == new Dwell(25, TimeUnit.NanoSeconds)));
        }

        [Fact]
        public void BeamSwitchReloadsEveryLiveSetting()
        {
            var test = new TestHost();
            var controls = test.Plugin.MicroscopeControls;
            var ion = test.Microscope.GetBeam(BeamType.Ion);
            ion.ScanResolution = new ScanResolution(512, 442);
            ion.DwellTime = new Dwell(300, TimeUnit.NanoSeconds);

            // Switching the microscope's current beam must reload the limits and lists for the new
            // beam, not only its values.
            test.Microscope.CurrentBeam = BeamType.Ion;

            Assert.Equal(BeamType.Ion, controls.CurrentBeamType);
            Assert.Equal(new ScanResolution(512, 442), controls.ScanResolution);
            Assert.Equal(new Dwell(300, TimeUnit.NanoSeconds), controls.Dwell);
            Assert.Equal(ion.DwellTimeLimits, controls.DwellLimits);
            Assert.Equal(ion.DwellTimes, controls.DwellList);
            Assert.Equal(ion.LineIntegrationLimits, controls.LineIntegrationLimits);
            Assert.False(controls.ScanInterlacingEnabled);
            // The ion beam refuses 50 ns, so the dwell limits were swapped along with the values.
            Assert.Throws<ValidationException>(() => controls.Dwell = new Dwell(50, TimeUnit.NanoSeconds));
        }

        [Fact]
        public void StoringAQuadsDetectorShowsItsName()
        {
            var test = new TestHost();
            var parameters = new XtAcquisitionParameters { BeamType = BeamType.Electron };
            var quad = new XtQuadViewModel(test.Plugin.MicroscopeManager, parameters.Quads[0], parameters);
            // With nothing stored the text is a prompt; checking stores the current beam's
            // detector and shows its DisplayName, e.g. SE at quad index 0 gives "SE (Quad 1)".
            Assert.Equal("Store Detector", quad.DetectorText);

            quad.DetectorChecked = true;
            Assert.Equal("SE (Quad 1)", quad.DetectorText);
            Assert.Equal("SE", parameters.Quads[0].Detector.Name);

            // The text follows a later change of the parameters' beam type, here to the ion beam's
            // SI detector.
            parameters.BeamType = BeamType.Ion;
            Assert.Equal("SI (Quad 1)", quad.DetectorText);

            // Disabling the quad also unchecks its detector and restores the prompt text.
            quad.Enabled = false;
            Assert.False(quad.DetectorChecked);
            Assert.Equal("Store Detector", quad.DetectorText);
        }

        [Fact]
        public void NoDetectorIsStoredForAQuadShowingNoneOrWhileDisconnected()
        {
            var test = new TestHost();
            var parameters = new XtAcquisitionParameters { BeamType = BeamType.Electron };
            var emptyQuad = new XtQuadViewModel(test.Plugin.MicroscopeManager, parameters.Quads[2], parameters);
            // The test expects the third quad to have no detector to store, so the check falls
            // back to false.
            emptyQuad.DetectorChecked = true;
            Assert.False(emptyQuad.DetectorChecked);

            // While disconnected, checking is refused even for the first quad, which stores a
            // detector when connected.
            test.Microscope.IsConnected = false;
            var quad = new XtQuadViewModel(test.Plugin.MicroscopeManager, parameters.Quads[0], parameters);
            quad.DetectorChecked = true;
            Assert.False(quad.DetectorChecked);
        }

        [Fact]
        public void QuadsStoreNoDetectorWithoutABeamAndTheirChangesReachTheParameters()
        {
            var test = new TestHost();
            var parameters = new XtAcquisitionParameters { BeamType = BeamType.Electron };
            var quad1 = new XtQuadViewModel(test.Plugin.MicroscopeManager, parameters.Quads[0], parameters);
            var quad2 = new XtQuadViewModel(test.Plugin.MicroscopeManager, parameters.Quads[1], parameters);

            // Without a beam type there is no detector to look up, so the check stays false.
            parameters.BeamType = null;
            quad1.DetectorChecked = true;
            Assert.False(quad1.DetectorChecked);

            var changes = new List<string>();
            parameters.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            // Enabling a quad must raise exactly one PropertyChanged on the parameters, named
            // Quads.
            quad2.Enabled = true;
            Assert.Equal(new[] { "Quads" }, changes);
        }

        [Fact]
        public void QuadImageIsCopiedAtTheQuadsResolutionAndSavedAsTiff()
        {
            var test = new TestHost();
            var manager = test.Plugin.MicroscopeManager;
            string path = Path.GetTempFileName();

            // The image copied for index 1 must be 1024 x 884 pixels before it is saved.
            using (var image = manager.CopyImageFromXTUI(this, 1, false))
            {
                Assert.Equal(1024, image.Width);
                Assert.Equal(884, image.Height);
                AdornedImageIO.Save(path, image);
            }

            // Reading the file back with LibTiff shows that the saved TIFF itself records the same
            // width and height, not only the image in memory.
            using (Tiff tiff = Tiff.Open(path, "r"))
            {
                Assert.Equal(1024, tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                Assert.Equal(884, tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt());
            }
            // Index 3 is expected to yield null rather than an image or an exception.
            Assert.Null(manager.CopyImageFromXTUI(this, 3, false));
            File.Delete(path);
        }
    }
}
