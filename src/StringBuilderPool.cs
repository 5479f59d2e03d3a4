/*
 * Hands out StringBuilders from a per-thread stack pool, each wrapped in a TempStringBuilder whose
 * Dispose returns it to the same Pool field. Reserve takes a builder with Pool.Get and the caller
 * gives it back by disposing the wrapper. Both Reserve overloads take from the pool the same way.
 * The pool of a thread is created on its first Reserve, and a returned builder is cleared.
 */
using System.Runtime.CompilerServices;
using System.Text;

using Carbon.Core.Pooling;

namespace Carbon.Core
{

    public static class StringBuilderPool
    {
        private const int kInitialStringBuilderPoolSize = 2;
        private const int kGrowStringBuilderPoolSize = 10;
        internal const int kInitialStringBuilderCapacity = 1000;

        /// <summary>
        /// Thread-static, so each thread has its own pool, and on a new thread this field is null
        /// until the first Reserve there creates it.
        /// </summary>
        [System.ThreadStatic]
        public static StackPool<StringBuilder> Pool;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static StackPool<StringBuilder> GetPool()
        {
            return Pool ??= new StackPool<StringBuilder>(kInitialStringBuilderPoolSize, kGrowStringBuilderPoolSize,
                () => new StringBuilder(kInitialStringBuilderCapacity), sb => sb.Clear());
        }

        /// <summary>
        /// Reserves a StringBuilder object from the pool and returns a TempStringBuilder wrapper
        /// that can be used to access it. The wrapper will automatically release its corresponding resource
        /// once the current scope goes out of bounds.
        /// </summary>
        /// <returns>a TempStringBuilder</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TempStringBuilder Reserve()
        {
            // Get runs on the current thread's pool, so the wrapper should be disposed on this
            // same thread for the builder to come back here.
            var sb = new TempStringBuilder(GetPool().Get());

            return sb;
        }

        /// <summary>
        /// <para>Reserves a StringBuilder object from the pool and returns a TempStringBuilder wrapper
        /// that can be used to access it. The wrapper will automatically release its corresponding
        /// resource once the current scope goes out of bounds.</para>
        /// </summary>
        /// <returns>a TempStringBuilder</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TempStringBuilder Reserve(bool suppressWarnings)
        {
            var sb = new TempStringBuilder(GetPool().Get());

            return sb;
        }
    }
}
