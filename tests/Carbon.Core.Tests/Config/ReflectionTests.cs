/*
 * Exercises the reflection helpers: cached property accessors, including ones that work on boxed
 * structs; attribute lookups on members; and type lookup by simple name, by assembly-qualified
 * name or by assembly-and-type descriptor. It also covers closed generic types built from a
 * definition, generated property-copy delegates, iteration over collections through callbacks, and
 * a named-mutex guard that allows a single running instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Carbon.Core.Utility;
using Xunit;

namespace Carbon.Core.Tests.Config
{
    public class ReflectionTests
    {
        public class ConfigReflectionTestPoco
        {
            /// <summary>
            /// The arguments map in order to Editable, DisplayName, Category and Description, as
            /// the metadata check reads them back.
            /// </summary>
            [PropertyMetadata(true, "Width", "Graphics", "Screen width")]
            public int Width { get; set; }

            public string Title { get; set; }

            /// <summary>
            /// The only field with the attribute, so the field query returns just Tagged.
            /// </summary>
            [PropertyMetadata(false, "", "", "")]
            public int Tagged;

            public int Plain;

            /// <summary>
            /// Private and static, so the test reaches it only through InvokeInternalMethod.
            /// </summary>
            private static string Describe(object value) => value == null ? "nothing" : value.ToString();
        }

        /// <summary>
        /// A struct, so setting a property has to write into a boxed instance.
        /// </summary>
        public struct Size { public int Height { get; set; } }

        [Fact]
        public void AccessorReadsAndWritesClassAndStructProperties()
        {
            var poco = new ConfigReflectionTestPoco();
            Assert.True(PropertyInfoHelper.TryGetAccessor(typeof(ConfigReflectionTestPoco).GetProperty("Width"), out var accessor));
            accessor.SetValue(poco, 42);
            Assert.Equal(42, poco.Width);
            Assert.Equal(42, accessor.GetValue(poco));
            Assert.True(PropertyInfoHelper.TryGetAccessor(typeof(ConfigReflectionTestPoco).GetProperty("Width"), out var cached));
            // A second lookup for the same PropertyInfo returns the very same accessor object.
            Assert.Same(accessor, cached);

            // Boxed once as object, so SetValue and GetValue act on the same box. Passing a Size
            // variable would box a fresh copy at each call.
            object size = new Size();
            Assert.True(PropertyInfoHelper.TryGetAccessor(typeof(Size).GetProperty("Height"), out var structAccessor));
            structAccessor.SetValue(size, 7);
            Assert.Equal(7, structAccessor.GetValue(size));
        }

        [Fact]
        public void AttributeQueriesFindPropertyMetadata()
        {
            var width = typeof(ConfigReflectionTestPoco).GetProperty("Width");
            Assert.True(ReflectionTypeHelpers.HasAttribute<PropertyMetadataAttribute>(width));
            Assert.False(ReflectionTypeHelpers.HasAttribute<PropertyMetadataAttribute>(typeof(ConfigReflectionTestPoco).GetProperty("Title")));
            Assert.True(ReflectionTypeHelpers.TryGetAttribute(width, out PropertyMetadataAttribute metadata));
            Assert.Equal(("Width", "Graphics", "Screen width", true), (metadata.DisplayName, metadata.Category, metadata.Description, metadata.Editable));
            Assert.Equal(new[] { "Tagged" }, ReflectionTypeHelpers.GetAttributeTaggedFields<PropertyMetadataAttribute>(typeof(ConfigReflectionTestPoco)).Select(f => f.Name));
            Assert.Equal(new[] { "Width" }, ReflectionTypeHelpers.GetAttributeTaggedProperties<PropertyMetadataAttribute>(typeof(ConfigReflectionTestPoco)).Select(p => p.Name));
        }

        [Fact]
        public void TypesAreFoundByNameAndDescriptor()
        {
            Assert.Equal(typeof(ConfigReflectionTestPoco), ReflectionTypeHelpers.GetTypeInAllLoadedAssemblies("ConfigReflectionTestPoco"));
            // An unknown name throws TypeLoadException instead of returning null.
            Assert.Throws<TypeLoadException>(() => ReflectionTypeHelpers.GetTypeInAllLoadedAssemblies("NoSuchConfigReflectionType"));
            // A simple name shared by many nested types, such as List<T>.Enumerator, still yields
            // one type with that name.
            Assert.Equal("Enumerator", ReflectionTypeHelpers.GetTypeInAllLoadedAssemblies("Enumerator").Name);
            // A null inside the parameters array is passed through to Describe, which returns
            // "nothing" for it.
            Assert.Equal("nothing", typeof(ConfigReflectionTestPoco).InvokeInternalMethod("Describe", parameters: new object[] { null }));
            // The assembly-qualified name of a generic with a nested generic argument resolves to
            // the closed type.
            Assert.Equal(typeof(Dictionary<string, List<int>>),
                ReflectionTypeHelpers.TryGetFullNameTypeInAllLoadedAssemblies(typeof(Dictionary<string, List<int>>).AssemblyQualifiedName));
            // A descriptor using the backtick arity name resolves to the open generic definition.
            Assert.Equal(typeof(List<>), ReflectionTypeHelpers.TryGetTypeFromDescriptor(
                new TypeDescriptor("System.Private.CoreLib", "System.Collections.Generic.List`1")));
            Assert.Equal(typeof(ConfigReflectionTestPoco), ReflectionTypeHelpers.TryGetTypeFromDescriptor(
                new TypeDescriptor("Carbon.Core.Tests", typeof(ConfigReflectionTestPoco).FullName)));
        }

        [Fact]
        public void GenericTypeCacheTellsArgumentOrderApart()
        {
            // Both calls use the same definition and the same argument types in a different order,
            // and each must come back as its own closed type.
            var first = ReflectionTypeHelpers.GetGenericType(typeof(Tuple<,,>), typeof(int), typeof(string), typeof(long));
            var second = ReflectionTypeHelpers.GetGenericType(typeof(Tuple<,,>), typeof(int), typeof(long), typeof(string));
            Assert.Equal(typeof(Tuple<int, string, long>), first);
            Assert.Equal(typeof(Tuple<int, long, string>), second);
        }

        [Fact]
        public void PropertyCopyDelegateCopiesTheGivenProperties()
        {
            // Only the listed properties are copied: Width moves across, while Title stays null on
            // the destination.
            var copy = ReflectionTypeHelpers.GeneratePropertyCopyDelegate<ConfigReflectionTestPoco>(
                new[] { typeof(ConfigReflectionTestPoco).GetProperty("Width") });
            var source = new ConfigReflectionTestPoco { Width = 3, Title = "t" };
            var destination = new ConfigReflectionTestPoco();
            copy(source, destination);
            Assert.Equal(3, destination.Width);
            Assert.Null(destination.Title);
        }

        [Fact]
        public void IterateOnCollectionTypesCallsBackEachItemOnce()
        {
            var seen = new List<object>();
            Assert.True(ReflectionTypeHelpers.IterateOnCollectionTypes(new List<object> { "a", "b" }, (ref object item) => seen.Add(item)));
            // For a dictionary, the callback gets each entry's key and then its value, so seen
            // ends as a, b, k, 1.
            Assert.True(ReflectionTypeHelpers.IterateOnCollectionTypes(new Dictionary<string, int> { ["k"] = 1 }, (ref object item) => seen.Add(item)));
            Assert.Equal(new object[] { "a", "b", "k", 1 }, seen);
        }

        [Fact]
        public void SingleAppInstanceHoldsTheNamedMutex()
        {
            // The GUID suffix gives every run its own mutex name.
            var name = "Carbon.Core.Tests." + Guid.NewGuid().ToString("N");
            using (var first = new SingleAppInstance(name))
            using (var second = new SingleAppInstance(name))
            {
                // The first instance takes the lock. The second, created while the first still
                // holds it, reports that it is not the only instance and holds no lock.
                Assert.True(first.IsOnlyInstance);
                Assert.True(first.HasLock);
                Assert.False(second.IsOnlyInstance);
                Assert.False(second.HasLock);
            }
        }
    }
}
