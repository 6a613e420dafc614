// Stand-in for Prism's modularity types (Prism is not served here), written from the project's callers.
using System.IO;
using System.Reflection;
using Prism.Ioc;

namespace Prism.Modularity
{
    /// <summary>A part of the application that registers its types, then starts (puts its views into regions).</summary>
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
    }

    /// <summary>The module types that the application loads.</summary>
    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }

        void Initialize();
    }

    /// <summary>A catalog that holds no module unless a subclass finds some.</summary>
    public class ModuleCatalog : IModuleCatalog
    {
        protected List<Type> ModuleTypes { get; } = new List<Type>();

        public IEnumerable<Type> Modules => ModuleTypes;

        public virtual void Initialize()
        {
        }
    }

    /// <summary>Finds the modules in the assemblies (*.dll) of ModulePath: every concrete class that implements IModule.</summary>
    public class DirectoryModuleCatalog : ModuleCatalog
    {
        public string ModulePath { get; set; }

        public override void Initialize()
        {
            if (string.IsNullOrEmpty(ModulePath))
                throw new InvalidOperationException("DirectoryModuleCatalog needs a ModulePath.");
            if (!Directory.Exists(ModulePath))
                throw new DirectoryNotFoundException($"The module folder {ModulePath} does not exist.");

            ModuleTypes.Clear();
            foreach (var file in Directory.GetFiles(ModulePath, "*.dll").OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                var assembly = Load(file);
                if (assembly != null)
                    ModuleTypes.AddRange(LoadableTypes(assembly).Where(IsModule));
            }
        }

        private static bool IsModule(Type type) => type.IsClass && !type.IsAbstract && typeof(IModule).IsAssignableFrom(type);

        // A native or broken DLL in the folder holds no module and is passed over.
        private static Assembly Load(string file)
        {
            try
            {
                var name = AssemblyName.GetAssemblyName(file);
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => AssemblyName.ReferenceMatchesDefinition(name, a.GetName()))
                    ?? Assembly.LoadFrom(file);
            }
            catch (Exception e) when (e is BadImageFormatException or FileLoadException)
            {
                return null;
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
