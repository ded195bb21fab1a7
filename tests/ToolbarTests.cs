using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Xunit;

namespace XtPluginTests
{
    public class ToolbarTests
    {
        [Fact]
        public void PreviewHandsTheJobDirectorAPreviewJob()
        {
            var test = new TestHost();

            // A toolbar preview has no clicked spot, so the job is expected to carry acquisition
            // parameters but no stage position.
            test.Plugin.Toolbar.PreviewCommand.Execute(null);

            // The preview must be the single preempted job, not one placed in the ordinary queue.
            var job = Assert.IsType<XtPreviewJob>(Assert.Single(test.Host.JobDirector.PreemptedJobs));
            Assert.NotNull(job.AcquisitionParameters);
            Assert.Null(job.StagePosition);
        }

        [Fact]
        public void CommandsAreEnabledOnlyConnectedUnlockedInactiveWithAProject()
        {
            var test = new TestHost();
            var toolbar = test.Plugin.Toolbar;
            Assert.True(toolbar.PreviewCommand.CanExecute(null));
            Assert.True(toolbar.ImportNavCamCommand.CanExecute(null));

            // The host's pending dispatcher work is run with DoEvents after each state change, so
            // the assertions see the toolbar after it has handled that change.
            test.Microscope.IsConnected = false;
            test.Host.Dispatcher.DoEvents();
            Assert.False(toolbar.PreviewCommand.CanExecute(null));
            Assert.False(toolbar.ImportNavCamCommand.CanExecute(null));
            Assert.False(toolbar.CurrentBeamEnabled);
            test.Microscope.IsConnected = true;
            test.Host.Dispatcher.DoEvents();
            Assert.True(toolbar.PreviewCommand.CanExecute(null));

            test.Host.SystemLock.IsLocked = true;
            test.Host.Dispatcher.DoEvents();
            Assert.False(toolbar.PreviewCommand.CanExecute(null));
            Assert.False(toolbar.CurrentBeamEnabled);
            test.Host.SystemLock.IsLocked = false;
            test.Host.Dispatcher.DoEvents();
            Assert.True(toolbar.CurrentBeamEnabled);

            // A queued but unstarted acquisition already disables Preview yet leaves Nav-Cam
            // import enabled; import is disabled only after TryStart starts the job.
            test.Host.JobDirector.QueueJob(new XtTileSetAcquistionJob { DisplayName = "Acquire" });
            test.Host.Dispatcher.DoEvents();
            Assert.False(toolbar.PreviewCommand.CanExecute(null));
            Assert.True(toolbar.ImportNavCamCommand.CanExecute(null));
            test.Host.JobDirector.TryStart();
            test.Host.Dispatcher.DoEvents();
            Assert.False(toolbar.ImportNavCamCommand.CanExecute(null));

            // With no open project Preview is disabled, and a microscope without a Nav-Cam
            // disables import, even when it is connected and unlocked.
            Assert.False(new TestHost(new XtMicroscope(), false).Plugin.Toolbar.PreviewCommand.CanExecute(null));
            Assert.False(new TestHost(new XtMicroscope { HasNavCam = false }, true).Plugin.Toolbar.ImportNavCamCommand.CanExecute(null));
        }

        [Fact]
        public void BeamChosenInTheToolbarAndOnTheMicroscopeStayInStep()
        {
            var test = new TestHost();
            var toolbar = test.Plugin.Toolbar;
            Assert.Equal(new[] { BeamType.Electron, BeamType.Ion }, System.Linq.Enumerable.ToArray(toolbar.AvailableBeams));
            Assert.True(toolbar.CurrentBeamVisible);

            toolbar.CurrentBeam = BeamType.Ion;
            Assert.Equal(BeamType.Ion, test.Microscope.CurrentBeam);

            test.Microscope.CurrentBeam = BeamType.Electron;
            Assert.Equal(BeamType.Electron, toolbar.CurrentBeam);

            // While the microscope is disconnected, setting the toolbar's beam does not reach the
            // microscope, which stays on Electron.
            test.Microscope.IsConnected = false;
            toolbar.CurrentBeam = BeamType.Ion;
            Assert.Equal(BeamType.Electron, test.Microscope.CurrentBeam);

            // A new toolbar takes its starting beam from the microscope and does not push its own
            // choice onto it.
            var onIon = new XtMicroscope { CurrentBeam = BeamType.Ion };
            Assert.Equal(BeamType.Ion, new TestHost(onIon, true).Plugin.Toolbar.CurrentBeam);
            Assert.Equal(BeamType.Ion, onIon.CurrentBeam);
        }

        [Fact]
        public void NavCamImportAsksOnceAndAddsTheImageWhileTheWorkingDialogShows()
        {
            // The single scripted answer "n" can answer the Nav-Cam location question only once,
            // so the second import must not ask it again.
            var test = new TestHost("n");
            var import = test.Plugin.Toolbar.ImportNavCamCommand;

            import.Execute(null);

            // The answer is stored in the application settings, and "n" gives NavCamIsExternal
            // false.
            Assert.False(test.Plugin.AppSettings.NavCamIsExternal.Value);
            Assert.True(TestHost.WaitUntil(() => test.Text.Contains("[Working] Please wait: closed")));
            string text = test.Text;
            // Comparing positions in Output shows that the working dialog opened before the image
            // was added and closed after it.
            int opened = text.IndexOf("[Working] Please wait: Importing NavCam image");
            int added = text.IndexOf("[Project] image added to NavCam");
            int closed = text.IndexOf("[Working] Please wait: closed");
            Assert.True(opened >= 0 && opened < added && added < closed);
            Assert.Single(test.Host.ImageData.Images);

            import.Execute(null);
            Assert.True(TestHost.WaitUntil(() => test.Host.ImageData.Images.Count == 2));
            // Splitting on the question and subtracting one counts how often it was asked; text
            // holding the question once splits into two pieces, giving 1.
            Assert.Equal(1, test.Text.Split(new[] { "Is the Nav-Cam mounted on the chamber door?" }, System.StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void NavCamOnTheDoorNeedsAVentedChamberAndTheStandardOneAPumpedChamber()
        {
            var door = new TestHost("y");
            door.Plugin.Toolbar.ImportNavCamCommand.Execute(null);
            Assert.True(door.Plugin.AppSettings.NavCamIsExternal.Value);
            Assert.Contains("Please vent the chamber first.", door.Text);

            var standard = new TestHost("n");
            standard.Microscope.ChamberVented = true;
            standard.Plugin.Toolbar.ImportNavCamCommand.Execute(null);
            Assert.Contains("System is not ready to acquire Nav-Cam image.", standard.Text);

            // Once the chamber is vented, the door import goes on and adds one image, while the
            // standard host, refused because its chamber was vented, adds none.
            door.Microscope.ChamberVented = true;
            door.Plugin.Toolbar.ImportNavCamCommand.Execute(null);
            Assert.True(TestHost.WaitUntil(() => door.Host.ImageData.Images.Count == 1));
            Assert.Empty(standard.Host.ImageData.Images);
        }
    }
}
