// Stand-in for the maker's Rendario.Common.Metadata library: the kinds of beam.
namespace Rendario.Common.Metadata
{
    /// <summary>
    /// The beam an image or setting belongs to.
    /// </summary>
    public enum BeamType
    {
        Electron,
        Ion,
        SEMColumn,
        Negative
    }
}
