using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>
    /// Represents a lightweight description of type to be fetched via reflection.
    /// </summary>
    public struct TypeDescriptor
    {
        public static readonly TypeDescriptor None = new TypeDescriptor(string.Empty, string.Empty);

        public const char kAssemblyQualifiedNameSplitter = ',';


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
            "System.Runtime.System.Runtime.Serialization.Xml",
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
        /// Chek if initialized in correct state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsInitialized()
        {
            return !(string.IsNullOrEmpty(AssemblyName) || string.IsNullOrEmpty(TypeFullName));
        }
    }
}
