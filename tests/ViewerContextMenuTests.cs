/*
 * Checks the viewer's right-click preview menu. The click text handed to its commands is parsed
 * into a stage position and an optional width, and each valid click becomes one preempted
 * XtPreviewJob. The preset widths follow the current beam's HFW limits, so the tests change the
 * beam or its limits and run Dispatcher.DoEvents before reading the list again.
 */
using System.Linq;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.Perseus.Plugin.XT.ViewModels;
using Rendario.Applications.SAL;
using Rendario.Common.Metadata;
using Rendario.Types;
using Xunit;

namespace XtPluginTests
{
    public class ViewerContextMenuTests
    {
        [Fact]
        public void PreviewHereHandsAPreviewJobAtTheClickedSpotWithItsWidth()
        {
            var test = new TestHost();
            var command = test.Plugin.ViewerContextMenu.PreviewHereCommand;
            // A running acquisition disables the command; it is enabled again only after the job
            // is stopped, the queue is cleared and DoEvents has run.
            Assert.True(command.CanExecute(null));
            test.Host.JobDirector.QueueJob(new XtTileSetAcquistionJob { DisplayName = "Acquire" });
            test.Host.JobDirector.TryStart();
            test.Host.Dispatcher.DoEvents();
            Assert.False(command.CanExecute(null));
            test.Host.JobDirector.SetRunning(false);
            test.Host.JobDirector.ClearQueue();
            test.Host.Dispatcher.DoEvents();
            Assert.True(command.CanExecute(null));

            // The text is "x;y;width" with x and y in metres, so 0.001;0.002 gives a stage
            // position of 1 mm by 2 mm with no rotation.
            command.Execute("0.001;0.002;50 µm");

            var job = Assert.IsType<XtPreviewJob>(Assert.Single(test.Host.JobDirector.PreemptedJobs));
            Assert.Equal(0.001, job.StagePosition.Value.X.Meters, 6);
            Assert.Equal(0.002, job.StagePosition.Value.Y.Meters, 6);
            Assert.Null(job.StagePosition.Value.R);
            Assert.Equal(new Length(50, LinearUnit.Micrometers), job.AcquisitionParameters.Hfw);
        }

        [Fact]
        public void PresetWidthsAreThoseWithinTheCurrentBeamsLimitsAndOverrideTheClickWidth()
        {
            var test = new TestHost();
            var menu = test.Plugin.ViewerContextMenu;
            // The electron presets run from 2 to 1000 µm, and on the ion beam the 2 µm and 1000 µm
            // presets fall outside its limits.
            Assert.Equal(new[] { 2.0, 10, 50, 100, 200, 500, 1000 }, Widths(menu));

            test.Microscope.CurrentBeam = BeamType.Ion;
            test.Host.Dispatcher.DoEvents();
            Assert.Equal(new[] { 10.0, 50, 100, 200, 500 }, Widths(menu));

            test.Microscope.GetBeam(BeamType.Ion).HfwLimits = new Limits<Length>(new Length(50, LinearUnit.Micrometers), new Length(0.1, LinearUnit.Millimeters));
            test.Host.Dispatcher.DoEvents();
            // After the ion limits are narrowed to 50 µm to 0.1 mm, only 50 and 100 µm remain, so
            // both ends of the range are kept.
            Assert.Equal(new[] { 50.0, 100 }, Widths(menu));

            // A preset's command uses its own 50 µm width and ignores the 20 µm given in the click
            // text.
            menu.PreviewAvailableHfws[0].PreviewHereCommand.Execute("0.001;0.002;20 µm");
            var job = (XtPreviewJob)Assert.Single(test.Host.JobDirector.PreemptedJobs);
            Assert.Equal(new Length(50, LinearUnit.Micrometers), job.AcquisitionParameters.Hfw);
        }

        [Fact]
        public void ClickTextIsReadWithOrWithoutAWidthAndBadTextHandsOverNothing()
        {
            var noWidth = ViewerContextMenuViewModel.PreviewCommandParameters.Parse("1.5;-2");
            Assert.Equal(1.5, noWidth.MouseClickLocation.X);
            Assert.Equal(-2, noWidth.MouseClickLocation.Y);
            Assert.Null(noWidth.Hfw);
            // A width with a unit is used as given, a bare number is read as micrometres, and an
            // unreadable width leaves Hfw null while the position still parses.
            Assert.Equal(new Length(0.2, LinearUnit.Millimeters), ViewerContextMenuViewModel.PreviewCommandParameters.Parse("1;2;0.2 mm").Hfw);
            Assert.Equal(new Length(50, LinearUnit.Micrometers), ViewerContextMenuViewModel.PreviewCommandParameters.Parse("1;2;50").Hfw);
            Assert.Null(ViewerContextMenuViewModel.PreviewCommandParameters.Parse("1;2;wide").Hfw);
            // Coordinates that are not numbers make Parse return null.
            Assert.Null(ViewerContextMenuViewModel.PreviewCommandParameters.Parse("here;there"));

            var test = new TestHost();
            // Executing the command with such text writes a grab error and hands no job to the
            // director.
            test.Plugin.ViewerContextMenu.PreviewHereCommand.Execute("here;there");
            Assert.Contains("[Error] Error grabbing: Cannot grab preview image", test.Text);
            Assert.Empty(test.Host.JobDirector.PreemptedJobs);
        }

        /// <summary>
        /// Converts each preset to micrometres so that the expected lists can be written as plain
        /// numbers.
        /// </summary>
        private static double[] Widths(ViewerContextMenuViewModel menu)
        {
            return menu.PreviewAvailableHfws.Select(option => option.Length.GetValue(LinearUnit.Micrometers)).ToArray();
        }
    }
}
