// The example host: starts the plug-in on the host and microscope stand-ins from stubs/ and shows
// it going: its main view models' state, the toolbar's Preview command, and what the host got.
using System;
using Rendario.Applications.Perseus.Host;
using Rendario.Applications.Perseus.Plugin.Interfaces;
using Rendario.Applications.Perseus.Plugin.XT;
using Rendario.Applications.Perseus.Plugin.XT.Manager;
using Rendario.Applications.SAL;

namespace XtPluginExample
{
    public static class Program
    {
        public static int Main()
        {
            // The host is given the console's reader and writer.
            var host = new PerseusHost(Console.In, Console.Out);
            host.Application.CurrentProject = new Project("Example project");
            var plugin = new XtPlugin(host.Services, new XtMicroscope());

            // Prints the beams the toolbar offers and the one it has selected.
            Console.WriteLine("Beams: {0}; current: {1}", string.Join(", ", plugin.Toolbar.AvailableBeams), plugin.Toolbar.CurrentBeam);
            var controls = plugin.MicroscopeControls;
            // Interlacing and line integration print "n/a" whenever the controls report them
            // disabled, instead of showing a value.
            Console.WriteLine(
                "Live scan ({0}): {1}, dwell {2} ({3} to {4}), {5} frame(s), interlacing {6}, line integration {7}",
                controls.CurrentBeamType,
                controls.ScanResolution,
                controls.Dwell,
                controls.DwellLimits.Min,
                controls.DwellLimits.Max,
                controls.NumberOfFrames,
                controls.ScanInterlacingEnabled ? controls.ScanInterlacing.ToString() : "n/a",
                controls.LineIntegrationEnabled ? controls.LineIntegration.ToString() : "n/a");
            var menu = plugin.MainMenu;
            Console.WriteLine(
                "When done: retract detectors {0}, pump {1}, sleep {2}, beams off {3}",
                menu.RetractDetectorsWhenDone,
                menu.PumpWhenDone,
                menu.MicroscopeSleepWhenDone,
                menu.TurnOffBeamsWhenDone);

            // Prints whether the command could run. Execute below is called either way.
            Console.WriteLine("Preview enabled: {0}", plugin.Toolbar.PreviewCommand.CanExecute(null));
            plugin.Toolbar.PreviewCommand.Execute(null);
            // Lists each job that the host's job director received as preempted.
            foreach (IJob job in host.JobDirector.PreemptedJobs)
            {
                // A job that is not a preview job gives null here, so its position falls back to
                // the text.
                var preview = job as XtPreviewJob;
                Console.WriteLine(
                    "The job director got: {0} \"{1}\", at {2}",
                    job.GetType().Name,
                    job.DisplayName,
                    preview != null && preview.StagePosition.HasValue ? preview.StagePosition.ToString() : "the current stage position");
            }
            // The exit code is 0 only when exactly one job arrived. No job, or two or more, gives
            // 1.
            return host.JobDirector.PreemptedJobs.Count == 1 ? 0 : 1;
        }
    }
}
