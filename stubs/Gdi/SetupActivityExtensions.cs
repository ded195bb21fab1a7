// Stand-in for the maker's GDI factory library: extension methods on setup activities.
using RENDARIO.Applications.GenericInterface.Version2;

namespace RENDARIO.Applications.GenericInterfaceFactory
{
    /// <summary>
    /// Extension methods for <see cref="ISetupActivity"/>.
    /// </summary>
    public static class SetupActivityExtensions
    {
        /// <summary>
        /// The version of the GDI interface the activity implements: the assembly version of the
        /// library that defines ISetupActivity (Version2, the one interface version there is).
        /// </summary>
        public static string GdiVersion(this ISetupActivity activity)
        {
            return typeof(ISetupActivity).Assembly.GetName().Version.ToString();
        }
    }
}
