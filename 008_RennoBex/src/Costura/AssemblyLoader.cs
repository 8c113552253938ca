/*
 * Loads assemblies that the runtime cannot find on its own from manifest resources embedded in the
 * executing assembly. Attach subscribes ResolveAssembly to the current AppDomain's AssemblyResolve
 * event, and does so only once. Each request then goes through three checks in order: a cache of
 * names that failed before, the assemblies already loaded, and a lookup in assemblyNames. When
 * assemblyNames has the name, the resource is inflated and loaded from bytes, with symbols if
 * symbolNames also has an entry. The static constructor fills both name tables before any member
 * runs; after that, nullCache is the only table written, under nullCacheLock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;

namespace Costura
{	
	internal static class AssemblyLoader
	{
		/// <summary>
		/// Guards nullCache, because AssemblyResolve can be raised on several threads at once; the
		/// two name tables are only written in the static constructor, so they are read without
		/// this lock.
		/// </summary>
		static readonly object nullCacheLock = new object();
		/// <summary>
		/// Keys are full requested display names (version, culture and token included) that found
		/// no embedded resource; the value is always true and only the key's presence is checked.
		/// </summary>
		static readonly Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
		/// <summary>
		/// Keys are the lowercased simple name, prefixed by the culture name and a dot for
		/// satellite assemblies (a "ja" request for X looks up "ja.x"); values are manifest
		/// resource names.
		/// </summary>
		static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
		/// <summary>
		/// Same keys as assemblyNames, but mapped to symbol resources; an assembly listed here is
		/// loaded together with its symbols.
		/// </summary>
		static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();
		/// <summary>
		/// 0 until Attach first runs, then 1; an int so that Interlocked.Exchange can swap it.
		/// </summary>
		static int isAttached;

		/// <summary>
		/// Runs before the class is first used, so the tables are complete before Attach can
		/// subscribe; Dictionary.Add throws on a repeated key, which would make the whole type fail
		/// to initialize.
		/// </summary>
		static AssemblyLoader()
		{
			assemblyNames.Add("costura", "costura.costura.dll.compressed");
			assemblyNames.Add("de.devexpress.data.v19.1.resources", "costura.de.devexpress.data.v19.1.resources.dll.compressed");
			assemblyNames.Add("de.devexpress.office.v19.1.core.resources", "costura.de.devexpress.office.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("de.devexpress.pdf.v19.1.core.resources", "costura.de.devexpress.pdf.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("de.devexpress.printing.v19.1.core.resources", "costura.de.devexpress.printing.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("de.devexpress.richedit.v19.1.core.resources", "costura.de.devexpress.richedit.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("de.devexpress.sparkline.v19.1.core.resources", "costura.de.devexpress.sparkline.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("de.devexpress.utils.v19.1.resources", "costura.de.devexpress.utils.v19.1.resources.dll.compressed");
			assemblyNames.Add("de.devexpress.xtraeditors.v19.1.resources", "costura.de.devexpress.xtraeditors.v19.1.resources.dll.compressed");
			assemblyNames.Add("de.devexpress.xtralayout.v19.1.resources", "costura.de.devexpress.xtralayout.v19.1.resources.dll.compressed");
			assemblyNames.Add("de.devexpress.xtratreelist.v19.1.resources", "costura.de.devexpress.xtratreelist.v19.1.resources.dll.compressed");
			assemblyNames.Add("devexpress.data.v19.1", "costura.devexpress.data.v19.1.dll.compressed");
			assemblyNames.Add("devexpress.images.v19.1", "costura.devexpress.images.v19.1.dll.compressed");
			assemblyNames.Add("devexpress.office.v19.1.core", "costura.devexpress.office.v19.1.core.dll.compressed");
			assemblyNames.Add("devexpress.pdf.v19.1.core", "costura.devexpress.pdf.v19.1.core.dll.compressed");
			assemblyNames.Add("devexpress.printing.v19.1.core", "costura.devexpress.printing.v19.1.core.dll.compressed");
			assemblyNames.Add("devexpress.richedit.v19.1.core", "costura.devexpress.richedit.v19.1.core.dll.compressed");
			assemblyNames.Add("devexpress.sparkline.v19.1.core", "costura.devexpress.sparkline.v19.1.core.dll.compressed");
			assemblyNames.Add("devexpress.utils.v19.1", "costura.devexpress.utils.v19.1.dll.compressed");
			assemblyNames.Add("devexpress.xtrabars.v19.1", "costura.devexpress.xtrabars.v19.1.dll.compressed");
			assemblyNames.Add("devexpress.xtraeditors.v19.1", "costura.devexpress.xtraeditors.v19.1.dll.compressed");
			assemblyNames.Add("devexpress.xtragrid.v19.1", "costura.devexpress.xtragrid.v19.1.dll.compressed");
			assemblyNames.Add("devexpress.xtralayout.v19.1", "costura.devexpress.xtralayout.v19.1.dll.compressed");
			assemblyNames.Add("devexpress.xtraprinting.v19.1", "costura.devexpress.xtraprinting.v19.1.dll.compressed");
			assemblyNames.Add("devexpress.xtratreelist.v19.1", "costura.devexpress.xtratreelist.v19.1.dll.compressed");
			assemblyNames.Add("es.devexpress.data.v19.1.resources", "costura.es.devexpress.data.v19.1.resources.dll.compressed");
			assemblyNames.Add("es.devexpress.office.v19.1.core.resources", "costura.es.devexpress.office.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("es.devexpress.pdf.v19.1.core.resources", "costura.es.devexpress.pdf.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("es.devexpress.printing.v19.1.core.resources", "costura.es.devexpress.printing.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("es.devexpress.richedit.v19.1.core.resources", "costura.es.devexpress.richedit.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("es.devexpress.sparkline.v19.1.core.resources", "costura.es.devexpress.sparkline.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("es.devexpress.utils.v19.1.resources", "costura.es.devexpress.utils.v19.1.resources.dll.compressed");
			assemblyNames.Add("es.devexpress.xtraeditors.v19.1.resources", "costura.es.devexpress.xtraeditors.v19.1.resources.dll.compressed");
			assemblyNames.Add("es.devexpress.xtralayout.v19.1.resources", "costura.es.devexpress.xtralayout.v19.1.resources.dll.compressed");
			assemblyNames.Add("es.devexpress.xtratreelist.v19.1.resources", "costura.es.devexpress.xtratreelist.v19.1.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.data.v19.1.resources", "costura.ja.devexpress.data.v19.1.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.office.v19.1.core.resources", "costura.ja.devexpress.office.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.pdf.v19.1.core.resources", "costura.ja.devexpress.pdf.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.printing.v19.1.core.resources", "costura.ja.devexpress.printing.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.richedit.v19.1.core.resources", "costura.ja.devexpress.richedit.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.sparkline.v19.1.core.resources", "costura.ja.devexpress.sparkline.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.utils.v19.1.resources", "costura.ja.devexpress.utils.v19.1.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.xtraeditors.v19.1.resources", "costura.ja.devexpress.xtraeditors.v19.1.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.xtralayout.v19.1.resources", "costura.ja.devexpress.xtralayout.v19.1.resources.dll.compressed");
			assemblyNames.Add("ja.devexpress.xtratreelist.v19.1.resources", "costura.ja.devexpress.xtratreelist.v19.1.resources.dll.compressed");
			assemblyNames.Add("konvtoolbox", "costura.konvtoolbox.dll.compressed");
			assemblyNames.Add("konvuitoolbox", "costura.konvuitoolbox.dll.compressed");
			assemblyNames.Add("konvbririzatoolbox", "costura.konvbririzatoolbox.dll.compressed");
			// The only symbol entry, so this is the only assembly loaded with a symbol resource.
			symbolNames.Add("konvbririzatoolbox", "costura.konvbririzatoolbox.pdb.compressed");
			assemblyNames.Add("ru.devexpress.data.v19.1.resources", "costura.ru.devexpress.data.v19.1.resources.dll.compressed");
			assemblyNames.Add("ru.devexpress.office.v19.1.core.resources", "costura.ru.devexpress.office.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ru.devexpress.pdf.v19.1.core.resources", "costura.ru.devexpress.pdf.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ru.devexpress.printing.v19.1.core.resources", "costura.ru.devexpress.printing.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ru.devexpress.richedit.v19.1.core.resources", "costura.ru.devexpress.richedit.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ru.devexpress.sparkline.v19.1.core.resources", "costura.ru.devexpress.sparkline.v19.1.core.resources.dll.compressed");
			assemblyNames.Add("ru.devexpress.utils.v19.1.resources", "costura.ru.devexpress.utils.v19.1.resources.dll.compressed");
			assemblyNames.Add("ru.devexpress.xtraeditors.v19.1.resources", "costura.ru.devexpress.xtraeditors.v19.1.resources.dll.compressed");
			assemblyNames.Add("ru.devexpress.xtralayout.v19.1.resources", "costura.ru.devexpress.xtralayout.v19.1.resources.dll.compressed");
			assemblyNames.Add("ru.devexpress.xtratreelist.v19.1.resources", "costura.ru.devexpress.xtratreelist.v19.1.resources.dll.compressed");
		}

		/// <summary>
		/// Maps a null culture to the empty string, the name of the invariant culture, so that null
		/// and invariant compare as equal.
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
		/// Linear scan of the loaded assemblies that returns the first one whose simple name and
		/// culture match, ignoring case. Version and public key token are not compared, so a loaded
		/// assembly of a different version satisfies the request.
		/// </summary>
		static Assembly ReadExistingAssembly(AssemblyName name)
		{
			var currentDomain = AppDomain.CurrentDomain;
			var assemblies = currentDomain.GetAssemblies();

			foreach (var assembly in assemblies)
			{
				var assemblyName = assembly.GetName();

				if (!string.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase))
				{
					continue;
				}

				if (!string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
				{
					continue;
				}

				return assembly;
			}

			return null;
		}

		static void CopyTo(Stream source, Stream destination)
		{
			// 81920 bytes per Read; the loop ends when Read returns 0 at the end of the source.
			var buffer = new byte[81920];
			int read;

			while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
			{
				destination.Write(buffer, 0, read);
			}
		}

		/// <summary>
		/// A name ending in ".compressed" is inflated as raw deflate data into a MemoryStream that
		/// the caller owns; the resource and deflate streams are disposed here. Any other name
		/// returns the manifest stream directly, which is null when no such resource exists.
		/// </summary>
		static Stream LoadStream(string fullName)
		{
			var executingAssembly = Assembly.GetExecutingAssembly();
			
			if (fullName.EndsWith(".compressed"))
			{
				using (var stream = executingAssembly.GetManifestResourceStream(fullName))
				using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
				{
					var buffer = new MemoryStream();
					CopyTo(compressStream, buffer);
					// CopyTo leaves the position at the end; without the rewind, ReadStream would
					// read nothing and return a buffer of zeros.
					buffer.Position = 0;
					return buffer;
				}
			}

			return executingAssembly.GetManifestResourceStream(fullName);
		}

		/// <summary>
		/// Returns null when the name has no table entry, which the caller reads as "not embedded".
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
			// Sizes the buffer from Length, which both the MemoryStream and manifest resource
			// streams report.
			var buffer = new byte[stream.Length];
			stream.Read(buffer, 0, buffer.Length);
			return buffer;
		}

		/// <summary>
		/// Builds the table key from the request: "Foo.Bar" with culture "ja" becomes "ja.foo.bar",
		/// and a neutral culture adds no prefix. It returns null if no assembly resource exists and
		/// checks for symbols only after the assembly bytes are read.
		/// </summary>
		static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
		{
			var requestedName = requestedAssemblyName.Name.ToLowerInvariant();
			if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
			{
				requestedName = requestedAssemblyName.CultureInfo.Name + "." + requestedName;
			}
			byte[] assemblyData;
			// A using block tolerates a null stream, so the null check inside is what signals "not
			// embedded".
			using (var stream = LoadStream(assemblyNames, requestedName))
			{
				if (stream == null)
				{
					return null;
				}
				assemblyData = ReadStream(stream);
			}
			
			// Symbols are optional; without a symbol resource the assembly is loaded from its
			// bytes alone.
			using (var stream = LoadStream(symbolNames, requestedName))
			{
				if (stream != null)
				{
					var symbolsData = ReadStream(stream);
					return Assembly.Load(assemblyData, symbolsData);
				}
			}

			return Assembly.Load(assemblyData);
		}


		/// <summary>
		/// The order avoids repeated work: a cached failure returns at once, and an assembly that
		/// is already loaded is returned before any resource is read, so no second copy gets
		/// loaded. The lock is held only around dictionary access, never while loading.
		/// </summary>
		public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
		{
			lock (nullCacheLock)
			{
				if (nullCache.ContainsKey(e.Name))
				{
					return null;
				}
			}

			// Parses the display name into simple name, culture and flags.
			var requestedAssemblyName = new AssemblyName(e.Name);
			var existingAssembly = ReadExistingAssembly(requestedAssemblyName);
			if (existingAssembly != null)
			{
				return existingAssembly;
			}

			var newAssembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
			if (newAssembly == null)
			{
				lock (nullCacheLock)
				{
					// Caches the failure by exact display name, so a later request for the same
					// string returns at the first check. The name stays cached whatever the
					// retargetable load below returns.
					nullCache[e.Name] = true;
				}
				// Only names flagged Retargetable fall back to a normal load by name; for all
				// others, null goes back to the runtime, which then reports the assembly as not
				// found.
				if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
				{
					newAssembly = Assembly.Load(requestedAssemblyName);
				}
			}

			return newAssembly;
		}

		public static void Attach()
		{
			// Exchange sets 1 and returns the old value, so only the first caller sees 0 and
			// subscribes, even if several call at once.
			if (Interlocked.Exchange(ref isAttached, 1) == 1)
			{
				return;
			}

			AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
		}
	}
}
