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
        /// Loads the assembly at the path and creates its setup activity.
        /// </summary>
        /// <exception cref="ArgumentException">The path is null or empty.</exception>
        /// <exception cref="FileNotFoundException">No file is at the path.</exception>
        /// <exception cref="BadImageFormatException">The file is not an assembly.</exception>
        /// <exception cref="InvalidOperationException">The assembly holds no usable setup activity.</exception>
        public ISetupActivity CreateSetupActivity(string assemblyPath)
        {
            if (string.IsNullOrEmpty(assemblyPath))
            {
                throw new ArgumentException("No GDI assembly path was given.", "assemblyPath");
            }

            string fullPath = Path.GetFullPath(assemblyPath);
            if (!File.Exists(fullPath))
            {
                throw new FileNotFoundException("The GDI assembly '" + fullPath + "' was not found.", fullPath);
            }

            Assembly assembly = Assembly.LoadFrom(fullPath);
            Type activityType = this.FindActivityType(assembly);
            if (activityType == null)
            {
                throw new InvalidOperationException(
                    "The assembly '" + fullPath + "' contains no public class implementing "
                    + typeof(ISetupActivity).FullName + ".");
            }

            try
            {
                return (ISetupActivity)Activator.CreateInstance(activityType);
            }
            catch (MissingMethodException e)
            {
                throw new InvalidOperationException(
                    "The GDI class '" + activityType.FullName + "' in '" + fullPath
                    + "' has no public parameterless constructor.", e);
            }
            catch (TargetInvocationException e)
            {
                throw new InvalidOperationException(
                    "The GDI class '" + activityType.FullName + "' in '" + fullPath
                    + "' threw while being created: " + e.InnerException.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Returns the first public, non-abstract, non-generic class implementing
        /// <see cref="ISetupActivity"/>, or null.
        /// </summary>
        private Type FindActivityType(Assembly assembly)
        {
            foreach (Type type in assembly.GetExportedTypes())
            {
                if (type.IsClass
                    && !type.IsAbstract
                    && !type.ContainsGenericParameters
                    && typeof(ISetupActivity).IsAssignableFrom(type))
                {
                    return type;
                }
            }

            return null;
        }
    }
}
