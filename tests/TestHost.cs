using System;
using System.IO;
using System.Threading;
using Rendario.Applications.Perseus.Host;
using Rendario.Applications.Perseus.Plugin.XT;
using Rendario.Applications.SAL;

namespace XtPluginTests
{
    /// <summary>
    /// The plug-in as the host starts it, on the host and microscope stand-ins; the user's answers
    /// are read from the given lines and everything shown is written to Output.
    /// </summary>
    public class TestHost
    {
        public TestHost(params string[] answers)
            : this(new XtMicroscope(), true, answers)
        {
        }

        public TestHost(XtMicroscope microscope, bool projectOpen, params string[] answers)
        {
            this.Output = new StringWriter();
            this.Microscope = microscope;
            this.Host = new PerseusHost(new StringReader(string.Join(Environment.NewLine, answers)), TextWriter.Synchronized(this.Output));
            if (projectOpen)
            {
                this.Host.Application.CurrentProject = new Project("Test project");
            }
            this.Plugin = new XtPlugin(this.Host.Services, microscope);
        }

        public StringWriter Output { get; private set; }

        public XtMicroscope Microscope { get; private set; }

        public PerseusHost Host { get; private set; }

        public XtPlugin Plugin { get; private set; }

        public string Text
        {
            get { return this.Output.ToString(); }
        }

        /// <summary>
        /// Waits for work the plug-in hands to another thread; false after five seconds.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
