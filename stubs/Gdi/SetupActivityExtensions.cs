// Stand-in for the maker's GDI factory library: extension methods on setup activities.
using System;
using RENDARIO.Applications.GenericInterface.Version2;

namespace RENDARIO.Applications.GenericInterfaceFactory
{
    /// <summary>
    /// Extension methods for <see cref="ISetupActivity"/>.
    /// </summary>
    public static class SetupActivityExtensions
    {
        private const string InterfaceNamespacePrefix = "RENDARIO.Applications.GenericInterface.";

        /// <summary>
        /// The version of the GDI interface the activity implements: the assembly version of the
        /// library that defines the ISetupActivity interface its class implements.
        /// </summary>
        public static string GdiVersion(this ISetupActivity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }

            Type implemented = typeof(ISetupActivity);
            foreach (Type candidate in activity.GetType().GetInterfaces())
            {
                // Prefer the newest GDI ISetupActivity interface when a class implements several.
                if (candidate.Name == implemented.Name
                    && candidate.Namespace != null
                    && candidate.Namespace.StartsWith(InterfaceNamespacePrefix, StringComparison.Ordinal)
                    && candidate.Assembly.GetName().Version > implemented.Assembly.GetName().Version)
                {
                    implemented = candidate;
                }
            }

            return implemented.Assembly.GetName().Version.ToString();
        }
    }
}
