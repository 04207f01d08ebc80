/*
 * Answers assembly loads that the runtime cannot satisfy by itself, using resources embedded in
 * the executing assembly. Attach hooks ResolveAssembly into the current AppDomain's
 * AssemblyResolve event once. Each request is then checked, in order, against a cache of names
 * known to have failed, against the assemblies already loaded in the domain, and against the
 * embedded resources. To find a resource, the requested short name is lowercased and prefixed with
 * its culture name when it has one, then looked up in the static name tables. A resource whose
 * name ends in ".compressed" is inflated, and the bytes are loaded together with symbols when the
 * symbol table has a matching entry. The tables and the failure cache are process-wide static
 * state, and only the failure cache is read and written under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Costura
{
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Guards nullCache, because AssemblyResolve can be raised on more than one thread at the
        /// same time; the lock is held only for cache reads and writes, never while loading.
        /// </summary>
        private static object nullCacheLock = new object();
        /// <summary>
        /// Holds the exact e.Name strings, including version, culture and key token as given, for
        /// which no embedded resource matched. A hit makes ResolveAssembly return null at once,
        /// without scanning the domain or the resources again. Only the key matters, because the
        /// value stored is always true.
        /// </summary>
        private static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();

        /// <summary>
        /// Maps a lowercased short assembly name, such as "system.memory", to the manifest resource
        /// name to open, here "costura.system.memory.dll". It is filled only in the static
        /// constructor and only read after that.
        /// </summary>
        private static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Uses the same key scheme as assemblyNames but points at symbol resources. A key that
        /// appears in assemblyNames but not here makes the assembly load without symbols.
        /// </summary>
        private static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Runs before the class is first used, so the tables are full before Attach can hook the
        /// event. Every key is lowercase because ReadFromEmbeddedResources lowercases the requested
        /// name before the lookup, and a key with capitals would never match. No key carries a
        /// culture prefix, so a culture-specific request finds nothing in these tables.
        /// Dictionary.Add throws on a duplicate key, which would fail the type initializer and make
        /// every later use of AssemblyLoader throw TypeInitializationException.
        /// </summary>
        static AssemblyLoader()
        {
            
            assemblyNames.Add("bytesize", "costura.bytesize.dll");
            
            assemblyNames.Add("commandline", "costura.commandline.dll");
            
            assemblyNames.Add("costura", "costura.costura.dll");
            
            assemblyNames.Add("flurl", "costura.flurl.dll");
            
            assemblyNames.Add("flurl.http", "costura.flurl.http.dll");
            
            assemblyNames.Add("identitymodel", "costura.identitymodel.dll");
            
            assemblyNames.Add("identitymodel.oidcclient", "costura.identitymodel.oidcclient.dll");
            symbolNames.Add("identitymodel.oidcclient", "costura.identitymodel.oidcclient.pdb");
            symbolNames.Add("identitymodel", "costura.identitymodel.pdb");
            
            assemblyNames.Add("microsoft.bcl.asyncinterfaces", "costura.microsoft.bcl.asyncinterfaces.dll");
            
            assemblyNames.Add("microsoft.deployment.windowsinstaller", "costura.microsoft.deployment.windowsinstaller.dll");
            
            assemblyNames.Add("microsoft.extensions.dependencyinjection.abstractions", "costura.microsoft.extensions.dependencyinjection.abstractions.dll");
            
            assemblyNames.Add("microsoft.extensions.dependencyinjection", "costura.microsoft.extensions.dependencyinjection.dll");
            
            assemblyNames.Add("microsoft.extensions.http", "costura.microsoft.extensions.http.dll");
            
            assemblyNames.Add("microsoft.extensions.logging.abstractions", "costura.microsoft.extensions.logging.abstractions.dll");
            
            assemblyNames.Add("microsoft.extensions.logging", "costura.microsoft.extensions.logging.dll");
            
            assemblyNames.Add("microsoft.extensions.options", "costura.microsoft.extensions.options.dll");
            
            assemblyNames.Add("microsoft.extensions.primitives", "costura.microsoft.extensions.primitives.dll");
            
            assemblyNames.Add("microsoft.identitymodel.jsonwebtokens", "costura.microsoft.identitymodel.jsonwebtokens.dll");
            
            assemblyNames.Add("microsoft.identitymodel.logging", "costura.microsoft.identitymodel.logging.dll");
            
            assemblyNames.Add("microsoft.identitymodel.tokens", "costura.microsoft.identitymodel.tokens.dll");
            
            assemblyNames.Add("microsoft.toolkit.uwp.notifications", "costura.microsoft.toolkit.uwp.notifications.dll");
            symbolNames.Add("microsoft.toolkit.uwp.notifications", "costura.microsoft.toolkit.uwp.notifications.pdb");
            
            assemblyNames.Add("microsoft.win32.primitives", "costura.microsoft.win32.primitives.dll");
            
            assemblyNames.Add("netstandard", "costura.netstandard.dll");
            
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll");
            
            assemblyNames.Add("evritro.ipp.system", "costura.evritro.ipp.system.dll");
            symbolNames.Add("evritro.ipp.system", "costura.evritro.ipp.system.pdb");
            
            assemblyNames.Add("evritro.printing.ipp.client", "costura.evritro.printing.ipp.client.dll");
            symbolNames.Add("evritro.printing.ipp.client", "costura.evritro.printing.ipp.client.pdb");
            
            assemblyNames.Add("evritro.printing.ipp.exceptions", "costura.evritro.printing.ipp.exceptions.dll");
            symbolNames.Add("evritro.printing.ipp.exceptions", "costura.evritro.printing.ipp.exceptions.pdb");
            
            assemblyNames.Add("evritro.printing.ipp.types", "costura.evritro.printing.ipp.types.dll");
            symbolNames.Add("evritro.printing.ipp.types", "costura.evritro.printing.ipp.types.pdb");
            
            assemblyNames.Add("polly", "costura.polly.dll");
            symbolNames.Add("polly", "costura.polly.pdb");
            
            assemblyNames.Add("fendenor.library.helpers", "costura.fendenor.library.helpers.dll");
            symbolNames.Add("fendenor.library.helpers", "costura.fendenor.library.helpers.pdb");
            
            assemblyNames.Add("fendenorinstallcustomaction", "costura.fendenorinstallcustomaction.dll");
            symbolNames.Add("fendenorinstallcustomaction", "costura.fendenorinstallcustomaction.pdb");
            
            assemblyNames.Add("system.appcontext", "costura.system.appcontext.dll");
            
            assemblyNames.Add("system.buffers", "costura.system.buffers.dll");
            
            assemblyNames.Add("system.collections.concurrent", "costura.system.collections.concurrent.dll");
            
            assemblyNames.Add("system.collections", "costura.system.collections.dll");
            
            assemblyNames.Add("system.collections.nongeneric", "costura.system.collections.nongeneric.dll");
            
            assemblyNames.Add("system.collections.specialized", "costura.system.collections.specialized.dll");
            
            assemblyNames.Add("system.componentmodel", "costura.system.componentmodel.dll");
            
            assemblyNames.Add("system.componentmodel.eventbasedasync", "costura.system.componentmodel.eventbasedasync.dll");
            
            assemblyNames.Add("system.componentmodel.primitives", "costura.system.componentmodel.primitives.dll");
            
            assemblyNames.Add("system.componentmodel.typeconverter", "costura.system.componentmodel.typeconverter.dll");
            
            assemblyNames.Add("system.console", "costura.system.console.dll");
            
            assemblyNames.Add("system.data.common", "costura.system.data.common.dll");
            
            assemblyNames.Add("system.diagnostics.contracts", "costura.system.diagnostics.contracts.dll");
            
            assemblyNames.Add("system.diagnostics.debug", "costura.system.diagnostics.debug.dll");
            
            assemblyNames.Add("system.diagnostics.diagnosticsource", "costura.system.diagnostics.diagnosticsource.dll");
            
            assemblyNames.Add("system.diagnostics.fileversioninfo", "costura.system.diagnostics.fileversioninfo.dll");
            
            assemblyNames.Add("system.diagnostics.process", "costura.system.diagnostics.process.dll");
            
            assemblyNames.Add("system.diagnostics.stacktrace", "costura.system.diagnostics.stacktrace.dll");
            
            assemblyNames.Add("system.diagnostics.textwritertracelistener", "costura.system.diagnostics.textwritertracelistener.dll");
            
            assemblyNames.Add("system.diagnostics.tools", "costura.system.diagnostics.tools.dll");
            
            assemblyNames.Add("system.diagnostics.tracesource", "costura.system.diagnostics.tracesource.dll");
            
            assemblyNames.Add("system.diagnostics.tracing", "costura.system.diagnostics.tracing.dll");
            
            assemblyNames.Add("system.drawing.primitives", "costura.system.drawing.primitives.dll");
            
            assemblyNames.Add("system.dynamic.runtime", "costura.system.dynamic.runtime.dll");
            
            assemblyNames.Add("system.globalization.calendars", "costura.system.globalization.calendars.dll");
            
            assemblyNames.Add("system.globalization", "costura.system.globalization.dll");
            
            assemblyNames.Add("system.globalization.extensions", "costura.system.globalization.extensions.dll");
            
            assemblyNames.Add("system.identitymodel.tokens.jwt", "costura.system.identitymodel.tokens.jwt.dll");
            
            assemblyNames.Add("system.io.compression", "costura.system.io.compression.dll");
            
            assemblyNames.Add("system.io.compression.zipfile", "costura.system.io.compression.zipfile.dll");
            
            assemblyNames.Add("system.io", "costura.system.io.dll");
            
            assemblyNames.Add("system.io.filesystem", "costura.system.io.filesystem.dll");
            
            assemblyNames.Add("system.io.filesystem.driveinfo", "costura.system.io.filesystem.driveinfo.dll");
            
            assemblyNames.Add("system.io.filesystem.primitives", "costura.system.io.filesystem.primitives.dll");
            
            assemblyNames.Add("system.io.filesystem.watcher", "costura.system.io.filesystem.watcher.dll");
            
            assemblyNames.Add("system.io.isolatedstorage", "costura.system.io.isolatedstorage.dll");
            
            assemblyNames.Add("system.io.memorymappedfiles", "costura.system.io.memorymappedfiles.dll");
            
            assemblyNames.Add("system.io.pipes", "costura.system.io.pipes.dll");
            
            assemblyNames.Add("system.io.unmanagedmemorystream", "costura.system.io.unmanagedmemorystream.dll");
            
            assemblyNames.Add("system.linq", "costura.system.linq.dll");
            
            assemblyNames.Add("system.linq.expressions", "costura.system.linq.expressions.dll");
            
            assemblyNames.Add("system.linq.parallel", "costura.system.linq.parallel.dll");
            
            assemblyNames.Add("system.linq.queryable", "costura.system.linq.queryable.dll");
            
            assemblyNames.Add("system.memory", "costura.system.memory.dll");
            
            assemblyNames.Add("system.net.http", "costura.system.net.http.dll");
            
            assemblyNames.Add("system.net.nameresolution", "costura.system.net.nameresolution.dll");
            
            assemblyNames.Add("system.net.networkinformation", "costura.system.net.networkinformation.dll");
            
            assemblyNames.Add("system.net.ping", "costura.system.net.ping.dll");
            
            assemblyNames.Add("system.net.primitives", "costura.system.net.primitives.dll");
            
            assemblyNames.Add("system.net.requests", "costura.system.net.requests.dll");
            
            assemblyNames.Add("system.net.security", "costura.system.net.security.dll");
            
            assemblyNames.Add("system.net.sockets", "costura.system.net.sockets.dll");
            
            assemblyNames.Add("system.net.webheadercollection", "costura.system.net.webheadercollection.dll");
            
            assemblyNames.Add("system.net.websockets.client", "costura.system.net.websockets.client.dll");
            
            assemblyNames.Add("system.net.websockets", "costura.system.net.websockets.dll");
            
            assemblyNames.Add("system.numerics.vectors", "costura.system.numerics.vectors.dll");
            
            assemblyNames.Add("system.objectmodel", "costura.system.objectmodel.dll");
            
            assemblyNames.Add("system.reflection", "costura.system.reflection.dll");
            
            assemblyNames.Add("system.reflection.extensions", "costura.system.reflection.extensions.dll");
            
            assemblyNames.Add("system.reflection.primitives", "costura.system.reflection.primitives.dll");
            
            assemblyNames.Add("system.resources.reader", "costura.system.resources.reader.dll");
            
            assemblyNames.Add("system.resources.resourcemanager", "costura.system.resources.resourcemanager.dll");
            
            assemblyNames.Add("system.resources.writer", "costura.system.resources.writer.dll");
            
            assemblyNames.Add("system.runtime.compilerservices.unsafe", "costura.system.runtime.compilerservices.unsafe.dll");
            
            assemblyNames.Add("system.runtime.compilerservices.visualc", "costura.system.runtime.compilerservices.visualc.dll");
            
            assemblyNames.Add("system.runtime", "costura.system.runtime.dll");
            
            assemblyNames.Add("system.runtime.extensions", "costura.system.runtime.extensions.dll");
            
            assemblyNames.Add("system.runtime.handles", "costura.system.runtime.handles.dll");
            
            assemblyNames.Add("system.runtime.interopservices", "costura.system.runtime.interopservices.dll");
            
            assemblyNames.Add("system.runtime.interopservices.runtimeinformation", "costura.system.runtime.interopservices.runtimeinformation.dll");
            
            assemblyNames.Add("system.runtime.numerics", "costura.system.runtime.numerics.dll");
            
            assemblyNames.Add("system.runtime.serialization.formatters", "costura.system.runtime.serialization.formatters.dll");
            
            assemblyNames.Add("system.runtime.serialization.json", "costura.system.runtime.serialization.json.dll");
            
            assemblyNames.Add("system.runtime.serialization.primitives", "costura.system.runtime.serialization.primitives.dll");
            
            assemblyNames.Add("system.runtime.serialization.xml", "costura.system.runtime.serialization.xml.dll");
            
            assemblyNames.Add("system.security.claims", "costura.system.security.claims.dll");
            
            assemblyNames.Add("system.security.cryptography.algorithms", "costura.system.security.cryptography.algorithms.dll");
            
            assemblyNames.Add("system.security.cryptography.csp", "costura.system.security.cryptography.csp.dll");
            
            assemblyNames.Add("system.security.cryptography.encoding", "costura.system.security.cryptography.encoding.dll");
            
            assemblyNames.Add("system.security.cryptography.primitives", "costura.system.security.cryptography.primitives.dll");
            
            assemblyNames.Add("system.security.cryptography.x509certificates", "costura.system.security.cryptography.x509certificates.dll");
            
            assemblyNames.Add("system.security.principal", "costura.system.security.principal.dll");
            
            assemblyNames.Add("system.security.securestring", "costura.system.security.securestring.dll");
            
            assemblyNames.Add("system.text.encoding", "costura.system.text.encoding.dll");
            
            assemblyNames.Add("system.text.encoding.extensions", "costura.system.text.encoding.extensions.dll");
            
            assemblyNames.Add("system.text.encodings.web", "costura.system.text.encodings.web.dll");
            
            assemblyNames.Add("system.text.regularexpressions", "costura.system.text.regularexpressions.dll");
            
            assemblyNames.Add("system.threading", "costura.system.threading.dll");
            
            assemblyNames.Add("system.threading.overlapped", "costura.system.threading.overlapped.dll");
            
            assemblyNames.Add("system.threading.tasks", "costura.system.threading.tasks.dll");
            
            assemblyNames.Add("system.threading.tasks.extensions", "costura.system.threading.tasks.extensions.dll");
            
            assemblyNames.Add("system.threading.tasks.parallel", "costura.system.threading.tasks.parallel.dll");
            
            assemblyNames.Add("system.threading.thread", "costura.system.threading.thread.dll");
            
            assemblyNames.Add("system.threading.threadpool", "costura.system.threading.threadpool.dll");
            
            assemblyNames.Add("system.threading.timer", "costura.system.threading.timer.dll");
            
            assemblyNames.Add("system.valuetuple", "costura.system.valuetuple.dll");
            
            assemblyNames.Add("system.xml.readerwriter", "costura.system.xml.readerwriter.dll");
            
            assemblyNames.Add("system.xml.xdocument", "costura.system.xml.xdocument.dll");
            
            assemblyNames.Add("system.xml.xmldocument", "costura.system.xml.xmldocument.dll");
            
            assemblyNames.Add("system.xml.xmlserializer", "costura.system.xml.xmlserializer.dll");
            
            assemblyNames.Add("system.xml.xpath", "costura.system.xml.xpath.dll");
            
            assemblyNames.Add("system.xml.xpath.xdocument", "costura.system.xml.xpath.xdocument.dll");
        }

        /// <summary>
        /// Turns a null culture into the empty string, so that a name without a culture and one
        /// with the invariant culture (whose Name is "") compare equal in ReadExistingAssembly.
        /// </summary>
        private static string CultureToString(System.Globalization.CultureInfo culture)
        {
            if (culture == null) return "";
            return culture.Name;
        }

        private static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var allAssemblies = currentDomain.GetAssemblies();

            foreach (var a in allAssemblies)
            {
                var assemblyName = a.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.OrdinalIgnoreCase))
                {
                    return a;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies in chunks of up to 81920 bytes until Read returns 0, which marks the end of the
        /// stream. Each Write passes only the count actually read, so a short read is never padded
        /// with stale buffer bytes.
        /// </summary>
        private static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Opens a manifest resource of the executing assembly by its full name. A name ending in
        /// ".compressed" is read as raw deflate data and inflated entirely into a MemoryStream;
        /// both source streams are disposed before returning, so the caller gets a self-contained,
        /// seekable stream whose Length is known, which ReadStream relies on. Any other name
        /// returns the resource stream unchanged, and GetManifestResourceStream gives null for a
        /// name that is not embedded.
        /// </summary>
        private static Stream LoadStream(string fullName)
        {
            var a = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = a.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memoryStream = new MemoryStream();
                    CopyTo(deflateStream, memoryStream);
                    // CopyTo leaves the position at the end of the data. Without this rewind,
                    // ReadStream would read nothing and return a buffer of zero bytes.
                    memoryStream.Position = 0;

                    return memoryStream;
                }
            }

            return a.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Looks name up in the given table and opens the mapped resource. It returns null when the
        /// name has no entry, which ReadFromEmbeddedResources treats as "not embedded here".
        /// </summary>
        private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;

            return resourceNames.TryGetValue(name, out resourceName) ? LoadStream(resourceName) : null;
        }

        /// <summary>
        /// Allocates a buffer the size of the stream's full Length and fills it with a single Read
        /// call. The stream must therefore support Length and be positioned at its start.
        /// </summary>
        private static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        /// <summary>
        /// The parameters shadow the static fields of the same names, and ResolveAssembly passes
        /// those fields in. Example: for "System.Memory" with a neutral culture the key is
        /// "system.memory". For "Foo.resources" with culture "de" the key is "de.foo.resources".
        /// The culture name itself is not lowercased, so "de-DE" is prefixed as it stands. Returns
        /// null only when the assembly table has no entry for the key.
        /// </summary>
        private static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var assemblyShortName = requestedAssemblyName.Name.ToLowerInvariant();

            // A neutral culture has the Name "", so only a specific culture adds a prefix.
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyShortName = requestedAssemblyName.CultureInfo.Name + "." + assemblyShortName;
            }

            byte[] assemblyData;

            // A using statement accepts a null resource and then skips Dispose, so a missing entry
            // reaches the null check below without throwing.
            using (var assemblyStream = LoadStream(assemblyNames, assemblyShortName))
            {
                if (assemblyStream == null)
                {
                    return null;
                }

                // The assembly bytes are copied out and their stream is disposed before the symbol
                // stream is opened, so at most one resource stream is open at a time.
                assemblyData = ReadStream(assemblyStream);
            }

            using (var symbolsStream = LoadStream(symbolNames, assemblyShortName))
            {
                // Symbols are optional: when the symbol table has the same key, the assembly and
                // its symbols are loaded together, and otherwise the bytes are loaded alone below.
                if (symbolsStream != null)
                {
                    var symbolsData = ReadStream(symbolsStream);
                    // Returning from inside the using block still disposes symbolsStream.
                    return Assembly.Load(assemblyData, symbolsData);
                }
            }

            return Assembly.Load(assemblyData);
        }

        /// <summary>
        /// Handles AppDomain.AssemblyResolve, where returning null tells the runtime this handler
        /// could not supply the assembly. A request answered by an embedded resource is not cached
        /// here, so the next request with the same name goes through the domain scan again.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                // The cache is keyed on the exact e.Name string, so a request that differs only in
                // version or formatting is tried again from scratch.
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var requestedAssemblyName = new AssemblyName(e.Name);
            // Looking at loaded assemblies first means a simple name and culture already present
            // in the domain is answered by that instance, instead of the embedded bytes being
            // loaded again.
            var assembly = ReadExistingAssembly(requestedAssemblyName);

            if (assembly != null)
            {
                return assembly;
            }

            assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);

            if (assembly == null)
            {
                // The name is cached before the Retargetable fallback runs. A later request with
                // the same e.Name therefore returns null at the first check, whether or not the
                // fallback succeeds.
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // For a name flagged Retargetable, the runtime's own loader is tried with the
                // requested name. A failure there surfaces as an exception thrown from
                // Assembly.Load rather than as a null return.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Holds 0 until Attach first runs and 1 after that; it is changed only through
        /// Interlocked.
        /// </summary>
        private static int isAttached = 0;

        /// <summary>
        /// Interlocked.Exchange stores 1 and returns the previous value atomically. With repeated
        /// or concurrent calls, only the first caller subscribes ResolveAssembly, so the handler is
        /// never added twice. Attach must run before the first request for an embedded assembly,
        /// because the handler sees only requests raised after it subscribes.
        /// </summary>
        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
