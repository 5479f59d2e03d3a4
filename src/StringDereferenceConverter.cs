/*
 * Provides a dereference converter for string-keyed owners such as string dictionaries and
 * INamedBlackboardContainer implementations. It reads values through an "Item" indexer that takes
 * a string. Each node gets its own instance, so the getter stored by GetElementType belongs to
 * that node. The one-slot argument array is static and reused on every lookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Carbon.Core.Extensions;

namespace Carbon.Core
{
    public class StringDereferenceConverter : DereferenceConverter
    {
        private static Type[] sWorkingTypeArray = new Type[] { typeof(string) };
        private static object[] sWorkingPathDereferenceArray = new object[1];

        private PropertyInfo mDereferenceGetter;

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        private StringDereferenceConverter()
        {
            OnGetElement = TryGetElement;
            OnGetElementType = GetElementType;
        }

        #endregion

        #region Static

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DereferenceConverter GetConverter(Type nodeOwnerType)
        {
            // Only dictionaries with int, float or string values are matched here, besides
            // INamedBlackboardContainer. Other string-keyed dictionaries fall through to later
            // factories.
            if (nodeOwnerType.ImplementsInterface(typeof(IDictionary<string, int>))
                    || nodeOwnerType.ImplementsInterface(typeof(IDictionary<string, float>))
                    || nodeOwnerType.ImplementsInterface(typeof(IDictionary<string, string>))
                    || nodeOwnerType.ImplementsInterface(typeof(Dictionary<string, string>))
                    || nodeOwnerType.ImplementsInterface(typeof(INamedBlackboardContainer)))
            {
                return new StringDereferenceConverter();
            }

            return null;
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Type GetElementType(Type nodeOwnerType, string path)
        {
            PropertyInfo indexer = nodeOwnerType.GetProperty(SELRENEXPropertyPath.kDereferenceOverloadField, sWorkingTypeArray);
            if (indexer == null)
            {
                // An owner that passes the factory but has no string indexer throws.
                // DereferencePathNode then logs the failure and tries its next converter.
                throw new ArgumentException("There is no overload for the passed-in type! Ensure the passed-in type is supported and the overload is defined for the string type.");
            }

            mDereferenceGetter = indexer;
            return indexer.PropertyType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetElement(object elementOwner, string path, out object element)
        {
            // The bracket text is passed as the key unchanged. For example, the path
            // "scores[alice]" looks up the key "alice" with no quotes and no trimming.
            sWorkingPathDereferenceArray[0] = path;
            try
            {
                element = mDereferenceGetter.GetValue(elementOwner, sWorkingPathDereferenceArray);
            }
            catch (TargetInvocationException e)
            {
                if (e.InnerException is KeyNotFoundException)
                {
                    element = null;
                    return false;
                }
                throw;
            }

            return true;
        }

        #endregion
    }
}
