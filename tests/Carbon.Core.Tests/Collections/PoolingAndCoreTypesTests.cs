/*
 * Exercises the pooling primitives and some small core utilities: a growable stack pool, objects
 * and delegates that pool themselves, a per-thread StringBuilder pool, Name equality, enum
 * helpers, the debugger display name provider, and cleanup on thread exit. The static pools are
 * initialized inside the test that uses them and shut down at its end. The #define applies only to
 * this file.
 */
#define FEATURE_DEBUG_DEBUGGER_DISPLAY_NAME_PROVIDER // as the library's own callers compile it
using System;
using System.Text;
using System.Threading;
using Carbon.Core.Delegates;
using Carbon.Core.Pooling;
using Carbon.Core.Utility;
using Xunit;

namespace Carbon.Core.Tests.Collections
{
    public class PoolingAndCoreTypesTests
    {
        /// <summary>
        /// Reaches its own static pool through the base class, and Returns counts how often
        /// OnReturnToPool runs.
        /// </summary>
        private sealed class Pooled : StaticallyPooledObjectBase<Pooled>
        {
            public int Returns;
            protected override void OnReturnToPool() => ++Returns;
            public static Pooled Take() => ReserveFromPool();
        }

        /// <summary>
        /// Reaches its own static delegate pool, and Releases counts how often OnPoolObjectReleased
        /// runs.
        /// </summary>
        private sealed class PooledAction : PooledDelegateBase<PooledAction>
        {
            public int Releases;
            protected override void OnPoolObjectReleased() => ++Releases;
            public static PooledAction Take() => Reserve();
        }

        private enum Colour { A, Bb, C }

        [Fact]
        public void StackPoolGrowsByItsStepAndRunsTheReleaseAction()
        {
            int cleared = 0;
            // Starts with capacity 2, and the assertions below show a growth step of 2. The third
            // argument is left null, and the lambda counts every Release.
            var pool = new StackPool<StringBuilder>(2, 2, null, sb => ++cleared);
            Assert.Equal(2, pool.Capacity);
            var a = pool.Reserve();
            var b = pool.Reserve();
            var c = pool.Reserve();
            // Reserving a third object when both are in use grows capacity by one step, from 2 to
            // 4. PoolSize 1 is the idle count: 4 - 3.
            Assert.Equal(4, pool.Capacity);
            Assert.Equal(1, pool.PoolSize);
            pool.Release(a);
            pool.Release(b);
            pool.Release(c);
            Assert.Equal(3, cleared);
            Assert.True(pool.AllPooledObjectReturned());
            // Grow adds 3 to the 4 idle objects, giving 7.
            pool.Grow(3);
            Assert.Equal(7, pool.PoolSize);

            // A pool built with only a size accepts a builder from outside and hands that same
            // builder back, still holding "x", because no release callback was given.
            var caller = new StackPool<StringBuilder>(1);
            caller.Release(new StringBuilder("x"));
            Assert.Equal("x", caller.Reserve().ToString());
        }

        [Fact]
        public void StaticallyPooledObjectsAndPooledDelegatesComeBackToTheirPools()
        {
            Pooled.InitializePool(1, 1);
            var p = Pooled.Take();
            // Release goes through OnReturnToPool, so the next Take yields p again and Returns
            // becomes 1.
            p.Release();
            Assert.Same(p, Pooled.Take());
            Assert.Equal(1, p.Returns);
            p.Release();
            Pooled.ShutdownPool();

            PooledAction.Initialize();
            var d = PooledAction.Take();
            Assert.NotNull(d);
            // Releasing a pooled delegate runs OnPoolObjectReleased exactly once.
            d.Release();
            Assert.Equal(1, d.Releases);
            PooledAction.ShutdownPooledDelegate();
        }

        [Fact]
        public void StringBuilderPoolHandsOutAnEmptyBuilderOnAnyThread()
        {
            StringBuilder first = null;
            string second = null;
            // Runs on a new thread, so the pool is used from a thread other than the test's own.
            var thread = new Thread(() =>
            {
                // Reserve returns a wrapper whose Value is the builder, and the using block
                // disposes it. The "x" appended here must not show up in the next reservation.
                using (var t = StringBuilderPool.Reserve()) { first = t.Value; t.Value.Append("x"); }
                using (var t = StringBuilderPool.Reserve(true)) { second = t.Value.ToString(); }
            });
            thread.Start();
            thread.Join();
            Assert.NotNull(first);
            Assert.Equal("", second);
        }

        [Fact]
        public void NamesOfEqualTextAreEqual()
        {
            // The second argument builds a separate string instance with the same characters, so
            // equality rests on the text and not on the reference.
            Assert.Equal(new Name("abc"), new Name(new string("abc".ToCharArray())));
            Assert.NotEqual(new Name("abc"), new Name("abd"));
            Assert.Equal("abc", new Name("abc").Text);
            Assert.Equal(Name.Empty, new Name(""));
        }

        [Fact]
        public void EnumHelperAndEnumeratedArray()
        {
            Assert.Equal("C", EnumHelper.ToString(Colour.C));
            Assert.True(EnumHelper.TryParse("Bb", out Colour parsed));
            Assert.Equal(Colour.Bb, parsed);
            // Backed by a 3-element array, one slot per Colour member. ToString lists name:value
            // pairs in member order.
            var array = new EnumeratedArray<Colour, int>(new int[3]);
            array[Colour.C] = 4;
            Assert.Equal("A:0, Bb:0, C:4", array.ToString());
        }

        [Fact]
        public void DebuggerDisplayNameProviderUsesTheRegisteredProvider()
        {
            Func<Colour, string> provider = c => "colour " + (int)c;
            DebuggerDisplayNameProvider.RegisterNameProvider(provider);
            Assert.Equal("colour 2", DebuggerDisplayNameProvider.GetName(Colour.C));
            DebuggerDisplayNameProvider.UnregisterNameProvider(provider);
            // Once the provider is unregistered, GetName falls back to an empty string.
            Assert.Equal("", DebuggerDisplayNameProvider.GetName(Colour.C));
        }

        [Fact]
        public void AutoThreadCleanupRunsWhenTheThreadIsGone()
        {
            int cleaned = 0;
            // The cleanup is registered from a worker thread that then ends.
            var thread = new Thread(() => AutoThreadCleanup.AddCleanup(() => Interlocked.Increment(ref cleaned)));
            thread.Start();
            thread.Join();
            // Forces up to 20 collection and finalizer passes, and stops as soon as the counter
            // moves.
            for (int i = 0; i < 20 && Volatile.Read(ref cleaned) == 0; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            // Exactly one run is expected, not one per pass.
            Assert.Equal(1, cleaned);
        }
    }
}
