using System.Reflection;

namespace Scada.Extension
{
    /// <summary>
    /// Finds the classes that implement T: loads module assemblies from a folder, then looks through
    /// every assembly of the app domain.
    /// </summary>
    public class InterfaceModuleLoader<T>
    {
        public static InterfaceModuleLoader<T> Create() => new();

        /// <summary>
        /// Loads the assemblies in the folder whose file names match the pattern; a missing folder
        /// loads nothing.
        /// </summary>
        public InterfaceModuleLoader<T> LoadModuleTypes(string dir, string searchPattern)
        {
            if (Directory.Exists(dir))
            {
                foreach (string fileName in Directory.GetFiles(dir, searchPattern))
                    Assembly.LoadFrom(fileName);
            }
            return this;
        }

        /// <summary>
        /// Gets the public, non-abstract classes implementing T in the app domain's assemblies, the
        /// loaded modules among them, each once.
        /// </summary>
        public List<Type> LoadFromAppDomain() => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(Types)
            .Where(t => t.IsVisible && t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(T).IsAssignableFrom(t))
            .Distinct()
            .ToList();

        /// <summary>
        /// Gets the types of an assembly that load; some of an assembly may need others that are not there.
        /// </summary>
        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
