using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Linq;

namespace Lantedor.Platform.Parsers.Interfaces
{
    public static partial class Reflection
    {
        /// <summary>
        /// Files are first loaded reflection-only, so their code does not run; only those that hold
        /// a parser type are loaded for execution.
        /// </summary>
        internal static void AddParserAssemblies(List<Assembly> list, Assembly executingAssembly, Unit unitVar)
        {
            string thisFolder = Path.GetDirectoryName(executingAssembly.Location);
            IEnumerable<string> candidates = SeqModule.Collect<string, IEnumerable<string>, string>(new PrependedFileFinder(thisFolder), AcceptedFilePrepends);
            foreach (string candidate in candidates)
            {
                // A candidate that fails to load ends the whole scan with that exception.
                Assembly assembly = Assembly.ReflectionOnlyLoadFrom(candidate);
                // A reflection-only context resolves no references by itself, so dependencies are
                // handed over before the types are read.
                foreach (AssemblyName dependency in assembly.GetReferencedAssemblies())
                {
                    TryLoadDependency(candidate, dependency);
                }
                // SafeGetTypes keeps the types that did load when an assembly is only partly
                // loadable.
                QuerySource<Type, IEnumerable> allTypes = new QuerySource<Type, IEnumerable>(AssemblyExtensions.SafeGetTypes(assembly));
                QuerySource<Type, IEnumerable> parserTypes = ExtraTopLevelOperators.query.Select<Type, IEnumerable, Type>(ExtraTopLevelOperators.query.Where<Type, IEnumerable>(ExtraTopLevelOperators.query.For<Type, IEnumerable, Type, object>(allTypes, new TypeToSingletonQuery()), new ParserInterfaceFilter()), new TypeIdentity());
                if (!SeqModule.IsEmpty<Type>(parserTypes.Source))
                {
                    // Types from a reflection-only load cannot be instantiated, so the file is
                    // loaded again for use.
                    list.Add(Assembly.LoadFrom(candidate));
                }
            }
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Extensions
    {
        /// <summary>
        /// True for a concrete class that implements an interface of the other type's full name
        /// (types of a reflection-only load are other Type objects than those of this library).
        /// </summary>
        public static bool IsImplementationOf(Type ty, Type other)
        {
            return ty.IsClass && !ty.IsAbstract && ArrayModule.Exists<Type>(new FullNameMatcher(other.FullName), ty.GetInterfaces());
        }

        [Serializable]
        internal sealed class FullNameMatcher : FSharpFunc<Type, bool>
        {
            public string fullName;

            [DebuggerNonUserCode]
            internal FullNameMatcher(string fullName)
            {
                this.fullName = fullName;
            }

            public override bool Invoke(Type ty)
            {
                // Ordinal comparison of full names; a type without a FullName never matches a
                // named interface.
                return string.Equals(ty.FullName, fullName);
            }
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly's types, or those that did load where some cannot.
        /// </summary>
        public static Type[] SafeGetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // e.Types holds null where a type failed to load; those entries are dropped.
                return ArrayModule.Filter<Type>(new LoadedTypeFilter(), e.Types);
            }
        }

        [Serializable]
        internal sealed class LoadedTypeFilter : FSharpFunc<Type, bool>
        {
            [DebuggerNonUserCode]
            internal LoadedTypeFilter()
            {
            }

            public override bool Invoke(Type ty)
            {
                return ty != null;
            }
        }
    }
}
