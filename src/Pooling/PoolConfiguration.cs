using System;
using LitJson;

namespace Carbon.Core.Pooling
{
    /// <summary> Configuration required by a pool for initialization. </summary>
    /// <remarks> Contained within <see cref="PoolManager"/> keyed by the actual or base type. The type's full name is used as a key when reading from file. </remarks>
    public sealed class PoolConfiguration
    {
        /// <summary> The untyped type - must be looked up by the pooling system at runtime after making sure everything is loaded.
        /// </summary>
        [PropertyMetadata(true, "Type", "Pool Config", "The type for which this pool configuration applies")]
        public TypeDescriptor TypeDescriptor
        {
            get => mTypeDescriptor;
            set => mTypeDescriptor = value;
        }

        [DirectCopyOnMigration]
        [JsonIgnore(JsonIgnore.Serializing | JsonIgnore.Deserializing)]
        [PropertyMetadata(false, "", "", "")]
        public Type ResolvedType
        {
            get => mResolvedType;
            private set => mResolvedType = value;
        }

        /// <summary> The number of instances to preallocate. </summary>
        [PropertyMetadata(true, "Pool Size", "Pool Config", "The number of instances to preallocate when warming up the pool")]
        public int PoolSize
        {
            get => mPoolSize;
            set => mPoolSize = value;
        }

        private TypeDescriptor mTypeDescriptor;
        private Type mResolvedType;
        private int mPoolSize;

        /// <summary> Must be called after all types are loaded, and there is no way to get the type from its name. </summary>
        public void ResolveType()
        {
            if (ResolvedType == null)
            {
                ResolvedType = ReflectionTypeHelpers.TryGetTypeFromDescriptor(TypeDescriptor);
            }
        }
    }
}
