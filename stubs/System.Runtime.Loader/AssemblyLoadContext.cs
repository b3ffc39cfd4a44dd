/* Stand-in for System.Runtime.Loader.AssemblyLoadContext, which Mono lacks: assemblies load into the
   one AppDomain, dependencies of those this context loaded are asked of Load first, and Unload only
   stops that (Mono cannot unload single assemblies). */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace System.Runtime.Loader
{
    public class AssemblyLoadContext
    {
        readonly Dictionary<string, Assembly> loaded = new Dictionary<string, Assembly>();

        protected AssemblyLoadContext(bool isCollectible) => AppDomain.CurrentDomain.AssemblyResolve += Resolve;

        protected virtual Assembly? Load(AssemblyName assemblyName) => null;

        public Assembly LoadFromStream(Stream assembly)
        {
            var ms = new MemoryStream();
            assembly.CopyTo(ms);
            var a = Assembly.Load(ms.ToArray());
            lock (loaded) loaded[a.GetName().Name] = a;
            return a;
        }

        public Assembly LoadFromAssemblyName(AssemblyName assemblyName) => Find(assemblyName) ?? Assembly.Load(assemblyName);

        public void Unload() => AppDomain.CurrentDomain.AssemblyResolve -= Resolve;

        Assembly? Find(AssemblyName name)
        {
            lock (loaded) if (loaded.TryGetValue(name.Name, out var a)) return a;
            return Load(name);
        }

        // Mono often leaves RequestingAssembly null; then any live context may answer.
        Assembly? Resolve(object? sender, ResolveEventArgs e)
        {
            lock (loaded) if (e.RequestingAssembly != null && !loaded.ContainsValue(e.RequestingAssembly)) return null;
            return Find(new AssemblyName(e.Name));
        }
    }
}
