// Stand-in for the maker's GDI Version2 interface library: the answer to "is the detector ready".
namespace RENDARIO.Applications.GenericInterface.Version2
{
    /// <summary>
    /// Whether the detector is ready, with a message explaining why not.
    /// </summary>
    public interface IDetectorReadyResult
    {
        /// <summary>The readiness state.</summary>
        DetectorReadyState DetectorReadyState { get; }

        /// <summary>Why the detector is not ready; may be empty when it is.</summary>
        string MessageString { get; }
    }
}
