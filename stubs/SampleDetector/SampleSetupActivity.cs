// A sample third-party GDI detector, so that the GDI add/test/setup paths load a real file.
using System;
using System.Collections.Generic;
using System.Threading;
using RENDARIO.Applications.GenericInterface.Version2;

namespace SampleDetector
{
    /// <summary>
    /// A secondary electron detector that "sets up" in a few short steps and reports a tile
    /// resolution and a field width that splits its scan area over the project's tiles.
    /// </summary>
    public class SampleSetupActivity : ISetupActivity
    {
        /// <summary>Width of the whole scan area, split over the tiles.</summary>
        private const double NominalScanWidthMeters = 0.002;

        private const int StepCount = 5;
        private const int StepMilliseconds = 20;

        private ProjectInfo projectInfo;
        private Dictionary<string, object> customParameters;
        private volatile bool stopRequested;

        public string Name
        {
            get { return "Sample Detector"; }
        }

        public string Company
        {
            get { return "Sample Detector Works"; }
        }

        /// <summary>The version of this assembly.</summary>
        public string Version
        {
            get { return this.GetType().Assembly.GetName().Version.ToString(); }
        }

        public string DetectorType
        {
            get { return "Secondary electron"; }
        }

        /// <summary>
        /// Keeps the project and parameters for Execute and clears any earlier stop request.
        /// </summary>
        public void Initialize(ProjectInfo projectInfo, Dictionary<string, object> customParameters)
        {
            this.projectInfo = projectInfo;
            this.customParameters = customParameters;
            this.stopRequested = false;
        }

        /// <summary>Ready once initialized; before that setup must not run.</summary>
        public IDetectorReadyResult IsDetectorReady()
        {
            return this.projectInfo == null
                ? new DetectorReadyResult(DetectorReadyState.NotReadyWontAllowRun, "The sample detector has not been initialized.")
                : new DetectorReadyResult(DetectorReadyState.Ready, string.Empty);
        }

        /// <summary>
        /// Runs the setup in a few short steps. Returns Interrupted if Stop was called, else
        /// Success with the tile resolution and the field width of one tile.
        /// </summary>
        public ISetupActivityResult Execute()
        {
            for (int step = 0; step < StepCount; step++)
            {
                Thread.Sleep(StepMilliseconds);
                if (this.stopRequested)
                {
                    return new SetupActivityResult(
                        ActivityResult.Interrupted, this.customParameters, "The sample detector setup was stopped.", null);
                }
            }

            uint tiles = Math.Max(1u, Math.Max(this.projectInfo.Rows, this.projectInfo.Columns));
            SetupActivityResult result = new SetupActivityResult(ActivityResult.Success, this.customParameters, string.Empty, null);
            result.HorizontalResolution = 1024;
            result.VerticalResolution = 884;
            result.HorizontalFieldWidthMeters = NominalScanWidthMeters / tiles;
            return result;
        }

        /// <summary>Makes a running Execute return Interrupted at its next step.</summary>
        public void Stop()
        {
            this.stopRequested = true;
        }
    }
}
