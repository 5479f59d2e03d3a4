// Asserts of the runtime, the numerics and the collections: each throws on a failed condition.
using System;

namespace Carbon.Core.Validation
{
    /// <summary>
    /// Every assert in these namespaces throws InvalidOperationException when it fails; none of
    /// them logs and carries on.
    /// </summary>
    public static class Assert
    {
        public static void True(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("Assertion failed");
        }
    }
}

namespace Carbon.Core.Diagnostics
{
    public static class Assert
    {
        /// <summary>
        /// A null message falls back to "Assertion failed".
        /// </summary>
        public static void IsTrue(bool condition, string message = null)
        {
            if (!condition)
                throw new InvalidOperationException(message ?? "Assertion failed");
        }
    }
}

namespace Carbon.Core.Assertion
{
    public static class Asserts
    {
        /// <summary>
        /// Never returns; it always throws with the given message.
        /// </summary>
        public static void Fail(string message)
        {
            throw new InvalidOperationException(message);
        }
    }
}

namespace Carbon.Core.Numerics.Q64
{
    internal static class Validation
    {
        /// <summary>
        /// A failure goes through Fail, so both paths throw the same exception type.
        /// </summary>
        public static void Assert(bool condition, string message = null)
        {
            if (!condition)
                Fail(message ?? "Assertion failed");
        }

        public static void Fail(string message)
        {
            throw new InvalidOperationException(message);
        }
    }
}
