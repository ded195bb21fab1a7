// A sample third-party GDI detector, so that the GDI add/test/setup paths load a real file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using RENDARIO.Applications.GenericInterface.Version2;

namespace SampleDetector
{
    /// <summary>
    /// A secondary electron detector that "sets up" in a few short steps and reports a tile
    /// resolution and field width taken from its custom parameters, or from defaults.
    /// </summary>
    public class SampleSetupActivity : ISetupActivity
    {
        /// <summary>Custom parameter: tile width in pixels.</summary>
        public const string HorizontalResolutionKey = "HorizontalResolution";

        /// <summary>Custom parameter: tile height in pixels.</summary>
        public const string VerticalResolutionKey = "VerticalResolution";

        /// <summary>Custom parameter: tile field width in meters.</summary>
        public const string HorizontalFieldWidthMetersKey = "HorizontalFieldWidthMeters";

        /// <summary>Custom parameter written back: how many setups have succeeded.</summary>
        public const string SetupRunsKey = "SetupRuns";

        private const int DefaultHorizontalResolution = 1024;
        private const int DefaultVerticalResolution = 884;

        /// <summary>Width of the whole scan area, split over the tiles when no width is given.</summary>
        private const double NominalScanWidthMeters = 0.002;

        private const int StepCount = 5;
        private const int StepMilliseconds = 20;

        private readonly object sync = new object();
        private ProjectInfo projectInfo;
        private Dictionary<string, object> customParameters;
        private volatile bool stopRequested;

        /// <summary>Display name of the detector.</summary>
        public string Name
        {
            get { return "Sample Detector"; }
        }

        /// <summary>Maker of the detector plug-in.</summary>
        public string Company
        {
            get { return "Sample Detector Works"; }
        }

        /// <summary>The version of this assembly.</summary>
        public string Version
        {
            get { return this.GetType().Assembly.GetName().Version.ToString(); }
        }

        /// <summary>Kind of detector.</summary>
        public string DetectorType
        {
            get { return "Secondary electron"; }
        }

        /// <summary>
        /// Keeps the project and parameters for Execute and clears any earlier stop request.
        /// </summary>
        public void Initialize(ProjectInfo projectInfo, Dictionary<string, object> customParameters)
        {
            if (projectInfo == null)
            {
                throw new ArgumentNullException("projectInfo");
            }

            lock (this.sync)
            {
                this.projectInfo = projectInfo;
                this.customParameters = customParameters ?? new Dictionary<string, object>();
                this.stopRequested = false;
            }
        }

        /// <summary>Ready once initialized; before that setup must not run.</summary>
        public IDetectorReadyResult IsDetectorReady()
        {
            lock (this.sync)
            {
                if (this.projectInfo == null)
                {
                    return new DetectorReadyResult(
                        DetectorReadyState.NotReadyWontAllowRun, "The sample detector has not been initialized.");
                }
            }

            return new DetectorReadyResult(DetectorReadyState.Ready, string.Empty);
        }

        /// <summary>
        /// Runs the setup in a few short steps. Returns Interrupted if Stop was called, Error if it
        /// was not initialized or a custom parameter is unusable, else Success with the tile
        /// resolution and field width and an incremented "SetupRuns" in a copy of the parameters.
        /// </summary>
        public ISetupActivityResult Execute()
        {
            ProjectInfo project;
            Dictionary<string, object> input;
            lock (this.sync)
            {
                project = this.projectInfo;
                input = this.customParameters;
            }

            if (project == null)
            {
                return new SetupActivityResult(
                    ActivityResult.Error, null, "The sample detector has not been initialized.", null);
            }

            for (int step = 0; step < StepCount; step++)
            {
                if (this.stopRequested)
                {
                    return new SetupActivityResult(
                        ActivityResult.Interrupted, input, "The sample detector setup was stopped.", null);
                }

                Thread.Sleep(StepMilliseconds);
            }

            if (this.stopRequested)
            {
                return new SetupActivityResult(
                    ActivityResult.Interrupted, input, "The sample detector setup was stopped.", null);
            }

            int horizontalResolution;
            int verticalResolution;
            double horizontalFieldWidthMeters;
            int setupRuns;
            try
            {
                horizontalResolution = ReadInt(input, HorizontalResolutionKey, DefaultHorizontalResolution);
                verticalResolution = ReadInt(input, VerticalResolutionKey, DefaultVerticalResolution);
                horizontalFieldWidthMeters = ReadDouble(input, HorizontalFieldWidthMetersKey, DefaultFieldWidth(project));
                setupRuns = ReadInt(input, SetupRunsKey, 0);
            }
            catch (Exception e)
            {
                return new SetupActivityResult(
                    ActivityResult.Error, input, "A custom parameter of the sample detector is invalid: " + e.Message, e);
            }

            if (horizontalResolution <= 0
                || verticalResolution <= 0
                || !(horizontalFieldWidthMeters > 0)
                || double.IsInfinity(horizontalFieldWidthMeters))
            {
                return new SetupActivityResult(
                    ActivityResult.Error, input, "The sample detector resolution and field width must be positive.", null);
            }

            // The caller keeps the returned parameters only on success, so the input is copied.
            Dictionary<string, object> output = new Dictionary<string, object>(input);
            output[SetupRunsKey] = setupRuns + 1;

            SetupActivityResult result = new SetupActivityResult(ActivityResult.Success, output, string.Empty, null);
            result.HorizontalResolution = horizontalResolution;
            result.VerticalResolution = verticalResolution;
            result.HorizontalFieldWidthMeters = horizontalFieldWidthMeters;
            return result;
        }

        /// <summary>Makes a running Execute return Interrupted at its next step.</summary>
        public void Stop()
        {
            this.stopRequested = true;
        }

        /// <summary>The nominal scan width split over the larger of rows and columns.</summary>
        private static double DefaultFieldWidth(ProjectInfo project)
        {
            uint tiles = Math.Max(1u, Math.Max(project.Rows, project.Columns));
            return NominalScanWidthMeters / tiles;
        }

        /// <summary>Reads an integer parameter, or returns the default when it is absent or null.</summary>
        private static int ReadInt(Dictionary<string, object> parameters, string key, int defaultValue)
        {
            object value;
            if (!parameters.TryGetValue(key, out value) || value == null)
            {
                return defaultValue;
            }

            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Reads a floating-point parameter, or returns the default when it is absent or null.</summary>
        private static double ReadDouble(Dictionary<string, object> parameters, string key, double defaultValue)
        {
            object value;
            if (!parameters.TryGetValue(key, out value) || value == null)
            {
                return defaultValue;
            }

            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
