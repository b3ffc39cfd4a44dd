/*
 * Provides a collectible load context that serves the two Devart database assemblies from
 * resources embedded in the running assembly and leaves every other assembly to the default
 * context. The runtime calls Load when code in this context asks for a dependency. For the Devart
 * names, Load pulls the resource bytes through GetEmbeddedDllBytes and loads them from memory.
 * Because the context is collectible, it can be unloaded once nothing still references its
 * assemblies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace PulsarNetUpdater.LoginModule
{
    public class DevartLoadContext : AssemblyLoadContext
    {
        /// <summary>
        /// Inicjalizuje nowy kontekst ładowania, który można zwolnić.
        /// </summary>
        public DevartLoadContext() : base(isCollectible: true)
        {
        }

        /// <summary>
        /// Metoda wywoływana automatycznie przez runtime .NET, gdy brakuje jakiegoś DLL.
        /// </summary>
        protected override Assembly? Load(AssemblyName name)
        {
            // Sprawdzamy, czy żądany plik to biblioteka bazy danych
            if (name.Name == "Devart.Data.Oracle" || name.Name == "Devart.Data")
            {
                // Ładujemy plik bezpośrednio do pamięci i FORSUJEMY załadowanie go
                // do tego konkretnego kontekstu
                var dllBytes = GetEmbeddedDllBytes(name.Name);
                using (var stream = new MemoryStream(dllBytes))
                {
                    return LoadFromStream(stream);
                }
            }

            // Dla wszystkich innych plików zwracamy null, co każe .NET-owi 
            // załadować je normalnie w domyślnym kontekście
            return null;
        }

        /// <summary>
        /// Metoda pomocnicza do wyciągania spakowanego pliku DLL z zasobów.
        /// </summary>
        private byte[] GetEmbeddedDllBytes(string resourceName)
        {
            var assembly = Assembly.GetExecutingAssembly();
            if (assembly is null)
                return Array.Empty<byte>();

            // Takes the first manifest resource whose name ends with the assembly name plus
            // ".dll", ignoring any prefix. For example, "Devart.Data" matches a name ending in
            // "Devart.Data.dll" but not one ending in "Devart.Data.Oracle.dll".
            var fullResourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(w => w.EndsWith($"{resourceName}.dll"));

            if (fullResourceName is null || fullResourceName.Length <= 0)
                return Array.Empty<byte>();

            // A missing resource stream becomes Stream.Null, so the using block still runs and the
            // check below returns an empty array.
            using (var stream = assembly.GetManifestResourceStream(fullResourceName) ?? Stream.Null)
            {
                if (stream == Stream.Null)
                    return Array.Empty<byte>();

                using (var memoryStream = new MemoryStream())
                {
                    stream.CopyTo(memoryStream);
                    // Copying into a MemoryStream first yields an array sized exactly to the
                    // resource content.
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
