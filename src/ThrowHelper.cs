/*
 * Gathers methods that each throw one fixed exception, so callers raise a standard error with a
 * single call. The two ThrowIf checks pass when their argument is non-null and otherwise defer to
 * ThrowKeyCanNotBeNull or ThrowValueCanNotBeNull.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    internal static class ThrowHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowNotImplementedException()
        {
            throw new NotImplementedException();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowKeyNotFoundException()
        {
            throw new System.Collections.Generic.KeyNotFoundException();
        }

        /// <summary>
        /// Throws ArgumentException with only a message and no parameter name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowArrayLengthTooSmall()
        {
            throw new ArgumentException("The destination array is too small.");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowArrayNotValid()
        {
            throw new ArgumentException("The destination array is not valid.");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowArrayTypeNotSupported()
        {
            throw new ArgumentException("The destination array type is not supported.");
        }
        /// <summary>
        /// A boxed value type is never null here, so value-type keys always pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowIfKeyNotValid(object key)
        {
            if (key == null)
            {
                ThrowKeyCanNotBeNull();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowIfValueNotValid(object value)
        {
            if (value == null)
            {
                ThrowValueCanNotBeNull();
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowKeyCanNotBeNull()
        {
            // The parameter name is "key" whatever the caller's own parameter is called;
            // ThrowValueCanNotBeNull uses "value" the same way.
            throw new ArgumentNullException("key");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowValueCanNotBeNull()
        {
            throw new ArgumentNullException("value");
        }
        /// <summary>
        /// Also a plain ArgumentException, told apart from the other array errors only by its
        /// message text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowLowerBoundNotZero()
        {
            throw new ArgumentException("The array's lower bound must be zero.");
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowMultiDimentionArrayNotSupported()
        {
            throw new ArgumentException("Multi-dimensional arrays are not supported.");
        }
        /// <summary>
        /// NotSupportedException with the default message, like the NotImplementedException from
        /// ThrowNotImplementedException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ThrowNotSupportedOperation()
        {
            throw new NotSupportedException();
        }
    }
}
