/*
 * Loads assemblies on demand in answer to the application domain's ResourceResolve event, but only
 * for requests made by the assembly that contains this class. RegisterResolver hooks
 * OnResourceResolve into the event, which filters requests and uses a per-thread flag to block
 * re-entry. ResolveResource then builds, once and under a lock, a map from requested resource
 * names to EmbeddedResource entries, and returns what the matched entry yields. A request that
 * matches nothing gets null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

internal static partial class EmbeddedAssemblyResolver {
    /// <summary>
    /// The assembly holding this class: OnResourceResolve compares requests against it, and
    /// EnsureResources locks on it while building the map.
    /// </summary>
    private static readonly Assembly ownAssembly;
    /// <summary>
    /// Volatile so that a thread which sees it non-null outside the lock also sees the fully filled
    /// dictionary.
    /// </summary>
    private static volatile Dictionary<string, EmbeddedResource> resources;
    /// <summary>
    /// Per-thread, so a resolution running on one thread does not turn away requests on another.
    /// </summary>
    [ThreadStatic]
    private static Boolean isResolving;
    static EmbeddedAssemblyResolver() {
        ownAssembly = typeof(EmbeddedAssemblyResolver).Assembly;
    }
    /// <summary>
    /// Each call adds the handler once more, so it should run only once.
    /// </summary>
    internal static void RegisterResolver() {
        AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;
    }
    /// <summary>
    /// Handles the ResourceResolve event of the current application domain.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Assembly OnResourceResolve(Object sender, ResolveEventArgs args) {
        // Requests coming from any other assembly are declined.
        if(args.RequestingAssembly != ownAssembly) {
            return null;
        }
        // A lookup that itself raises ResourceResolve on this thread gets null instead of
        // recursing.
        if(isResolving) {
            return null;
        }
        return ResolveResource(args.Name);
    }
    /// <summary>
    /// Processes a resource assembly request.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static Assembly ResolveResource(String name) {
        // The flag is reset in finally, so an exception from building the map or loading still
        // leaves the thread able to resolve later.
        isResolving = true;
        try {
            EnsureResources();
            EmbeddedResource resource;
            if(!resources.TryGetValue(name,out resource)) {
                return null;
            }
            return resource.rfn();
        }
        finally {
            isResolving = false;
        }
    }
    /// <summary>
    /// Builds the reference dependency dictionary.
    /// </summary>
    private static void EnsureResources() {
        // Double-checked locking: the outer test skips the lock once the map exists, and the inner
        // test stops a thread that waited on the lock from building it again.
        if(resources == null) {
            lock(ownAssembly) {
                if(resources == null) {
                    String data = ResourceStrings4.GetString(-194706318);
                    // Groups are separated by ':'. In each group the first '|' field names the
                    // reference and the rest are resource names mapped to it, so "A|x|y:B|z" maps
                    // x and y to A's entry and z to B's. A name listed twice makes Add throw,
                    // which leaves resources null.
                    String[] references = data.Split(':');
                    Dictionary<String,EmbeddedResource> dependencies = new Dictionary<String,EmbeddedResource>(10,StringComparer.Ordinal);
                    for(Int32 i = 0;i < references.Length;i++) {
                        String[] resourceNames = references[i].Split('|');
                        EmbeddedResource dependency = new EmbeddedResource(resourceNames[0]);
                        for(Int32 r = 1;r < resourceNames.Length;r++) {
                            String mappedResource = resourceNames[r];
                            dependencies.Add(mappedResource,dependency);
                        }
                    }
                    // Assigned only after the dictionary is complete, so readers never see a
                    // half-filled map.
                    resources = dependencies;
                }
            }
        }
    }
    /// <summary>
    /// Container for a loadable assembly reference.
    /// </summary>
    private sealed partial class EmbeddedResource {
        private readonly String referenceName;
        private volatile Assembly assembly;
        internal EmbeddedResource(String referenceName) {
            this.referenceName = referenceName;
        }
        /// <summary>
        /// Gets the real assembly reference, even if not loaded.
        /// </summary>
        private static Assembly LoadAssembly(String requestName) {
            // Tries AssemblyLocator.luh first, and falls back to Assembly.Load with the same name
            // only when that returns null.
            Assembly assembly = AssemblyLocator.luh(requestName);
            if(assembly == null) {
                assembly = Assembly.Load(requestName);
            }
            return assembly;
        }
    }
}
