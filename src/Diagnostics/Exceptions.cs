// Exceptions: throw helpers of the service code.
using System;
using System.Collections.Generic;

namespace Carbon.Core
{
    /// <summary>
    /// Every helper throws unconditionally except Conditional, so a call to any other helper never
    /// returns.
    /// </summary>
    public static class Exceptions
    {
        public static void BadOperation(string message)
        {
            throw new InvalidOperationException(message);
        }

        public static void NullArgument(string name)
        {
            throw new ArgumentNullException(name);
        }

        public static void NotImplemented(object source, string message)
        {
            // The text joins source's ToString with the message; a null source leaves it beginning
            // with ": ".
            throw new NotImplementedException(source + ": " + message);
        }

        public static void NotFound(string message)
        {
            throw new KeyNotFoundException(message);
        }

        /// <summary> Throws when the condition holds. </summary>
        public static void Conditional(bool condition, string message)
        {
            // Throws when the condition is true, the reverse of Assert.IsTrue.
            if (condition)
                throw new InvalidOperationException(message);
        }
    }
}
