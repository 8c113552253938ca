/*
 * Resolves assemblies that the runtime cannot find on its own. It first reuses an assembly already
 * loaded in the current AppDomain with the same simple name and culture. Failing that, it loads
 * one from this assembly's manifest resources, inflating it first when the resource name ends in
 * ".compressed". Attach hooks ResolveAssembly into AppDomain.AssemblyResolve once. The static
 * tables map lowercased names, prefixed with the culture name for satellite assemblies, to
 * resource names. A full name that could not be found is remembered in nullCache, so later
 * requests for it return null at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, since AssemblyResolve can be raised on several threads at the same
        /// time.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Keys are the full requested names taken from ResolveEventArgs.Name; only the presence of
        /// a key matters, never its value.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same keys as assemblyNames to find symbol resources; nothing is added to it
        /// here, so assemblies load without symbols.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            // Keys must be lowercase because ReadFromEmbeddedResources lowercases the requested
            // simple name before the lookup.
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
        }

        /// <summary>
        /// A null culture maps to empty text, so a neutral assembly compares equal to a request
        /// with no culture.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Linear scan of every loaded assembly that compares only simple name and culture,
        /// ignoring case; version and public key token play no part, so the first loaded assembly
        /// matching on those two is returned.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                                  String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }
            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            // Copies in 81920-byte chunks until Read returns 0, which marks the end of the source.
            var buffer = new byte[81920];
            int br;
            while ((br = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, br);
            }
        }

        static Stream LoadStream(string fullName)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            // Compressed resources hold raw deflate data; they are inflated fully into a
            // MemoryStream and rewound, so the caller reads from the start after the resource
            // stream is disposed.
            if (fullName.EndsWith(".compressed"))
            {
                using (var input = thisAssembly.GetManifestResourceStream(fullName))
                using (var deflatedStream = new DeflateStream(input, CompressionMode.Decompress))
                {
                    var output = new MemoryStream();
                    CopyTo(deflatedStream, output);
                    output.Position = 0;
                    return output;
                }
            }
            // Uncompressed resources are returned as the manifest stream itself, which is null
            // when no resource has that name.
            return thisAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the name has no table entry, and callers take that to mean the
        /// assembly is not embedded.
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        static byte[] ReadStream(Stream stream)
        {
            // Sizes the buffer from stream.Length, so the stream must support Length, as
            // MemoryStream and manifest resource streams do.
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Example: a neutral request for "Newtonsoft.Json" has an empty culture name, so its
            // key is "newtonsoft.json", which maps to "costura.newtonsoft.json.dll.compressed"; a
            // request with culture "fr-FR" would look up "fr-FR.newtonsoft.json" instead.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !String.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }
            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }
            // Symbols are optional; when a symbol resource exists under the same key, it is loaded
            // together with the image.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }
            return Assembly.Load(assemblyData);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We must ensure good behavior when this fails.")]
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            // A name recorded as missing returns null without parsing it or searching again.
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);
            // Reusing an assembly that is already loaded keeps a second copy with the same
            // identity from being loaded from resources.
            var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }
            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // The miss is recorded before the retargetable fallback, so later requests for
                    // this name skip both the search and the fallback.
                    nullCache[e.Name] = true;
                }
                // A retargetable name is handed to Assembly.Load for normal binding; other misses
                // return null so the runtime reports its own load failure.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    return Assembly.Load(requestedAssemblyName);
                }
            }
            return assembly;
        }

        /// <summary>
        /// 0 until Attach first runs, 1 afterwards.
        /// </summary>
        static int isAttached;

        public static void Attach()
        {
            // Interlocked.Exchange makes repeated or concurrent calls subscribe the handler only
            // once.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
