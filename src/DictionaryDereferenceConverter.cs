/*
 * Provides a dereference converter for dictionary owner types that the string and int converters
 * leave, such as string-keyed dictionaries of other value types or dictionaries with int keys.
 * The bracket text is converted to the dictionary's key type, and the element type is the
 * dictionary's value type (object for a non-generic IDictionary).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Carbon.Core.Extensions;

namespace Carbon.Core
{
    public class DictionaryDereferenceConverter : DereferenceConverter
    {
        private Type mKeyType = typeof(object);

        #region Constructor

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DictionaryDereferenceConverter()
        {
            OnGetElement = TryGetElement;
            OnGetElementType = GetElementType;
        }

        #endregion

        #region Static

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DereferenceConverter GetConverter(Type nodeOwnerType)
        {
            if (!nodeOwnerType.ImplementsInterface(typeof(IDictionary)))
            {
                return null;
            }

            return new DictionaryDereferenceConverter();
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Type GetElementType(Type nodeOwnerType, string path)
        {
            foreach (Type interfaceType in nodeOwnerType.GetInterfaces())
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                {
                    Type[] arguments = interfaceType.GetGenericArguments();
                    mKeyType = arguments[0];
                    return arguments[1];
                }
            }

            return typeof(object);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TryGetElement(object elementOwner, string path, out object element)
        {
            // For example, "7" reads key 7 of a Dictionary<int, T>; a missing key gives null.
            object key = mKeyType == typeof(object) ? path : Convert.ChangeType(path, mKeyType, CultureInfo.InvariantCulture);
            IDictionary dictionary = (IDictionary)elementOwner;
            element = dictionary[key];
            return dictionary.Contains(key);
        }

        #endregion
    }
}
