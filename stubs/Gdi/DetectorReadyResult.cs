// Stand-in for the maker's GDI Version2 interface library: the plain detector-ready result class.
namespace RENDARIO.Applications.GenericInterface.Version2
{
    /// <summary>
    /// A plain <see cref="IDetectorReadyResult"/>.
    /// </summary>
    public class DetectorReadyResult : IDetectorReadyResult
    {
        private readonly DetectorReadyState detectorReadyState;
        private readonly string messageString;

        /// <summary>Creates a result with the given state and message.</summary>
        public DetectorReadyResult(DetectorReadyState detectorReadyState, string messageString)
        {
            this.detectorReadyState = detectorReadyState;
            this.messageString = messageString;
        }

        /// <summary>The readiness state.</summary>
        public DetectorReadyState DetectorReadyState
        {
            get { return this.detectorReadyState; }
        }

        /// <summary>Why the detector is not ready; may be empty when it is.</summary>
        public string MessageString
        {
            get { return this.messageString; }
        }
    }
}
