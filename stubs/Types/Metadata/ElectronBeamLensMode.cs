// Stand-in for the maker's Rendario.Common.Metadata library: electron beam lens modes.
namespace Rendario.Common.Metadata
{
    /// <summary>
    /// The lens mode of the electron beam.
    /// </summary>
    public enum ElectronBeamLensMode
    {
        Field
    }
}
