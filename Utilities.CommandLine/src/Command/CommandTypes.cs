/*
 * Finds command classes by reflection. GetAll asks the assembly-finder delegate for assemblies and
 * gathers every class in them that implements ICommand. The delegate is internal and can be
 * replaced, and setting it to null makes GetAll throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Utilities.CommandLine.Command;

namespace Utilities.CommandLine.Command;

public static class CommandTypes
{
    internal static Func<Assembly[]> AssembliesToLoadCommandsFunc = () =>
                                                                    {
                                                                        Assembly currentAssembly = Assembly.GetExecutingAssembly();
                                                                        // By default only already loaded assemblies that
                                                                        // reference this assembly are searched, so this
                                                                        // assembly itself is included only if it lists
                                                                        // itself among its references.
                                                                        return AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(aa => aa.FullName == currentAssembly.FullName)).ToArray();
                                                                    }; 
    
    public static Type[] GetAll()
    {
        Func<Assembly[]> libFinder = AssembliesToLoadCommandsFunc;
        if ( libFinder == null )
        {
            throw new ArgumentException ( $"Assembly loader is not defined" );
        }

        List<Type> commandTypes = new List<Type> ();
        foreach ( Assembly assembly in libFinder.Invoke () )
        {
            // Abstract classes pass this filter too. Assembly.GetTypes throws
            // ReflectionTypeLoadException if any type in the assembly cannot be loaded.
            IEnumerable<Type> commands = assembly.GetTypes ().Where ( p => typeof( ICommand ).IsAssignableFrom ( p ) && p.IsClass );
            if ( commands.Any () )
            {
                commandTypes.AddRange ( commands );
            }
        }
        return commandTypes.ToArray ();
    }
    
}
