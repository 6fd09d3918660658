/*
 * Finds parser types by reflection and builds a read-only lookup from a file-dialog key to a
 * factory that creates an IParser from a file name. LoadParserAssemblies collects the assemblies
 * to scan, starting from the executing assembly. GetParserTypesList then passes each assembly
 * through AssemblyParserEntries. That step keeps types accepted as IParser implementations and
 * turns each SupportedParseFileTypeAttribute on them into a key paired with a constructor-calling
 * factory. The nested FSharpFunc classes are the function objects that these SeqModule and query
 * pipelines call. Any failure while scanning one assembly drops only that assembly's entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Reflection;

using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Linq;

namespace Lantedor.Platform.Parsers.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class Reflection
    {
        /// <summary>
        /// Read from Closures.ColumnInference.ParserNamespaces on every access; this class holds no
        /// value of its own for it.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Value)]
        public static FSharpList<string> AcceptedFilePrepends { get => Closures.ColumnInference.ParserNamespaces; }

        /// <summary>
        /// AssemblyParserEntries keeps a type only when Extensions.IsImplementationOf accepts it
        /// against this interface.
        /// </summary>
        public static Type knownInterface
        {
            [DebuggerNonUserCode]
            get
            {
                return typeof(IParser);
            }
        }

        /// <summary>
        /// Each attribute of this type on a parser type can yield one dictionary entry, so one
        /// parser type may register several extensions.
        /// </summary>
        public static Type knownAttribute
        {
            [DebuggerNonUserCode]
            get
            {
                return typeof(SupportedParseFileTypeAttribute);
            }
        }

        /// <summary>
        /// Tries to make a dependency of the candidate assembly available in the reflection-only
        /// context and reports nothing back. Failure of both attempts is swallowed, so the caller
        /// carries on whether or not the load worked.
        /// </summary>
        internal static void TryLoadDependency(string candidate, AssemblyName dependency)
        {
            try
            {
                try
                {
                    // The first attempt resolves the dependency by its full name through normal
                    // probing.
                    Assembly.ReflectionOnlyLoad(dependency.FullName);
                }
                catch (Exception)
                {
                    // The fallback looks beside the candidate file and matches on the file name
                    // only. For example, a candidate in folder D with dependency Foo loads
                    // D/Foo.dll.
                    string name = dependency.Name + ".dll";
                    string path = Path.Combine(Path.GetDirectoryName(candidate), name);
                    Assembly.ReflectionOnlyLoadFrom(path);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the assemblies gathered by AddParserAssemblies, starting from the executing
        /// assembly. If that call throws, the exception is swallowed and the list is returned with
        /// whatever was added before the throw, possibly empty.
        /// </summary>
        public static List<Assembly> LoadParserAssemblies()
        {
            List<Assembly> list = new List<Assembly>();
            try
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                if (executingAssembly != null)
                {
                    // The list is filled in place, which is why it was created before the try
                    // block.
                    AddParserAssemblies(list, executingAssembly, null);
                }
            }
            catch (Exception)
            {
            }
            return list;
        }

        /// <summary>
        /// Builds the argument array for a parser's constructor, for example "a.csv" gives a
        /// one-element array holding "a.csv". The loop fills every slot, so a longer array would
        /// pass fname to each parameter. The parser type therefore needs a constructor taking a
        /// single string.
        /// </summary>
        internal static object[] BuildConstructorArgs(string fname)
        {
            object[] array = new object[1];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = fname;
            }
            return array;
        }

        public static IReadOnlyDictionary<FileDialogKey, Func<string, IParser>> GetParserTypesList(List<Assembly> candidates, Func<ParserNameKey, string> nameLocalizer)
        {
            // Read inside out: map each assembly to an optional entry sequence, keep only Some,
            // unwrap, flatten, then keep the first entry seen for each FileDialogKey.
            // Deduplicating before building the dictionary keeps duplicate keys away from it, and
            // assembly order in candidates decides which parser wins a shared key.
            return ExtraTopLevelOperators.CreateReadOnlyDictionary<FileDialogKey, Func<string, IParser>>(SeqModule.DistinctBy<Tuple<FileDialogKey, Func<string, IParser>>, FileDialogKey>(new TupleKeySelector(), SeqModule.Concat<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>, Tuple<FileDialogKey, Func<string, IParser>>>(SeqModule.Map<FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>, IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>(new OptionEntriesUnwrap(), SeqModule.Filter<FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>>(new OptionEntriesHasValue(), SeqModule.Map<Assembly, FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>>(new AssemblyParserEntries(nameLocalizer), candidates))))));
        }

        [Serializable]
        internal sealed class PrependedFileFinder : FSharpFunc<string, IEnumerable<string>>
        {
            /// <summary>
            /// The folder searched; only its top level is enumerated, not subfolders.
            /// </summary>
            public string thisFolder;

            internal PrependedFileFinder(string thisFolder)
            {
                this.thisFolder = thisFolder;
            }

            public override IEnumerable<string> Invoke(string filePrepend)
            {
                // A prefix of Foo gives the pattern Foo.*.dll, which matches files such as
                // Foo.Bar.dll.
                return Directory.EnumerateFiles(thisFolder, string.Format("{0}.*.dll", filePrepend));
            }
        }

        [Serializable]
        internal sealed class TypeToSingletonQuery : FSharpFunc<Type, QuerySource<Type, object>>
        {
            internal TypeToSingletonQuery()
            {
            }

            /// <summary>
            /// Wraps one type in a one-item source, so the query's For step yields each type
            /// unchanged.
            /// </summary>
            public override QuerySource<Type, object> Invoke(Type type)
            {
                return new QuerySource<Type, object>(SeqModule.Singleton<Type>(type));
            }
        }

        [Serializable]
        internal sealed class ParserInterfaceFilter : FSharpFunc<Type, bool>
        {
            internal ParserInterfaceFilter()
            {
            }

            public override bool Invoke(Type ty)
            {
                // The filter step of a type query; keeps only types that count as parser
                // implementations.
                return Extensions.IsImplementationOf(ty, Reflection.knownInterface);
            }
        }

        [Serializable]
        internal sealed class TypeIdentity : FSharpFunc<Type, Type>
        {
            internal TypeIdentity()
            {
            }

            public override Type Invoke(Type ty)
            {
                // The identity projection for the query's select step.
                return ty;
            }
        }

        [Serializable]
        internal sealed class TupleKeySelector : FSharpFunc<Tuple<FileDialogKey, Func<string, IParser>>, FileDialogKey>
        {
            internal TupleKeySelector()
            {
            }

            public override FileDialogKey Invoke(Tuple<FileDialogKey, Func<string, IParser>> tupledArg)
            {
                // Deduplication compares whole entries by their key alone, so two entries with
                // equal keys but different factories count as duplicates.
                return tupledArg.Item1;
            }
        }

        [Serializable]
        internal sealed class OptionEntriesUnwrap : FSharpFunc<FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>, IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>
        {
            internal OptionEntriesUnwrap()
            {
            }

            public override IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>> Invoke(FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>> option)
            {
                // GetValue throws on None. The pipeline runs this only after OptionEntriesHasValue
                // has removed every None.
                return OptionModule.GetValue<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>(option);
            }
        }

        [Serializable]
        internal sealed class OptionEntriesHasValue : FSharpFunc<FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>, bool>
        {
            internal OptionEntriesHasValue()
            {
            }

            public override bool Invoke(FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>> option)
            {
                // F# represents None as null, so a non-null option is Some.
                return option != null;
            }
        }

        [Serializable]
        internal sealed class ParserActivator
        {
            /// <summary>
            /// The parser type to instantiate; it is held so each call creates a fresh instance.
            /// </summary>
            public Type ty;

            public ParserActivator(Type ty)
            {
                this.ty = ty;
            }

            /// <summary>
            /// Construction happens each time the factory is called, not when the dictionary is
            /// built. A type without a matching single-string constructor therefore fails only at
            /// that point, and the failure is thrown to the caller.
            /// </summary>
            internal IParser Invoke(string fname)
            {
                object[] args = Reflection.BuildConstructorArgs(fname);
                return (IParser)Activator.CreateInstance(ty, args);
            }
        }

        [Serializable]
        internal sealed class ParserEntryUnwrap : FSharpFunc<FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>>, Tuple<FileDialogKey, Func<string, IParser>>>
        {
            internal ParserEntryUnwrap()
            {
            }

            public override Tuple<FileDialogKey, Func<string, IParser>> Invoke(FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>> option)
            {
                // As with OptionEntriesUnwrap, this runs only after ParserEntryHasValue has
                // filtered out None.
                return OptionModule.GetValue<Tuple<FileDialogKey, Func<string, IParser>>>(option);
            }
        }

        [Serializable]
        internal sealed class ParserEntryHasValue : FSharpFunc<FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>>, bool>
        {
            internal ParserEntryHasValue()
            {
            }

            public override bool Invoke(FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>> option)
            {
                return option != null;
            }
        }

        [Serializable]
        internal sealed class SupportedTypeAttributeMapper : FSharpFunc<Attribute, FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>>>
        {
            public Func<ParserNameKey, string> nameLocalizer;
            public Func<string, IParser> builder;

            internal SupportedTypeAttributeMapper(Func<ParserNameKey, string> nameLocalizer, Func<string, IParser> builder)
            {
                this.nameLocalizer = nameLocalizer;
                this.builder = builder;
            }

            /// <summary>
            /// Turns one attribute into an optional entry. Attributes of another type, or with a
            /// blank formattedExtension, give None and are dropped.
            /// </summary>
            public override FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>> Invoke(Attribute attribute)
            {
                SupportedParseFileTypeAttribute supported = attribute as SupportedParseFileTypeAttribute;
                if (supported == null || string.IsNullOrWhiteSpace(supported.formattedExtension))
                {
                    return null;
                }
                // The key starts from the attribute's own extension, display name and dialog
                // selection.
                FileDialogKey key = new FileDialogKey(supported.formattedExtension, supported.displayName, supported.DialogSelection);
                if (nameLocalizer != null)
                {
                    string localizedName = nameLocalizer(supported.NameKey);
                    // A localized name replaces the display name only when it is non-blank. For
                    // example, a localizer returning "" keeps the attribute's displayName.
                    if (!string.IsNullOrWhiteSpace(localizedName))
                    {
                        key = new FileDialogKey(key.FileExtension, localizedName, key.DialogKind);
                    }
                }
                // Every entry from the same type shares one builder, since builder is fixed per
                // type in TypeParserEntriesMapper.
                return FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>>.Some(new Tuple<FileDialogKey, Func<string, IParser>>(key, builder));
            }
        }

        [Serializable]
        internal sealed class TypeParserEntriesMapper : FSharpFunc<Type, IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>
        {
            public Func<ParserNameKey, string> nameLocalizer;

            internal TypeParserEntriesMapper(Func<ParserNameKey, string> nameLocalizer)
            {
                this.nameLocalizer = nameLocalizer;
            }

            public override IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>> Invoke(Type ty)
            {
                // Reads every attribute of the known attribute type from the parser type.
                IEnumerable<Attribute> attributes = CustomAttributeExtensions.GetCustomAttributes(ty, Reflection.knownAttribute);
                Func<string, IParser> builder = new Func<string, IParser>(new ParserActivator(ty).Invoke);
                // The sequence is lazy; attribute reading actually runs when AssemblyParserEntries
                // forces it with ToArray.
                return SeqModule.Map<FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>>, Tuple<FileDialogKey, Func<string, IParser>>>(new ParserEntryUnwrap(), SeqModule.Filter<FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>>>(new ParserEntryHasValue(), SeqModule.Map<Attribute, FSharpOption<Tuple<FileDialogKey, Func<string, IParser>>>>(new SupportedTypeAttributeMapper(nameLocalizer, builder), attributes)));
            }
        }

        [Serializable]
        internal sealed class TypeToSingletonQuerySource : FSharpFunc<Type, QuerySource<Type, object>>
        {
            internal TypeToSingletonQuerySource()
            {
            }

            public override QuerySource<Type, object> Invoke(Type type)
            {
                return new QuerySource<Type, object>(SeqModule.Singleton<Type>(type));
            }
        }

        [Serializable]
        internal sealed class ParserInterfaceCheck : FSharpFunc<Type, bool>
        {
            internal ParserInterfaceCheck()
            {
            }

            public override bool Invoke(Type ty)
            {
                return Extensions.IsImplementationOf(ty, Reflection.knownInterface);
            }
        }

        [Serializable]
        internal sealed class TypeIdentityMap : FSharpFunc<Type, Type>
        {
            internal TypeIdentityMap()
            {
            }

            public override Type Invoke(Type ty)
            {
                return ty;
            }
        }

        [Serializable]
        internal sealed class AssemblyParserEntries : FSharpFunc<Assembly, FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>>
        {
            public Func<ParserNameKey, string> nameLocalizer;

            internal AssemblyParserEntries(Func<ParserNameKey, string> nameLocalizer)
            {
                this.nameLocalizer = nameLocalizer;
            }

            /// <summary>
            /// Returns None on any exception, so one unreadable assembly removes only its own
            /// entries from the final dictionary.
            /// </summary>
            public override FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>> Invoke(Assembly assembly)
            {
                try
                {
                    QuerySource<Type, System.Collections.IEnumerable> allTypes = new QuerySource<Type, System.Collections.IEnumerable>(AssemblyExtensions.SafeGetTypes(assembly));
                    // The query flattens every type through a singleton source, keeps those
                    // passing the interface check, and selects them unchanged.
                    QuerySource<Type, System.Collections.IEnumerable> parserTypes = ExtraTopLevelOperators.query.Select<Type, System.Collections.IEnumerable, Type>(ExtraTopLevelOperators.query.Where<Type, System.Collections.IEnumerable>(ExtraTopLevelOperators.query.For<Type, System.Collections.IEnumerable, Type, object>(allTypes, new TypeToSingletonQuerySource()), new ParserInterfaceCheck()), new TypeIdentityMap());
                    // Drops repeated types so a type listed twice does not produce its entries
                    // twice.
                    IEnumerable<Type> distinctTypes = SeqModule.Distinct<Type>(parserTypes.Source);
                    // ToArray forces the lazy pipeline inside the try block. An exception from
                    // type inspection or attribute reading is therefore caught here, instead of
                    // surfacing later when GetParserTypesList builds the dictionary.
                    return FSharpOption<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>.Some(SeqModule.ToArray<Tuple<FileDialogKey, Func<string, IParser>>>(SeqModule.Concat<IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>, Tuple<FileDialogKey, Func<string, IParser>>>(SeqModule.Map<Type, IEnumerable<Tuple<FileDialogKey, Func<string, IParser>>>>(new TypeParserEntriesMapper(nameLocalizer), distinctTypes))));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
    }
}
