// Stand-in for the maker's GDI factory library: loads a detector plug-in assembly from a file.
using System;
using System.IO;
using System.Reflection;
using RENDARIO.Applications.GenericInterface.Version2;

namespace RENDARIO.Applications.GenericInterfaceFactory
{
    /// <summary>
    /// Loads a detector plug-in assembly and creates the first public, non-abstract class in it
    /// that implements <see cref="ISetupActivity"/>. Every failure throws, which is how callers
    /// reject a bad file.
    /// </summary>
    public class GenericInterfaceFactory : IGenericInterfaceFactory
    {
        /// <summary>
        /// Loads the assembly at the path and creates its setup activity; a file that is no
        /// assembly throws as loading it does.
        /// </summary>
        /// <exception cref="FileNotFoundException">No file is at the path.</exception>
        /// <exception cref="InvalidOperationException">The assembly holds no setup activity.</exception>
        public ISetupActivity CreateSetupActivity(string assemblyPath)
        {
            if (!File.Exists(assemblyPath))
            {
                throw new FileNotFoundException("The GDI assembly '" + assemblyPath + "' was not found.", assemblyPath);
            }

            foreach (Type type in Assembly.LoadFrom(assemblyPath).GetExportedTypes())
            {
                if (type.IsClass && !type.IsAbstract && typeof(ISetupActivity).IsAssignableFrom(type))
                {
                    return (ISetupActivity)Activator.CreateInstance(type);
                }
            }

            throw new InvalidOperationException(
                "The assembly '" + assemblyPath + "' contains no public class implementing "
                + typeof(ISetupActivity).FullName + ".");
        }
    }
}
