/*
 * Static reflection helpers that look up types, attributes and members, and call or copy members
 * at runtime without compile-time access to them. Attribute queries share two lazily created
 * concurrent dictionaries: the first query on a member or assembly computes both its local and its
 * inherited attribute type sets, and later queries read from them. Type searches across loaded
 * assemblies all go through GetTypesInAssembly, which turns load errors into an empty result, and
 * the descriptor-based lookup resolves generic arguments recursively before closing a generic
 * type. A separate SingleAppInstance class wraps a named system mutex to tell whether this process
 * created it, and releases it on Dispose.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading;

#pragma warning disable 0219

#pragma warning disable 0618

namespace Carbon.Core {
    public static class ReflectionTypeHelpers {

        public static readonly Type kVoidType = typeof(void);
        public static readonly Type kBoolType = typeof(bool);
        public static readonly Type kIntType = typeof(int);
        public static readonly Type kLongType = typeof(long);
        public static readonly Type kFloatType = typeof(float);
        public static readonly Type kDoubleType = typeof(double);
        /// <summary>
        /// Real numbers map to double here, so kRealType and kDoubleType hold the same Type object.
        /// </summary>
        public static readonly Type kRealType = kDoubleType;
        public static readonly Type kStringType = typeof(string);

        /// <summary>
        /// Attribute types for one member or assembly, split into those from
        /// GetCustomAttributes(false) and those from GetCustomAttributes(true); filled once by
        /// GetAttributeHashset and only read afterwards.
        /// </summary>
        public class AttributeCache {
            public readonly HashSet<Type> LocalAttributes = new HashSet<Type>();
            public readonly HashSet<Type> InheritedAttributes = new HashSet<Type>();
        }

        public delegate void CollectionIterationCallback(ref object item);

        /// <summary>
        /// Returning true from this callback makes IteratePotentialReferencesOnCollectionTypes stop
        /// and report success.
        /// </summary>
        public delegate bool CollectionIterationReadOnlyCallback(object item);

        /// <summary>
        /// Each closed T gets its own set of statics, initialised once by the runtime, so repeated
        /// reads avoid new typeof and name lookups. FullName can be null, and both derived numbers
        /// then fall back to 0.
        /// </summary>
        public static class GetType<T> {
            public static readonly Type kType = typeof(T);
            public static readonly string kName = kType.Name;
            public static readonly string kFullName = kType.FullName;
            public static readonly int kFullNameHashCode = kFullName == null ? 0 : kFullName.GetHashCode();
            public static readonly int kFullNameChecksum = kFullName == null ? 0 : kFullName.GetChecksum();
        }

        private const int kDefaultTypeCacheSize = 5;
        /// <summary>
        /// Keyed by a combined hash of the type names rather than the names themselves; a plain
        /// Dictionary, so every access below takes a lock on it.
        /// </summary>
        private static readonly Dictionary<int, Type> sGenericTypeDict = new Dictionary<int, Type>(kDefaultTypeCacheSize);
        /// <summary>
        /// Both attribute caches stay null until the first attribute query creates them.
        /// </summary>
        private static ConcurrentDictionary<MemberInfo, AttributeCache> sMemberAttributeCaches = null;
        private static ConcurrentDictionary<Assembly, AttributeCache> sAssemblyAttributeCaches = null;
        /// <summary>
        /// While this is null, GetTypesInAssembly lists types with Assembly.GetTypes.
        /// </summary>
        private static Func<Assembly, Type[]> sGetTypesInAssemblyFunc = null;

        /// <summary>
        /// Returns the first interface of sourceType that derives from T but is not T itself, in
        /// the order GetInterfaces gives; foundType is left untouched when nothing matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool FindExplicitInterfaceType<T>(Type sourceType, ref Type foundType) {
            var interfaces = sourceType.GetInterfaces();
            foreach (var interfaceType in interfaces) {
                if (interfaceType.IsInterface && interfaceType != typeof(T) && typeof(T).IsAssignableFrom(interfaceType)) {
                    foundType = interfaceType;
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type GetGenericType(Type dataType, params Type[] genericArgs) {
            // Key example for Dictionary<,> with string and int: the anonymous object hashes the
            // definition's and System.String's name hashes together, then the loop folds in
            // System.Int32 as key*31+hash. genericArgs needs at least one element, since [0] is
            // read unconditionally.
            var keyHashCode = new {
                a = dataType.FullName.GetHashCode(),
                b = genericArgs[0].FullName.GetHashCode()
            }.GetHashCode();

            if (genericArgs.Length > 1) {
                // unchecked lets the multiply-and-add wrap on overflow instead of throwing.
                unchecked {
                    for (var i = 1; i < genericArgs.Length; ++i) {
                        keyHashCode = keyHashCode * 31 + genericArgs[i].FullName.GetHashCode();
                    }
                }
            }

            // The lookup and the insert take the lock separately, so two threads can both build
            // the same type; the later write wins, and since the runtime returns one Type object
            // per set of generic arguments, both hold the same value.
            lock (sGenericTypeDict) {
                if (sGenericTypeDict.TryGetValue(keyHashCode, out var foundType)) {
                    return foundType;
                }
            }

            // Built outside the lock; if the arguments don't fit the definition, MakeGenericType
            // throws and nothing is cached.
            var newType = dataType.MakeGenericType(genericArgs);

            lock (sGenericTypeDict) {
                sGenericTypeDict[keyHashCode] = newType;
            }

            return newType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MethodInfo GetMethodInfo(Delegate d) {
            return d.Method;
        }

        /// <summary>
        /// Only a body that is a plain member access, like x =&gt; x.Name, passes; with TItem as
        /// object and an int member the body becomes a conversion around x.Id, the cast yields null
        /// and the method throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MemberInfo GetMemberInfo<TModel, TItem>(Expression<Func<TModel, TItem>> expr) {
            var member = expr.Body as MemberExpression;

            if (member != null) {
                return member.Member;
            }

            throw new ArgumentException($"Expression '{expr}' does not refer to a field or property.");
        }

        //////////////////////////////////
        // Generating Methods
        //////////////////////////////////
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PropertyCopyDelegate<T> GeneratePropertyCopyDelegate<T>(IEnumerable<PropertyInfo> properties, Module module = null) {
            // The dynamic method takes (source, target) of type T; skipVisibility lets the emitted
            // code reach non-public types and accessors, and it is attached to the given module or
            // T's own.
            var method = new DynamicMethod(
                name: "BatchCopyProperties",
                returnType: typeof(void),
                parameterTypes: new[] {
                    typeof(T),
                    typeof(T)
                },
                m: module ?? typeof(T).Module,
                skipVisibility: true
            );

            var il = method.GetILGenerator();

            // properties is enumerated once, here; each needs a public getter and setter, since
            // parameterless GetGetMethod and GetSetMethod return only public accessors and Emit
            // rejects a null method.
            foreach (var property in properties) {
                il.Emit(OpCodes.Ldarg_1); // Load model to be copied to     => [copied model]
                il.Emit(OpCodes.Ldarg_0); // Load model to be copied from   => [copied model] [model]
                il.Emit(OpCodes.Callvirt, property.GetGetMethod()); // get_property       => [copied model] [property value]
                il.Emit(OpCodes.Callvirt, property.GetSetMethod()); // set_property     => empty
            }

            // Ret is emitted even when properties is empty, which yields a delegate that does
            // nothing.
            il.Emit(OpCodes.Ret);

            // CreateDelegate completes the dynamic method; the call runs inside Trace.Log with a
            // message and debug level 1, and what it returns is used as the delegate.
            var copyFunc = Trace.Log($"Generating batch copy for type '{typeof(T).Name}'",
                () => (PropertyCopyDelegate<T>)method.CreateDelegate(typeof(PropertyCopyDelegate<T>)),
                debugLevel: 1
            );

            return copyFunc;
        }

        //////////////////////////////////
        // Fields / Properties / Methods
        //////////////////////////////////

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<FieldInfo> GetAttributeTaggedFields<TAttributeType>(Type classType, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public) where TAttributeType : Attribute {
            // Lazy: fields are fetched when enumeration starts and filtered as the caller
            // iterates. HasAttribute on a MemberInfo always checks the inherited set.
            var fieldInfoArray = classType.GetFields(bindingFlags);
            foreach (var fieldInfo in fieldInfoArray) {
                if (HasAttribute<TAttributeType>(fieldInfo)) {
                    yield return fieldInfo;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<PropertyInfo> GetAttributeTaggedProperties<TAttributeType>(Type classType, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public) where TAttributeType : Attribute {
            // Same deferred filtering as for fields, applied to properties.
            var propertyInfoArray = classType.GetProperties(bindingFlags);
            foreach (var propertyInfo in propertyInfoArray) {
                if (HasAttribute<TAttributeType>(propertyInfo)) {
                    yield return propertyInfo;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<MethodInfo> GetAttributeTaggedMethods<TAttributeType>(Type classType, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public) where TAttributeType : Attribute {
            // Same deferred filtering, applied to methods.
            var methodInfoArray = classType.GetMethods(bindingFlags);
            foreach (var methodInfo in methodInfoArray) {
                if (HasAttribute<TAttributeType>(methodInfo)) {
                    yield return methodInfo;
                }
            }
        }

        //////////////////////////////////
        // Attributes
        //////////////////////////////////

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HashSet<Type> GetAttributeHashset(MemberInfo attributeKey, bool inherit) {
            // Created on first use rather than in the static initialiser.
            if (sMemberAttributeCaches == null) {
                sMemberAttributeCaches = new ConcurrentDictionary<MemberInfo, AttributeCache>();
            }

            // Both sets are computed on the first miss, so later queries with either inherit value
            // are served from the cache.
            if (!sMemberAttributeCaches.TryGetValue(attributeKey, out var cache)) {
                cache = new AttributeCache();

                var localAttributes = attributeKey.GetCustomAttributes(false);
                var inheritedAttributes = attributeKey.GetCustomAttributes(true);
                // Only exact attribute types are stored, so Contains matches exact types: a member
                // tagged with DerivedAttr : BaseAttr makes HasAttribute<BaseAttr> return false.
                cache.LocalAttributes.UnionWith(localAttributes.Select(x => x.GetType()));
                cache.InheritedAttributes.UnionWith(inheritedAttributes.Select(x => x.GetType()));

                // If another thread added a cache first, TryAdd keeps that one and this call
                // returns its own copy, which holds the same types.
                sMemberAttributeCaches.TryAdd(attributeKey, cache);
            }

            // The returned set is the shared cached instance; callers must not modify it.
            return inherit ? cache.InheritedAttributes : cache.LocalAttributes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HashSet<Type> GetAttributeHashset(Assembly attributeKey, bool inherit) {
            // Same caching scheme as the member overload, in a separate dictionary keyed by
            // assembly.
            if (sAssemblyAttributeCaches == null) {
                sAssemblyAttributeCaches = new ConcurrentDictionary<Assembly, AttributeCache>();
            }

            if (!sAssemblyAttributeCaches.TryGetValue(attributeKey, out var cache)) {
                cache = new AttributeCache();

                // Attribute.GetCustomAttributes is the assembly overload; the Select keeps only
                // each attribute's type.
                var localAttributes = Attribute.GetCustomAttributes(attributeKey, false);
                var inheritedAttributes = Attribute.GetCustomAttributes(attributeKey, true);
                cache.LocalAttributes.UnionWith(localAttributes.Select(x => x.GetType()));
                cache.InheritedAttributes.UnionWith(inheritedAttributes.Select(x => x.GetType()));

                sAssemblyAttributeCaches.TryAdd(attributeKey, cache);
            }

            return inherit ? cache.InheritedAttributes : cache.LocalAttributes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasAttribute<TAttributeType>(MemberInfo member) where TAttributeType : Attribute {
            // No inherit parameter here; member queries always use the inherited set.
            var m = GetAttributeHashset(member, true);
            return m.Contains(typeof(TAttributeType));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasAttribute<TAttributeType>(Type classType, bool inherit = true) where TAttributeType : Attribute {
            // GetTypeInfo turns the type into a MemberInfo so it shares the member cache; inherit
            // defaults to true.
            var m = GetAttributeHashset(classType.GetTypeInfo(), inherit);
            return m.Contains(typeof(TAttributeType));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasAttribute<TAttributeType>(Assembly assembly, bool inherit = false) where TAttributeType : Attribute {
            // Assembly queries default to the local set.
            var m = GetAttributeHashset(assembly, inherit);
            return m.Contains(typeof(TAttributeType));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryGetAttribute<TAttributeType>(MemberInfo member, out TAttributeType firstInstance) {
            // Not cached, unlike HasAttribute, and GetCustomAttributes with a type also returns
            // subclasses of TAttributeType; "first" is whichever instance reflection lists first.
            var attributes = member.GetCustomAttributes(typeof(TAttributeType), true).Cast<TAttributeType>().ToArray();

            if (attributes.Length > 0) {
                firstInstance = attributes[0];
                return true;
            }

            firstInstance = default(TAttributeType);
            return false;
        }

        //////////////////////////////////
        // Assemblies Types
        //////////////////////////////////

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Type> GetTypesInAssembly(
            Assembly assembly,
            Predicate<Type> predicate = null
        ) {
            // Any exception while listing types, such as a type that fails to load, leaves the
            // whole assembly contributing no types.
            var types = default(Type[]);
            try {
                types = (sGetTypesInAssemblyFunc ?? (a => a.GetTypes()))(assembly);
            } catch (Exception) {
                types = new Type[0];
            }

            // Null entries are skipped before the predicate sees them; the result is deferred, so
            // the predicate runs during the caller's enumeration.
            return types.Where(t => t != null && (predicate == null || predicate(t)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type GetTypeInAllLoadedAssemblies(string typeName) {
            // Throw an exception if the type cannot be found.
            if (TryGetTypesInAllLoadedAssemblies(t => t.Name == typeName).FirstOrDefault() is Type foundType) return foundType;

            throw new TypeLoadException("TypeNotFoundException: Unable to load type. Type Name = '" + typeName + "'");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type TryGetFullNameTypeInAllLoadedAssemblies(string typeFullName) {
            var typeDescriptor = new TypeDescriptor(typeFullName);

            // Perf optimization: Try to find type in domain without iterating the type graph.
            var foundType = Assembly.GetExecutingAssembly().GetType(typeFullName.Replace('.', '+'), false);

            // Not found? Try the fully qualified name route.
            return foundType ?? TryGetTypeFromDescriptor(typeDescriptor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type TryGetTypeFromDescriptor(TypeDescriptor typeDescriptor) {
            // Perf optimization: Try to find type in domain without iterating the type graph.
            var foundType = Assembly.GetExecutingAssembly().GetType(typeDescriptor.FullName.Replace('.', '+'), false);
            if (foundType != null) {
                return foundType.MakeGenericTypeWithGenericArguments(typeDescriptor.GenericArguments);
            }

            // Regular conversion
            var genericArgTypeArray = typeDescriptor.GenericArguments.Select(genArg => new { genericParamType = TryGetTypeFromDescriptor(genArg) }).ToArray();

            // Type.Name of a generic type carries its arity suffix, such as List`1, so BaseName
            // must include it to match a generic type.
            foreach (var item in TryGetTypesInAllLoadedAssemblies(t => t.Name == typeDescriptor.BaseName)) {
                // For non-generic types like ints or strings
                if (!item.IsGenericType && genericArgTypeArray.Length == 0) return item;
                // For generic types defined generically i.e. SetCollection<T>
                if (typeDescriptor.GenericDefinition && item.IsGenericType) return item.GetGenericTypeDefinition();
                // For generic types with exact inherited binding flags specified in descriptor
                if ((typeDescriptor.GenericDefinition || genericArgTypeArray.Length > 0) && item.IsGenericType) return item.MakeGenericType(genericArgTypeArray.Select(arg => arg.genericParamType).ToArray());
            }

            // Null when no loaded type with that name fits any case.
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type MakeGenericTypeWithGenericArguments(this Type type, TypeDescriptor[] genericArguments) {
            // A generic definition gets the described arguments; any other type, or no arguments, stays as it is.
            if (!type.IsGenericTypeDefinition || genericArguments.Length == 0) {
                return type;
            }

            // The count must equal the definition's arity: Dictionary`2 given one descriptor makes
            // MakeGenericType throw ArgumentException.
            return type.MakeGenericType(genericArguments.Select(TryGetTypeFromDescriptor).ToArray());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Type> GetTypesInAllLoadedAssemblies(Predicate<Type> predicate) {
            // The iterator is deferred, so the assembly list is taken when enumeration starts;
            // assemblies loaded later in the loop are not visited.
            var assemblyArray = AppDomain.CurrentDomain.GetAssemblies();
            for (var i = 0; i < assemblyArray.Length; i++) {
                using (var typeEnum = GetTypesInAssembly(assemblyArray[i], predicate).GetEnumerator()) {
                    while (typeEnum.MoveNext()) {
                        yield return typeEnum.Current;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Type> TryGetTypesInAllLoadedAssemblies(Predicate<Type> predicate) {
            // Forwards with an assembly filter that accepts every assembly.
            return GetTypesInLoadedAssemblies(a => true, predicate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Type> GetTypesInLoadedAssemblies(Predicate<Assembly> assemblyPredicate, Predicate<Type> predicate) {
            var assemblyArray = AppDomain.CurrentDomain.GetAssemblies();
            for (var i = 0; i < assemblyArray.Length; i++) {
                // The assembly filter runs before any types are listed, so a rejected assembly
                // never pays the GetTypes cost.
                if (!assemblyPredicate(assemblyArray[i])) {
                    continue;
                }

                // using disposes the inner enumerator when the caller stops early.
                using (var typeEnum = GetTypesInAssembly(assemblyArray[i], predicate).GetEnumerator()) {
                    while (typeEnum.MoveNext()) {
                        yield return typeEnum.Current;
                    }
                }
            }
        }

        //////////////////////////////////
        // Field / Property Access
        //////////////////////////////////

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T AccessInternalField<T>(this Type type, object obj, string memberName) {
            // Instance plus NonPublic finds neither static nor public fields; a missing field
            // throws DataMisalignedException from AccessField.
            return type.AccessField<T>(obj, memberName, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T AccessPublicField<T>(this Type type, object obj, string fieldName) {
            return type.AccessField<T>(obj, fieldName, BindingFlags.Instance | BindingFlags.Public);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T AccessField<T>(this Type type, object obj, string fieldName, BindingFlags bindingFlags) {
            var value = default(T);
            var field = type.GetField(fieldName, bindingFlags);
            var isSet = false;

            if (field != null) {
                value = (T)field.GetValue(obj);
                isSet = true;
            }

            if (!isSet) {
                throw new DataMisalignedException("Couldn't find InternalsVisibleToAttribute on " + type.Name + ".  Try adding a breakpoint / logging to 'AccessInternalField' to see whether the removal of this could result in undesired behavior.");
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetInternalField<T>(this Type type, object obj, T val, string memberName) {
            var fieldInfo = type.GetField(memberName, BindingFlags.Instance | BindingFlags.NonPublic);
            var isSet = false;

            if (fieldInfo != null) {
                fieldInfo.SetValue(obj, val);
                isSet = true;
            }

            if (!isSet) {
                throw new DataMisalignedException("Couldn't find InternalsVisibleToAttribute on " + type.Name + ".  Try adding a breakpoint / logging to 'SetInternalField' to see whether the removal of this could result in undesired behavior.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T AccessInternalProperty<T>(this Type type, object obj, string propertyName) {
            return type.AccessProperty<T>(obj, propertyName, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T AccessPublicProperty<T>(this Type type, object obj, string propertyName) {
            return type.AccessProperty<T>(obj, propertyName, BindingFlags.Instance | BindingFlags.Public);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T AccessProperty<T>(this Type type, object obj, string propertyName, BindingFlags bindingFlags) {
            var value = default(T);
            var field = type.GetProperty(propertyName, bindingFlags);
            var isSet = false;

            if (field != null) {
                value = (T)field.GetValue(obj);
                isSet = true;
            }

            if (!isSet) {
                throw new DataMisalignedException("Couldn't find InternalsVisibleToAttribute on " + type.Name + ".  Try adding a breakpoint / logging to 'AccessInternalField' to see whether the removal of this could result in undesired behavior.");
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object AccessPublicFieldUnsafe(this Type type, object obj, string fieldName) {
            var m = type.GetMethod("UnsafeAccess", BindingFlags.Instance | BindingFlags.NonPublic, Type.DefaultBinder, new[] { kStringType }, null);
            var value = m.Invoke(obj, new[] { fieldName });
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object InvokeInternalMethod(this Type type, string methodName, object obj = null, object[] parameters = null) {
            // Parameter types come from each argument's runtime type, with object for null:
            // parameters { 5, null } yields { Int32, Object }; no parameters means an empty type
            // list.
            return type.InvokeInternalMethod(methodName, parameters?.Select(x => x?.GetType() ?? typeof(object)).ToArray() ?? Type.EmptyTypes, parameters, obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object InvokeInternalMethod(this Type type, string methodName, Type[] paramTypes, object[] parameters, object obj = null) {
            // Searches non-public instance and static methods only; pass obj as null for a static
            // one.
            var method = type.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, null, CallingConventions.Any, paramTypes, null);
            var value = default(object);

            if (method != null) {
                value = method.Invoke(obj, parameters);
                return value;
            }

            // Null both when no method matches and when the invoked method returns void.
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IterateOnCollectionTypes(object collection, CollectionIterationCallback onItem) {
            var encounteredCollectionType = false;

            // IEnumerable<object> matches sequences of reference types through covariance:
            // List<string> qualifies, List<int> does not. Items are copied into an array before
            // any callback runs; Count() and the copy loop each enumerate, so the sequence must
            // yield the same items both times.
            if (collection is IEnumerable<object> listEnum) {
                encounteredCollectionType = true;
                var items = new object[listEnum.Count()];
                var i = 0;

                foreach (var item in listEnum) items[i++] = item;


                for (var x = 0; x < items.Length; x++)
                    onItem(ref items[x]);
            }

            // Dictionary<string,string> reaches only this branch, since its KeyValuePair elements
            // are structs and not IEnumerable<object>. All keys are visited before any value.
            if (collection is IDictionary dict) {
                encounteredCollectionType = true;
                var items = new DictionaryEntry[dict.Count];
                var i = 0;

                foreach (DictionaryEntry item in dict) items[i++] = item;


                for (var x = 0; x < items.Length; x++) {
                    var casted = (object)(items[x].Key);
                    onItem(ref casted);
                    items[x].Key = casted;
                }

                for (var x = 0; x < items.Length; x++) {
                    var casted = (object)(items[x].Value);
                    onItem(ref casted);
                    items[x].Value = casted;
                }
            }

            // Fallback for sequences not matched above, like List<int> or a string, whose items
            // arrive boxed. It reports true only after at least one item, so an empty ArrayList
            // returns false while an empty List<string> returns true.
            if (!encounteredCollectionType && collection is IEnumerable enumerable) {
                foreach (var item in enumerable) {
                    var caught = item;
                    onItem(ref caught);
                    encounteredCollectionType = true;
                }
            }

            return encounteredCollectionType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IteratePotentialReferencesOnCollectionTypes(object collection, CollectionIterationReadOnlyCallback onItem, out bool hasPotentialRef) {
            // Only IEnumerable<object> qualifies; Any stops at the first item whose callback
            // returns true. Both outputs are false for an empty or unmatched collection, or when
            // no callback returns true.
            var encounteredCollectionType = collection is IEnumerable<object> listEnum && listEnum.Any(item => onItem(item));
            hasPotentialRef = encounteredCollectionType;
            return encounteredCollectionType;
        }

        //////////////////////////////////
        // Derived types
        //////////////////////////////////

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Type> FindAllDerivedTypes<T>() {
            return FindAllDerivedTypes(typeof(T));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IEnumerable<Type> FindAllDerivedTypes(Type parentType) {
            var appAssemblies = AppDomain.CurrentDomain.GetAssemblies().ToArray();
            for (var i = 0; i < appAssemblies.Length; i++) {
                var types = GetTypesInAssembly(appAssemblies[i]).ToArray();
                for (var j = 0; j < types.Length; j++) {
                    if (types[j].IsSubclassOf(parentType)) {
                        yield return types[j];
                    }
                }
            }
        }

        //////////////////////////////////
        // Misc
        //////////////////////////////////

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void InvokeStaticConstructor(Type type) {
            // The runtime runs a static constructor at most once, so calling this after it already
            // ran has no further effect.
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFriendlyTypeName(Type type) {
            // Every "System." occurrence is removed, including inside generic arguments:
            // "System.Collections.Generic.List`1[System.Int32]" becomes
            // "Collections.Generic.List`1[Int32]".
            return type.ToString().Replace("System.", "");
        }

        //////////////////////////////////
        // Reflected Info Class
        //////////////////////////////////

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSubClassOfGeneric(this Type child, Type parent) {
            if (child == parent)
                return false;

            if (child.IsSubclassOf(parent))
                return true;

            // Ends with false once the walk reaches object or runs past the root to null.
            while (!VerifyGenericArguments(parent, child)) {
                if (child == typeof(object))
                    return false;

                if (child == null)
                    return false;

                child = child.BaseType;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Type GetFullTypeDefinition(Type type) {
            // List<int> becomes List<>; non-generic types and open definitions come back
            // unchanged.
            return type.IsGenericType ? type.GetGenericTypeDefinition() : type;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool VerifyGenericArguments(Type parent, Type child) {
            if (child == null)
                return false;

            // Reduces child to its generic definition, if it has one, before comparing with
            // parent.
            var genericTypeDefinition = child.IsGenericType ? child.GetGenericTypeDefinition() : child;
            return (genericTypeDefinition == parent);
        }

    }

    public sealed class SingleAppInstance : IDisposable {

        /// <summary> Takes the named system mutex; only the instance that created it is the only instance. </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SingleAppInstance(string mutexName) {
            // Initial ownership is granted only when this call creates the mutex; if another
            // process already made it, created is false and neither ownership nor the
            // only-instance flag is set.
            mMutex = new Mutex(true, mutexName, out mMutexCreated);
            mHasMutexAcquired = mMutexCreated;
            mIsOnlyInstance = mMutexCreated;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose() {
            if (mMutex != null) {
                if (mHasMutexAcquired) {
                    mMutex.ReleaseMutex();
                    // Cleared so that a second Dispose skips the release.
                    mHasMutexAcquired = false;
                }

                if (mMutexCreated) {
                    mMutex.Dispose();
                }
            }

            mIsOnlyInstance = false;
        }

        private Mutex mMutex;
        private bool mHasMutexAcquired;
        /// <summary>
        /// Keeps its value after Dispose, unlike the other two flags.
        /// </summary>
        private bool mMutexCreated;

        private bool mIsOnlyInstance;
        public bool IsOnlyInstance {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mIsOnlyInstance; }
        }

        /// <summary>
        /// True from construction until Dispose releases the mutex, and only for the instance that
        /// created it.
        /// </summary>
        public bool HasLock {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mHasMutexAcquired; }
        }

    }

}
