/*
 * Wraps a StringBuilder taken from the per-thread pool so that disposing the wrapper, usually at
 * the end of a using block, gives the builder back. The wrapper only holds the reference and does
 * not clear the builder itself.
 */
using System.Runtime.CompilerServices;
using System.Text;

using Carbon.Core.Pooling;

namespace Carbon.Core
{
    /// <summary>
    /// A wrapper around StringBuilder that will return its corresponding object to the StringBuilder
    /// pool when it goes out of scope.
    /// </summary>
    /// <example>
    /// <code>
    /// using (TempStringBuilder tempSB = StringBuilderPool.Reserve())
    /// {
    ///     tempSB.Value.Append("This string builder will return to pool when the scope ends.");
    /// }
    /// </code>
    /// </example>
    public struct TempStringBuilder : System.IDisposable
    {
        public readonly StringBuilder Value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TempStringBuilder(StringBuilder newValue)
        {
            Value = newValue;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Pool is thread-static, so this returns the builder to the pool of the thread that
            // disposes, which should be the thread that reserved it.
            StringBuilderPool.Pool.GiveBack(Value);
        }
    }
}
