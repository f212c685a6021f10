/*
 * Loads assemblies the runtime cannot find by looking for a file named after the requested
 * assembly's simple name plus .dll. It searches an installation root and five fixed subfolders of
 * it. Init records the folders and hooks the handler into the current AppDomain once. Unload
 * unhooks it and does nothing if the handler is not hooked.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;

namespace MEC.ExchangeAgents
{
    using System.Collections.Generic;

	public class LANDETROAssemblyResolver
	{
        /// <summary>
        /// Search folders in probe order. Init appends to this list on every call, even when the
        /// handler is already hooked.
        /// </summary>
        private List<string> _paths = new List<string>();
        private const string CATEGORY = "LandetroScanningAgent_AssemblyResolver";
        private object m_assemblyresolverlock = new object();
        /// <summary>
        /// Read and written only under the lock, so concurrent Init or Unload calls add or remove
        /// the handler at most once.
        /// </summary>
        private bool b_assemblyresolverinitialized = false;

        public void Init( string mailEssentialsSuitePath )
        {
            _paths.Add(mailEssentialsSuitePath);
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"Antispam"));
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"EmailSecurity"));
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"Attendant\bin"));
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"Backend\bin"));
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"ActionServices\bin"));

            lock (m_assemblyresolverlock)
            {
                if (b_assemblyresolverinitialized) return;
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolver);
                b_assemblyresolverinitialized = true;
            }
        }

        public void Unload()
        {
            lock (m_assemblyresolverlock)
            {
                if (!b_assemblyresolverinitialized) return;
                // A new delegate for the same instance method on the same object compares equal,
                // so this removes the handler added in Init.
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolver);
                b_assemblyresolverinitialized = false;
            }
        }

        private Assembly AssemblyResolver(object p, ResolveEventArgs args)
        {
            Trace.WriteLine("Resolving assembly [" + args.Name + "]", CATEGORY);

            foreach (var path in _paths)
            {
                var filePath = Path.Combine(path, args.Name.Split(',')[0] + ".dll");

                if (File.Exists(filePath))
                {
                    Trace.WriteLine("Loading [" + filePath + "]", CATEGORY);

                    var assembly = Assembly.LoadFrom(filePath);

                    Trace.WriteLine(assembly == null ? "Error: assembly not loaded" : "Assembly loaded successfully", CATEGORY);

                    return assembly;
                }
            }
            Trace.WriteLine("Warning: [" + args.Name + "] assembly not found", CATEGORY);

            // Returning null tells the runtime this handler could not supply the assembly.
            return null;
        }
    }
}
