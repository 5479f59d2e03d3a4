/*
 * Provides a dereference converter for list-like owner types. The static GetConverter factory
 * returns a new instance when the owner type is a list or collection, or exactly IEnumerable.
 * Otherwise it returns null, so the path builder moves on to the next factory. GetElementType
 * chooses the element type through a chain of type checks. TryGetElement reads an element when the
 * bracket text parses as an integer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Extensions;

using TypeCache = Carbon.Core.CommonTypeCache;

namespace Carbon.Core
{
    public class ArrayDereferenceConverter : DereferenceConverter
    {
        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ArrayDereferenceConverter()
        {
            OnGetElement = TryGetElement;
            OnGetElementType = GetElementType;
        }

        #endregion

        #region Static

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DereferenceConverter GetConverter(Type nodeOwnerType)
        {
            // The comparison with typeof(IEnumerable) is exact, so types that merely implement
            // IEnumerable must pass IsListOrCollection to be accepted.
            if (!nodeOwnerType.IsListOrCollection() && nodeOwnerType != typeof(IEnumerable))
            {
                return null;
            }

            return new ArrayDereferenceConverter();
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Type GetElementType(Type nodeOwnerType, string path)
        {
            Type elementType;

            // Arrays report their element type directly. For example, int[] gives int.
            if (nodeOwnerType.IsArray)
            {
                elementType = nodeOwnerType.GetElementType();
            }
            else if (nodeOwnerType == TypeCache.kListType)
            {
                elementType = typeof(object);
            }
            else if (nodeOwnerType == TypeCache.kCollectionType)
            {
                elementType = typeof(object);
            }
            else if (nodeOwnerType.IsGenericType)
            {
                Type genericTypeDef = nodeOwnerType.GetGenericTypeDefinition();

                if (genericTypeDef == TypeCache.kListGenericType || genericTypeDef == TypeCache.kCollectionGenericType
                        || genericTypeDef == TypeCache.kSELRENEXCollectionType)
                {
                    elementType = nodeOwnerType.GetGenericArguments()[0];
                }
                else
                {
                    // A generic type that is not one of the cached types throws unless it is an
                    // interface. Generic interfaces fall back to object.
                    if (!nodeOwnerType.IsInterface)
                    {
                        throw new ArgumentException(string.Format("The root type {0} does not inherit a supported generic IList or ICollection interface. Cannot generate node.", nodeOwnerType.AssemblyQualifiedName));
                    }

                    // Handle generic interface boxing as a best effort
                    elementType = typeof(object);
                }
            }
            else
            {
                // A non-generic, non-array type that is not an interface throws. Non-generic
                // interfaces get object as their element type.
                if (!nodeOwnerType.IsInterface)
                {
                    throw new ArgumentException(string.Format("The root type {0} does not inherit a supported generic IList or ICollection interface. Cannot generate node.", nodeOwnerType.AssemblyQualifiedName));
                }

                elementType = typeof(object);
            }

            return elementType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetElement(object elementOwner, string path, out object element)
        {
            // Only numeric text is accepted. For example, "3" reads index 3 through the owner's
            // IList indexer (arrays and lists alike), while "abc" returns false with a null
            // element. An index out of range throws.
            if (int.TryParse(path, out int index))
            {
                IList list = (IList)elementOwner;
                element = list[index];
                return true;
            }

            element = null;
            return false;
        }

        #endregion
    }
}
