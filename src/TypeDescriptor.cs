using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LitJson;

namespace Carbon.Core
{
    /// <summary>
    /// Represents a lightweight description of type to be fetched via reflection.
    /// </summary>
    public struct TypeDescriptor
    {
        [JsonIgnore(JsonIgnore.Serializing | JsonIgnore.Deserializing)]
        public static readonly TypeDescriptor None = new TypeDescriptor(string.Empty, string.Empty);

        public const char kAssemblyQualifiedNameSplitter = ',';

        private static readonly char[] kTypeNameSeparators = new[] { '.', '+' };


        /// <summary>
        /// The assemblies from which to fetch types.
        /// </summary>
        public static readonly string[] kAssemblyNames = new string[]
        {
            "System.Private.CoreLib",
            "System.Private.Uri",
            "System.Runtime",
            "System.Net.NameResolution",
            "System.Net.Primitives",
            "System.Net.Requests",
            "System.Net.Security",
            "System.Net.Sockets",
            "System.Net.WebClient",
            "System.Net.WebHeaderCollection",
            "System.Net.WebSockets",
            "System.Net.WebSockets.Client",
            "System.Collections.Concurrent",
            "System.Collections",
            "System.Collections.NonGeneric",
            "System.Collections.Specialized",
            "System.ComponentModel.Primitives",
            "System.Memory",
            "System.Diagnostics.TraceSource",
            "System.Private.DataContractSerialization",
            "System.Linq",
            "System.Linq.Expressions",
            "System.Linq.Parallel",
            "System.Xml.ReaderWriter",
            "System.Xml.XPath",
            "System.Xml.XPath.XDocument",
            "System.ObjectModel",
            "System.Threading",
            "System.Threading.Overlapped",
            "System.Security.Cryptography",
            "System.Security.Cryptography.Algorithms",
            "Microsoft.Csharp",
            "Microsoft.VisualBasic.Core",
            "Microsoft.VisualBasic",
            "Microsoft.Win32.Primitives",
            "System.Console",
            "System.ComponentModel",
            "System.Data.Common",
            "System.Diagnostics.Process",
            "System.Text.Encoding",
            "System.Globalization",
            "System.IO",
            "System.IO.Compression",
            "System.IO.FileSystem",
            "System.IO.FileSystem.DriveInfo",
            "System.IO.FileSystem.Primitives",
            "System.Runtime.Extensions",
            "System.Runtime.Serialization",
            "System.Runtime.Serialization.Formatters",
            "System.Runtime.Serialization.Primitives",
            "System.Runtime.Serialization.Json",
            "System.Runtime.Serialization.Xml",
            "System.Security.Cryptography.OpenSsl",
            "System.Text.RegularExpressions",
            "System.Text.Encoding.CodePages",
            "System.Threading.Channels",
            "System.Threading.Thread",
            "System.Xml.Serialization",
            "System.Xml.XDocument",
            "nunit.framework",
            "protobuf-net",
            "System.Xml",
            "System.Xml.Linq",
            "LZ4",

            "NLog",

            "Carbon.Core",
            "Assembly-CSharp.Project.Sample.Math",
        };

        /// <summary>
        /// Fetching types via reflectionc expected to run once on initial this.
        /// But the engine might keep executing the initialization path, this value will prevent the memory from
        /// increasing by allocating vast amount of redundant references for same types.
        /// If we exceed the cache limit we can see it from the debug-logs and increase the limit.
        /// </summary>
        public const int kExpectedMaxTypesPerAssembly = 128;

        /// <summary>
        /// The assembly from which to fetch the type.
        /// </summary>
        public string AssemblyName;

        /// <summary>
        /// The full name (Namespace + type name) to fetch.
        /// </summary>
        public string TypeFullName;

        /// <summary>
        /// Creates a new <see cref="TypeDescriptor"/> for the provided type parameters.
        /// </summary>
        /// <param name="assemblyName">The assembly from which to fetch the type.</param>
        /// <param name="typeFullName">The full name (Namespace + type name) to fetch.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TypeDescriptor(string assemblyName, string typeFullName)
        {
            AssemblyName = assemblyName;
            TypeFullName = typeFullName;
        }

        /// <summary>
        /// Creates a descriptor from an assembly-qualified type name such as
        /// "Ns.Name`1[[Ns.Arg, ArgAssembly]], Assembly"; a name without the assembly part leaves AssemblyName empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TypeDescriptor(string assemblyQualifiedName)
        {
            var splitterIndex = IndexOutsideBrackets(assemblyQualifiedName, kAssemblyQualifiedNameSplitter, 0);
            TypeFullName = (splitterIndex < 0 ? assemblyQualifiedName : assemblyQualifiedName.Substring(0, splitterIndex)).Trim();
            AssemblyName = splitterIndex < 0 ? string.Empty : assemblyQualifiedName.Substring(splitterIndex + 1).Trim();
        }

        /// <summary>
        /// The full name without generic arguments, e.g. "System.Collections.Generic.List`1".
        /// </summary>
        public string FullName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var argumentsStart = TypeFullName.IndexOf('[');
                return argumentsStart < 0 ? TypeFullName : TypeFullName.Substring(0, argumentsStart);
            }
        }

        /// <summary>
        /// The name without namespace or declaring type, as Type.Name gives it, e.g. "List`1".
        /// </summary>
        public string BaseName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return FullName.Substring(FullName.LastIndexOfAny(kTypeNameSeparators) + 1); }
        }

        /// <summary>
        /// True for an open generic type: named with its arity but without arguments, e.g. "System.Collections.Generic.List`1".
        /// </summary>
        public bool GenericDefinition
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return FullName.IndexOf('`') >= 0 && GenericArguments.Length == 0; }
        }

        /// <summary>
        /// The descriptors of the generic arguments, written "[[A, AssemblyA],[B, AssemblyB]]" or "[A,B]".
        /// </summary>
        public TypeDescriptor[] GenericArguments
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var arguments = new List<TypeDescriptor>();
                var argumentStart = TypeFullName.IndexOf('[') + 1;
                var argumentsEnd = TypeFullName.LastIndexOf(']');
                while (argumentStart > 0 && argumentStart < argumentsEnd)
                {
                    var argumentEnd = IndexOutsideBrackets(TypeFullName, ',', argumentStart);
                    if (argumentEnd < 0 || argumentEnd > argumentsEnd)
                        argumentEnd = argumentsEnd;

                    var argument = TypeFullName.Substring(argumentStart, argumentEnd - argumentStart).Trim();
                    if (argument.Length > 1 && argument[0] == '[' && argument[argument.Length - 1] == ']')
                        argument = argument.Substring(1, argument.Length - 2);
                    if (argument.Length > 0)
                        arguments.Add(new TypeDescriptor(argument));

                    argumentStart = argumentEnd + 1;
                }

                return arguments.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int IndexOutsideBrackets(string text, char character, int startIndex)
        {
            var depth = 0;
            for (var i = startIndex; i < text.Length; i++)
            {
                if (text[i] == '[')
                    depth++;
                else if (text[i] == ']')
                    depth--;
                else if (text[i] == character && depth == 0)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Chek if initialized in correct state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsInitialized()
        {
            return !(string.IsNullOrEmpty(AssemblyName) || string.IsNullOrEmpty(TypeFullName));
        }
    }
}
