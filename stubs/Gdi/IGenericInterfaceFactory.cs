// Stand-in for the maker's GDI factory library: the factory that loads detector plug-ins.
using RENDARIO.Applications.GenericInterface.Version2;

namespace RENDARIO.Applications.GenericInterfaceFactory
{
    /// <summary>
    /// Creates the setup activity of a detector plug-in assembly.
    /// </summary>
    public interface IGenericInterfaceFactory
    {
        /// <summary>
        /// Loads the assembly at the path and returns its setup activity; throws if the file is
        /// missing, is no assembly or holds no setup activity.
        /// </summary>
        ISetupActivity CreateSetupActivity(string assemblyPath);
    }
}
