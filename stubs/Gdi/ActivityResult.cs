// Stand-in for the maker's GDI Version2 interface library: setup outcomes.
namespace RENDARIO.Applications.GenericInterface.Version2
{
    /// <summary>
    /// The outcome of a setup run.
    /// </summary>
    public enum ActivityResult
    {
        /// <summary>Setup completed.</summary>
        Success,

        /// <summary>Setup was stopped before it completed.</summary>
        Interrupted,

        /// <summary>Setup failed.</summary>
        Error
    }
}
