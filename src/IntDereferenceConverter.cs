/*
 * Provides a dereference converter for owner types that enumerate int, float or string, reading
 * elements through an indexer named "Item" that takes an int. GetConverter returns a new instance
 * for each dereference node, so each node keeps its own mDereferenceGetter. The static argument
 * arrays are reused across calls to avoid allocating an argument array on every lookup.
 * GetElementType must run before TryGetElement, because it stores the getter that TryGetElement
 * uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Carbon.Core.Extensions;

namespace Carbon.Core
{
    public class IntDereferenceConverter : DereferenceConverter
    {
        private static Type[] sWorkingTypeArray = new Type[] { typeof(int) };
        private static object[] sWorkingPathDereferenceArray = new object[1];

        private PropertyInfo mDereferenceGetter;

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IntDereferenceConverter()
        {
            OnGetElement = TryGetElement;
            OnGetElementType = GetElementType;
        }

        #endregion

        #region Static

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DereferenceConverter GetConverter(Type nodeOwnerType)
        {
            // Only these three element types are recognised. An owner enumerating any other
            // element type falls through to the next factory.
            if (nodeOwnerType.ImplementsInterface(typeof(IEnumerable<int>))
                    || nodeOwnerType.ImplementsInterface(typeof(IEnumerable<float>))
                    || nodeOwnerType.ImplementsInterface(typeof(IEnumerable<string>)))
            {
                return new IntDereferenceConverter();
            }

            return null;
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Type GetElementType(Type nodeOwnerType, string path)
        {
            // Looks up the C# indexer by its reflected name and a single int parameter. For
            // example, List<int> yields an Item property whose type, int, becomes the element
            // type.
            PropertyInfo indexer = nodeOwnerType.GetProperty(SELRENEXPropertyPath.kDereferenceOverloadField, sWorkingTypeArray);
            if (indexer == null)
            {
                if (nodeOwnerType.IsArray)
                {
                    indexer = typeof(IList<>).MakeGenericType(nodeOwnerType.GetElementType()).GetProperty(SELRENEXPropertyPath.kDereferenceOverloadField, new Type[1]
                    {
                        typeof(int)
                    });
                    sWorkingPathDereferenceArray[0] = int.Parse(path);
                    mDereferenceGetter = indexer;
                    return indexer.PropertyType;
                }

                // A non-array owner without an int indexer throws. DereferencePathNode catches
                // this and tries its next converter.
                throw new ArgumentException("There is no overload for the passed-in type! Ensure the passed-in type is supported and the overload is defined for the int type.");
            }

            mDereferenceGetter = indexer;
            return indexer.PropertyType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetElement(object elementOwner, string path, out object element)
        {
            // The bracket text must parse as an int. For example, "2" reads owner[2], while
            // non-numeric text throws FormatException.
            sWorkingPathDereferenceArray[0] = int.Parse(path);
            element = mDereferenceGetter.GetValue(elementOwner, sWorkingPathDereferenceArray);
            return true;
        }

        #endregion
    }
}
