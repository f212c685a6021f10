/*
 * Lets the runtime find the product's own managed libraries when normal probing fails. Init
 * records a fixed list of folders under the given install root and hooks the current AppDomain's
 * AssemblyResolve event once; Unload unhooks it. On each resolve request the handler takes the
 * simple name from the requested identity, tries "<name>.dll" in each recorded folder in order,
 * and loads the first file that exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace MEC.ExchangeAgents
{
    /// <summary>
    /// Subscribes to AssemblyResolve events to load
    /// managed assemblies in the MES installation        
    /// </summary>
    public class LANDETROAssemblyResolver
    {
        #region Constants
        /// <summary>
        /// Debug out prefix
        /// </summary>
        private const string CATEGORY = "LandetroScanningAgent_AssemblyResolver";
        #endregion Constants

        /// <summary>
        /// Initializes the assembly resolver
        /// </summary>
        /// <param name="mailEssentialsSuitePath"></param>
        public void Init(String mailEssentialsSuitePath)
        {
            // The order of these adds is the search order, so the root is searched first, and a
            // DLL found in two folders always loads from the earlier one.
            _paths.Add(mailEssentialsSuitePath);
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"Antispam"));
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"EmailSecurity"));
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"Attendant\bin"));
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"Backend\bin"));
            _paths.Add(Path.Combine(mailEssentialsSuitePath, @"ActionServices\bin"));


            // The flag checked under the lock keeps the handler from being attached twice, which
            // would make it run twice for each request.
            lock (m_assemblyresolverlock)
            {
                if (b_assemblyresolverinitialized)
                    return;

                AppDomain.CurrentDomain.AssemblyResolve 
                    += new ResolveEventHandler(AssemblyResolver);
                b_assemblyresolverinitialized = true;
            }
        }

        /// <summary>
        /// Uninit de assembly resolver
        /// </summary>
        public void Unload()
        {
            lock (m_assemblyresolverlock)
            {
                if (!b_assemblyresolverinitialized)
                    return;

                // A new delegate over the same instance method compares equal to the one added in
                // Init, so this removes that subscription.
                AppDomain.CurrentDomain.AssemblyResolve 
                    -= new ResolveEventHandler(AssemblyResolver);
                b_assemblyresolverinitialized = false;
            }
        }

        /// <summary>
        /// Resolves assembly events
        /// </summary>
        /// <param name="p"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private Assembly AssemblyResolver(object p, ResolveEventArgs args)
        {
            Trace.WriteLine("Resolving assembly [" + args.Name + "]", CATEGORY);

            // Only the text before the first comma is used, so version, culture and key in the
            // request are never compared against the file that gets loaded.
            foreach (String path in _paths)
            {
                // args.Name = "MEC.COM.CalnoNor, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"
                string assemblyPath = Path.Combine(path, args.Name.Split(',')[0] + ".dll");
                if (File.Exists(assemblyPath))
                {
                    Trace.WriteLine("Loading [" + assemblyPath + "]", CATEGORY);
                    // The first existing file wins and the search stops there.
                    Assembly assembly = Assembly.LoadFrom(assemblyPath);
                    Trace.WriteLine(assembly == null ? 
                        "Error: assembly not loaded" :
                        "Assembly loaded successfully", CATEGORY);
                    return assembly;
                }
            }

            Trace.WriteLine("Warning: [" + args.Name + "] assembly not found", CATEGORY);
            // Returning null tells the runtime this handler could not resolve the name, so the
            // load goes on to other handlers or fails.
            return null;
        }

        /// <summary>
        /// List of paths to known assemblies
        /// </summary>
        private List<String> _paths = new List<string>();

        /// <summary>
        /// Flag that prevents multiple event subscriptions
        /// </summary>
        private bool b_assemblyresolverinitialized = false;

        /// <summary>
        /// Sync obj
        /// </summary>
        private Object m_assemblyresolverlock = new Object();
    }
}
