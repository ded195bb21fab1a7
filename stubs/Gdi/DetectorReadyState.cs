// Stand-in for the maker's GDI Version2 interface library: detector readiness states.
namespace RENDARIO.Applications.GenericInterface.Version2
{
    /// <summary>
    /// How ready a detector is for setup.
    /// </summary>
    public enum DetectorReadyState
    {
        /// <summary>Ready to run.</summary>
        Ready,

        /// <summary>Not ready, but setup may still be run.</summary>
        NotReadyAllowRun,

        /// <summary>Not ready, and setup must not be run.</summary>
        NotReadyWontAllowRun
    }
}
