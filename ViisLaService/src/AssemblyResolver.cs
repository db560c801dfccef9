/*
 * Resolves assemblies the runtime cannot find by loading "<simple name>.dll" from a fixed library
 * folder, caching each success under one lock shared by concurrent resolve events.
 */
namespace ViisLaService;

using System.Collections.Generic;
using System.Reflection;

public static class AssemblyResolver
{
  private static readonly string _viisLibFolder = "/opt/daldario/viis/lib64";

  private static readonly Dictionary<string, Assembly?> _assembliesCache = new();

  private static readonly object _lock = new();

  public static Assembly? AssemblyResolveEventHandler(
    object sender,
    ResolveEventArgs args)
  {
    lock (_lock)
    {
      try
      {
        if (string.IsNullOrWhiteSpace(args.Name))
        {
          return null;
        }

        var assemblyName = new AssemblyName(args.Name).Name!;

        // Satellite resource lookups are declined, so the folder is never searched for them.
        if (assemblyName.EndsWith(".resources", StringComparison.Ordinal))
        {
          return null;
        }

        // Failed loads throw into the catch and are never cached, so they are retried on the next
        // event.
        if (_assembliesCache.TryGetValue(assemblyName, out var assembly))
        {
          return assembly;
        }

        var assemblyPath = _viisLibFolder + "/" + assemblyName + ".dll";
        var result = Assembly.LoadFrom(assemblyPath);

        if (result != null)
        {
          _assembliesCache.Add(assemblyName, result);
        }

        return result;
      }
      catch
      {
        return null;
      }
    }
  }
}
