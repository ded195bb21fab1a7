// Stand-in for the maker's GDI Version2 interface library: the setup activity a detector plug-in exposes.
using System.Collections.Generic;

namespace RENDARIO.Applications.GenericInterface.Version2
{
    /// <summary>
    /// A detector plug-in's setup activity: describes the detector, takes the project and custom
    /// parameters, reports readiness and runs (or stops) the setup.
    /// </summary>
    public interface ISetupActivity
    {
        /// <summary>Display name of the detector.</summary>
        string Name { get; }

        /// <summary>Maker of the detector plug-in.</summary>
        string Company { get; }

        /// <summary>Version of the detector plug-in.</summary>
        string Version { get; }

        /// <summary>Kind of detector, e.g. "Secondary electron".</summary>
        string DetectorType { get; }

        /// <summary>Hands the activity the project and the custom parameters of an earlier setup.</summary>
        void Initialize(ProjectInfo projectInfo, Dictionary<string, object> customParameters);

        /// <summary>Tells whether the detector can run the setup now.</summary>
        IDetectorReadyResult IsDetectorReady();

        /// <summary>Runs the setup; blocks until it is done, stopped or failed.</summary>
        ISetupActivityResult Execute();

        /// <summary>Asks a running Execute to stop; it then returns Interrupted.</summary>
        void Stop();
    }
}
